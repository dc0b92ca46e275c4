/*
 * A parent hands a one-shot binary payload to a child over a per-user named pipe, and the child
 * then watches that same pipe to learn when the parent goes away. The parent calls Reserve, passes
 * the name to the child and keeps the server open; a background write sends a 4-byte little-endian
 * length, then the payload, once the child connects. The child calls ReceiveInitialPayloadAsync,
 * then passes the open pipe to WaitForCloseAsync. A failure on either side closes the pipe, which
 * the other side reads as end of stream.
 */
using System;
using System.Buffers.Binary;
using System.IO;
using System.IO.Pipes;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace Lornetec.CompareRunner.Supervision
{
    public static class WatchdogPipe
    {
        /// <summary>
        /// Server and client pipes should both be opened with
        /// CurrentUserOnly + Asynchronous.
        /// </summary>
        public const PipeOptions SecureOptions =
            PipeOptions.CurrentUserOnly | PipeOptions.Asynchronous;

        /// <summary>
        /// The "N" format gives 32 hex digits with no hyphens, so each call yields a fresh name.
        /// </summary>
        public static string NewName() => "dd-wd-" + Guid.NewGuid().ToString("N");

        /// <summary>
        /// Creates a secured outbound pipe server and starts writing the initial
        /// payload immediately.
        /// </summary>
        internal static (string Name, NamedPipeServerStream Server) Reserve(
            Task<ReadOnlyMemory<byte>> initialPayload)
        {
            var name = NewName();
            var server = new NamedPipeServerStream(
                name,
                PipeDirection.Out,
                maxNumberOfServerInstances: 1,
                PipeTransmissionMode.Byte,
                SecureOptions);

            // Not awaited: the write waits for the client to connect. Failures close the pipe, and
            // the reader sees them as an early end of stream instead.
            _ = WriteInitialPayloadAsync(server, initialPayload);
            // The caller owns the returned server; while it stays undisposed the pipe stays open,
            // which is what the child's WaitForCloseAsync waits on.
            return (name, server);
        }

        /// <summary>
        /// On success the caller owns the returned pipe and should hand it to WaitForCloseAsync,
        /// which disposes it.
        /// </summary>
        public static async Task<(NamedPipeClientStream pipe, byte[] payload)> ReceiveInitialPayloadAsync(
            string name,
            TimeSpan connectTimeout,
            int maxPayloadBytes)
        {
            var pipe = new NamedPipeClientStream(
                ".",
                name,
                PipeDirection.In,
                SecureOptions);

            try
            {
                await pipe.ConnectAsync((int)connectTimeout.TotalMilliseconds).ConfigureAwait(false);

                var lengthBytes = new byte[4];
                await ReadExactlyAsync(pipe, lengthBytes).ConfigureAwait(false);
                // The prefix is a signed 32-bit little-endian value, matching the writer's
                // WriteInt32LittleEndian.
                var payloadLength = BinaryPrimitives.ReadInt32LittleEndian(lengthBytes);
                // A prefix with its top bit set reads as negative and is rejected; with a limit of
                // 1024, a prefix of 2000 also throws before any buffer is allocated.
                if (payloadLength < 0 || payloadLength > maxPayloadBytes)
                    throw new InvalidDataException(
                        $"Watchdog initial payload length {payloadLength} outside [0, {maxPayloadBytes}]");

                var payload = new byte[payloadLength];
                // A zero length is a valid empty payload, so no read is attempted.
                if (payloadLength > 0)
                    await ReadExactlyAsync(pipe, payload).ConfigureAwait(false);

                return (pipe, payload);
            }
            catch
            {
                // Disposing here keeps a failed connect or read from leaking the pipe; the
                // original exception still propagates.
                try { pipe.Dispose(); } catch { }
                throw;
            }
        }

        /// <summary>
        /// Returns null when the other end closes normally and the caught exception otherwise;
        /// either way the pipe is disposed, so the caller must not reuse it.
        /// </summary>
        public static async Task<Exception?> WaitForCloseAsync(NamedPipeClientStream pipe)
        {
            try
            {
                using (pipe)
                {
                    var sink = new byte[1];
                    // Any bytes after the payload are read and dropped; the loop ends only when a
                    // read returns zero.
                    while (await pipe.ReadAsync(sink.AsMemory(0, 1)).ConfigureAwait(false) > 0)
                    {
                    }
                    return null;
                }
            }
            catch (Exception error)
            {
                return error;
            }
        }

        private static async Task WriteInitialPayloadAsync(
            NamedPipeServerStream server,
            Task<ReadOnlyMemory<byte>> initialPayload)
        {
            try
            {
                // The payload task is awaited before waiting for a connection, so a faulted
                // payload closes the pipe even if no child ever connects.
                var payload = (await initialPayload.ConfigureAwait(false)).ToArray();
                await server.WaitForConnectionAsync().ConfigureAwait(false);

                var lengthBytes = new byte[4];
                BinaryPrimitives.WriteInt32LittleEndian(lengthBytes, payload.Length);
                await server.WriteAsync(lengthBytes).ConfigureAwait(false);
                if (payload.Length > 0)
                    await server.WriteAsync(payload).ConfigureAwait(false);
                await server.FlushAsync().ConfigureAwait(false);
            }
            catch
            {
                // Child went away, the pipe was disposed, or the payload failed; close the pipe so
                // the child observes EOF instead of waiting for a payload.
                server.Dispose();
            }
        }

        private static async Task ReadExactlyAsync(Stream stream, byte[] buffer)
        {
            int offset = 0;
            while (offset < buffer.Length)
            {
                var read = await stream
                    .ReadAsync(buffer.AsMemory(offset, buffer.Length - offset))
                    .ConfigureAwait(false);
                // Zero bytes means the writer closed the pipe; with a 4-byte buffer and 2 bytes
                // received, the message reads 2/4.
                if (read == 0)
                    throw new EndOfStreamException(
                        $"Watchdog pipe closed after {offset}/{buffer.Length} bytes; parent died before payload was delivered");
                offset += read;
            }
        }
    }
}
