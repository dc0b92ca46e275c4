/*
 * Supplies a user name and the pipe name the server listens on.
 */
namespace Lornetec.Ipc.NamedPipe
{
    public interface IPipeNameProvider
    {
        string Username { get; }
        string GetPipeName();
    }
}
