/*
 * Named-pipe settings: base pipe name, token, ready-event name and client mutex prefix.
 */
namespace Lornetec.Ipc.NamedPipe
{
    public interface INamedPipeConfig
    {
        string BasePipeName { get; }
        string Token { get; }

        string ServerReadyEventName { get; }
        string ClientMutexPrefix { get; }
    }
}
