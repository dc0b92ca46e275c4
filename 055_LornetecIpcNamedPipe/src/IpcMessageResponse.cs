/*
 * Models an IPC reply as nested records that each pass their text into Result: Failed its message,
 * Empty "ok", ContentResponse its content.
 */
namespace Lornetec.Ipc.NamedPipe;

public abstract record IpcMessageResponse(string Result)
{
    public sealed record Failed(string Message) : IpcMessageResponse(Message);

    public sealed record Empty() : IpcMessageResponse("ok");

    public sealed record ContentResponse(string Content) : IpcMessageResponse(Content);
}
