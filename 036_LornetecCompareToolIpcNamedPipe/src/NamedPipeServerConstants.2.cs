namespace Lornetec.CompareTool.Ipc.NamedPipe
{
    public class NamedPipeServerConstants : INamedPipeConfig
    {
        public static readonly NamedPipeServerConstants Instance = new();
        public string BasePipeName => "XYZLornetecPipe";
        public string Token => "IPC_TOKEN_PLACEHOLDER";
        public string ServerReadyEventName => @"Local\Lornetec.PipeServer.ReadyEvent";
        public string ClientMutexPrefix => @"Global\Lornetec.PipeClient.Mutex.";
    }
}
