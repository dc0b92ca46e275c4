namespace Lornetec.CompareRunner.Supervision;

using System.Buffers.Binary;
using System.IO.Pipes;

public static class WatchdogPipe
{
    /// <summary>
    /// Pipe options used for every watchdog pipe, on both ends. <c>CurrentUserOnly</c> stops
    /// another user on the machine from impersonating the master to the child. <c>Asynchronous</c>
    /// is required because the payload is relayed in the background while the pipe stays open for
    /// the child to block on.
    /// </summary>
    public const PipeOptions SecureOptions =
        PipeOptions.CurrentUserOnly | PipeOptions.Asynchronous;

    /// <summary>
    /// Returns a unique pipe name containing only path-safe characters (a guid's hex digits).
    /// </summary>
    public static string NewName() => "dd-wd-" + Guid.NewGuid().ToString("N");

    // Reserves a watchdog pipe name for a child process.
    /// <summary>
    /// Reserves a watchdog pipe name and starts a fire-and-forget server that, once the child
    /// connects, writes the little-endian Int32 length of <paramref name="initialPayload"/>,
    /// followed by the payload itself.
    /// The master then holds the pipe open for the child; closing the master's connection or
    /// tearing the reservation down causes the child to observe EOF and exit.
    /// </summary>
    /// <param name="initialPayload">Task producing the payload bytes to send to the child.</param>
    internal static (string Name, NamedPipeServerStream Server) Reserve(
        Task<ReadOnlyMemory<byte>> initialPayload)
    {
        string name = NewName();
        // Only one instance is allowed, so one pipe name serves only a single child; the pipe is
        // write-only from the master's side.
        var server = new NamedPipeServerStream(
            name,
            PipeDirection.Out,
            maxNumberOfServerInstances: 1,
            PipeTransmissionMode.Byte,
            SecureOptions
        );

        // Relay the length-prefixed payload in the background once the child connects.
        // Not awaited (fire-and-forget); failures close the pipe.
        _ = RelayInitialPayloadAsync(server, initialPayload);
        return (name, server);
    }

    private static async Task RelayInitialPayloadAsync(NamedPipeServerStream server,
        Task<ReadOnlyMemory<byte>> initialPayload)
    {
        try
        {
            // The payload is waited for first, so the length can be written from the finished
            // bytes, and a failed payload task means nothing is ever sent.
            var payloadBytes = (await initialPayload.ConfigureAwait(false)).ToArray();
            await server.WaitForConnectionAsync().ConfigureAwait(false);
            var length = new byte[4];
            // Four-byte little-endian length prefix; for example, a payload of 300 bytes is sent
            // as 2C 01 00 00 followed by the 300 bytes.
            BinaryPrimitives.WriteInt32LittleEndian(length, payloadBytes.Length);
            await server.WriteAsync(length).ConfigureAwait(false);
            // An empty payload is sent as the length prefix alone, with the value zero.
            if (payloadBytes.Length > 0)
            {
                await server.WriteAsync(payloadBytes).ConfigureAwait(false);
            }

            await server.FlushAsync().ConfigureAwait(false);
            payloadBytes = null;
        }
        catch
        {
            // Child went away, the pipe was disposed, or the payload failed; close the pipe so the
            // child observes EOF instead of waiting for a payload.
            server.Dispose();
        }
    }
}
