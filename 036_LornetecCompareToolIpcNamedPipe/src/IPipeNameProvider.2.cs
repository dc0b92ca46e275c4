namespace Lornetec.CompareTool.Ipc.NamedPipe
{
    public interface IPipeNameProvider
    {
        string Username { get; }
        string GetPipeName();
    }
}
