namespace Lornetec.CompareTool.Ipc.NamedPipe;

using Lornetec.Utilities.NetStandard.Files;

public abstract partial record IpcMessageResponse(string Result)
{
    public sealed partial record Empty() : IpcMessageResponse("ok");

    public sealed partial record ContentResponse(string Content) : IpcMessageResponse("ok");

    public sealed partial record CompareEmail(FilePath ResultPath) : IpcMessageResponse("CompareEmailUI");
}
