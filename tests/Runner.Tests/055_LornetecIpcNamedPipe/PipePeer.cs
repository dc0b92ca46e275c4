using System.IO;
using System.IO.Pipes;

namespace Lornetec.Runner.Tests;

/// <summary>
/// The server end of a named pipe for the clients under test: the pipe exists as soon as this returns,
/// and a single connection is served on a worker thread.
/// </summary>
internal static class PipePeer
{
    /// <summary>Waits for one client on <paramref name="pipeName"/>, then lets <paramref name="talk"/> speak to it.</summary>
    public static Task<T> ServeOnce<T>(string pipeName, Func<Stream, T> talk)
    {
        var server = new NamedPipeServerStream(pipeName, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
        return Task.Run(async () =>
        {
            using (server)
            {
                await server.WaitForConnectionAsync();
                return talk(server);
            }
        });
    }

    public static Task ServeOnce(string pipeName, Action<Stream> talk) =>
        ServeOnce(pipeName, stream =>
        {
            talk(stream);
            return true;
        });
}
