namespace Lornetec.CompareTool.Ipc.NamedPipe
{
    public interface INamedPipeConfig
    {
        /// <summary>
        /// Base IPC PIPE name; that's combined with the user's name for
        /// make the final pipe name.
        /// </summary>
        string BasePipeName { get; }

        /// <summary>
        /// The IPC Token, which both client and server must have set to the
        /// same string to allow the connection.
        /// </summary>
        string Token { get; }

        /// <summary>
        /// Event name that servers can use to chain-start multiple
        /// servers (one per-user).
        /// </summary>
        string ServerReadyEventName { get; }

        /// <summary>
        /// Global mutex has prefix to allow multiple start-guards running
        /// in different Windows sessions (i.e 1 mutex per user on 1 machine).
        /// </summary>
        string ClientMutexPrefix { get; }
    }
}
