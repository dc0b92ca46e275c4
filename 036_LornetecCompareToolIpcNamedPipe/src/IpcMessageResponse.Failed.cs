/*
 * Failure response that carries an error message; its result word is "failed".
 */
namespace Lornetec.CompareTool.Ipc.NamedPipe;

partial record IpcMessageResponse
{
    public sealed record Failed(string Message) : IpcMessageResponse("failed");
}
