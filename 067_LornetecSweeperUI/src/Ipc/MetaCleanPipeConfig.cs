/*
 * Supplies the fixed pipe name, token, ready-event name and client mutex prefix through one shared
 * static instance.
 */
using Lornetec.CompareTool.Ipc.NamedPipe;

namespace Lornetec.Sweeper.UI.Ipc;

public class MetaCleanPipeConfig : INamedPipeConfig
{
    public static readonly MetaCleanPipeConfig Instance = new();

    public string BasePipeName => "ZaldeRexPipe";

    public string Token => "PIPE_TOKEN_PLACEHOLDER";

    public string ServerReadyEventName => @"Local\ZaldeRex.PipeServer.ReadyEvent";

    public string ClientMutexPrefix => @"Global\ZaldeRex.PipeClient.Mutex.";
}
