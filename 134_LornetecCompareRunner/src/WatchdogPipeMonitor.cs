using System.Buffers.Binary;
using System.IO.Pipes;
using log4net;
using Microsoft.Extensions.Hosting;

namespace Lornetec.CompareRunner;

/// <summary>
/// Child-process counterpart to the monitor inside
/// <c>WindowsDesktopContext</c>. Connects to the parent's
/// lifetime-watchdog pipe, reads a 4-byte little-endian length followed by the
/// <c>WatchdogPayload</c>, then waits for pipe close. On close
/// (parent exiting, the common case) it stops the silo host gracefully and exits the
/// process from .NET so buffered console logs are flushed first.
/// <see cref="ConnectTimeout"/> is generous (Orleans silo startup can take seconds);
/// cleanup uses its own short <see cref="ShutdownTimeout"/> because it
/// runs after the pipe has already signalled parent-death and waiting on the
/// outer timeout would just delay exit.
/// </summary>
internal static class WatchdogPipeMonitor
{
    private static readonly ILog Logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    public static readonly TimeSpan ConnectTimeout = TimeSpan.FromSeconds(30);
    private static readonly TimeSpan ShutdownTimeout = TimeSpan.FromSeconds(5);

    /// <summary>
    /// Exit code when graceful <see cref="IHost.StopAsync"/> timed out.
    /// </summary>
    private const int ExitCodeStopAsyncTimeout = 12;

    /// <summary>
    /// Exit code when graceful <see cref="IHost.StopAsync"/> threw. Distinct from the
    /// timeout case so operators can tell "silo wedged" apart from "silo crashed during
    /// stop".
    /// </summary>
    private const int ExitCodeStopAsyncException = 13;

    /// <summary>
    /// Connects to the parent's watchdog pipe (waiting for it to appear if the parent
    /// hasn't named the pipe yet) and reads the <c>WatchdogPayload</c> sent by the parent
    /// after connect. The caller must hold the returned pipe open for the lifetime of the
    /// host: EOF means the parent is gone.
    /// </summary>
    public static async Task<(NamedPipeClientStream Pipe, byte[] Payload)> ReceiveInitialPayloadAsync(string pipeName, int maxPayloadBytes)
    {
        // Inbound-only and restricted to the current user's pipes, so only a parent running as the
        // same account can be joined. Asynchronous lets the awaits below avoid blocking a thread.
        NamedPipeClientStream pipe = new(".", pipeName, PipeDirection.In, PipeOptions.CurrentUserOnly | PipeOptions.Asynchronous);
        try
        {
            // Throws TimeoutException if the parent has not created the pipe within 30 seconds;
            // the catch below then disposes the stream.
            await pipe.ConnectAsync((int)ConnectTimeout.TotalMilliseconds).ConfigureAwait(false);

            // 4-byte LE length, then the payload, which may arrive over several reads.
            byte[] lengthBytes = new byte[4];
            await ReadExactlyAsync(pipe, lengthBytes).ConfigureAwait(false);
            // Example: bytes 10 00 00 00 decode to a length of 16.
            int length = BinaryPrimitives.ReadInt32LittleEndian(lengthBytes);

            // Validate before allocating: length is peer-supplied and drives an allocation.
            if (length < 0 || length > maxPayloadBytes)
            {
                throw new InvalidDataException($"Watchdog initial payload length {length} outside [0, {maxPayloadBytes}]");
            }

            // A zero length is allowed and yields an empty payload without any further read.
            byte[] payloadBytes = new byte[length];
            if (length > 0)
            {
                await ReadExactlyAsync(pipe, payloadBytes).ConfigureAwait(false);
            }

            return (pipe, payloadBytes);
        }
        catch
        {
            // Safe ownership boundary: we don't hand pipe back until we know the handshake succeeded.
            // On throw, close it so we don't leak an unconnected NamedPipeClientStream.
            try { pipe.Dispose(); } catch { }
            // Rethrow keeps the original exception type, so callers can tell a timeout from an
            // EndOfStreamException or InvalidDataException.
            throw;
        }
    }

    /// <summary>
    /// Reads <paramref name="buffer"/> to the end. A partial read from the parent is a
    /// realistic outcome, so reads are repeated until the buffer is full.
    /// </summary>
    private static async Task ReadExactlyAsync(Stream stream, byte[] buffer)
    {
        int offset = 0;
        while (offset < buffer.Length)
        {
            // Each read asks only for the bytes still missing, so a read never writes past the
            // buffer or overwrites filled bytes.
            int read = await stream.ReadAsync(buffer.AsMemory(offset, (buffer.Length - offset))).ConfigureAwait(false);
            if (read == 0)
            {
                // A zero-byte read means the parent closed the pipe; without this check the loop
                // would spin forever.
                throw new EndOfStreamException($"Watchdog pipe closed after {offset}/{buffer.Length} bytes; parent died before payload was delivered");
            }

            offset += read;
        }
    }

    /// <summary>
    /// Observes the pipe for closure: returns when the parent closes it or a
    /// read throws. The pipe is disposed once it has closed.
    /// </summary>
    private static async Task OnPipeClosedAsync(NamedPipeClientStream pipe)
    {
        try
        {
            // The pipe is disposed on every path out of this block, including a read that throws.
            using (pipe)
            {
                byte[] buffer = new byte[1];
                // Any byte that does arrive is ignored; the loop only ends on a zero-byte read
                // (close) or an exception.
                while (await pipe.ReadAsync(buffer).ConfigureAwait(false) > 0)
                {
                    // The parent doesn't write after the payload, so a read returns only on close.
                }

                Logger.Info("Parent watchdog closed pipe; stopping silo.");
            }
        }
        catch (Exception ex)
        {
            // A read error is treated the same as a close: both fall through to the shutdown in
            // WatchForShutdown.
            Logger.Warn($"Watchdog pipe error ({ex.GetType().Name}: {ex.Message}); stopping silo.");
        }
    }

    /// <summary>
    /// Fire-and-forget: returns at once and the process exits from the background task once the
    /// pipe closes. Takes ownership of the pipe, which OnPipeClosedAsync disposes.
    /// </summary>
    public static void WatchForShutdown(NamedPipeClientStream pipe, IHost host)
    {
        _ = Task.Run(async () =>
        {
            await OnPipeClosedAsync(pipe).ConfigureAwait(false);

            // Stays 0 unless StopAsync times out (12) or throws (13).
            int exitCode = 0;
            using (CancellationTokenSource cts = new(ShutdownTimeout))
            {
                try
                {
                    // A hang here would leave the silo alive; cap the wait at
                    // ShutdownTimeout so the process still exits.
                    await host.StopAsync(cts.Token).ConfigureAwait(false);
                }
                catch (OperationCanceledException) when (cts.IsCancellationRequested)
                {
                    // The when filter restricts this to our own timeout; a cancellation from
                    // elsewhere is handled by the general catch and exits 13.
                    Logger.Warn($"Orleans child silo StopAsync timed out after {ShutdownTimeout.TotalSeconds:0}s");
                    exitCode = ExitCodeStopAsyncTimeout;
                }
                catch (Exception stopEx)
                {
                    Logger.Error("Orleans child silo StopAsync threw", stopEx);
                    exitCode = ExitCodeStopAsyncException;
                }
            }

            // Use Environment.Exit (not Process.Kill) so we go through .NET's normal
            // shutdown path. That gives the Console log4net appender's TextWriter
            // a chance to flush any buffered output before the process disappears.
            // A clean stop exits 0 since this is an expected lifecycle path.
            Environment.Exit(exitCode);
        });
    }
}
