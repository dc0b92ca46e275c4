/*
 * Plays the session side of the named pipe by hand, to check that an error reply from the session
 * surfaces from ForwardAsync as SweeperIpcException.
 */
using System;
using System.IO.Pipes;
using System.Threading.Tasks;
using Lornetec.CompareTool.Ipc.NamedPipe;
using Lornetec.HttpListener.Sweeper;
using Xunit;

namespace Lornetec.Sweeper.Tests;

public class SweeperQueryServiceTests
{
    [Fact]
    public async Task ForwardAsync_OperationNotRecognized_IsAnIpcErrorNotSessionUnavailable()
    {
        var config = SweeperServicePipeConfig.Instance;
        var names = new ManualPipeNameProvider(config);
        // A random user name gives a pipe name that no other test is using.
        names.SetCurrentUser("test" + Guid.NewGuid().ToString("N"));
        // A session process that answers one request with the reply for an operation it does not know.
        var server = new NamedPipeServerStream("Global\\" + names.GetPipeName(), PipeDirection.InOut, 1,
            PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
        var served = Task.Run(async () =>
        {
            using (server)
            {
                await server.WaitForConnectionAsync();
                var pipe = new StreamString(server);
                // The server sends the token first, reads one request, then replies with an ERR:
                // line.
                pipe.WriteString(config.Token);
                pipe.ReadString();
                pipe.WriteString("ERR:operation not recognized");
            }
        });

        await Assert.ThrowsAsync<SweeperIpcException>(() => new SweeperQueryService(names).ForwardAsync("noSuchOperation", "{}"));
        // Waits up to five seconds for the server task, so it has finished and any fault in it
        // surfaces.
        await served.WaitAsync(TimeSpan.FromSeconds(5));
    }
}
