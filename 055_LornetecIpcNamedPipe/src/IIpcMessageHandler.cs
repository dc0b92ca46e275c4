/*
 * Contract for turning a received IPC message string into an asynchronous response.
 */
using System;
using System.Threading.Tasks;

namespace Lornetec.Ipc.NamedPipe;

public interface IIpcMessageHandler
{
    Task<IpcMessageResponse> HandleMessage(string message);

    TimeSpan AggregationWindow { get; }
}
