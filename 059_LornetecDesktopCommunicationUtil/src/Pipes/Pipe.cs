using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Lornetec.Json;
using Lornetec.Utilities.NetStandard.Disposable;
using Lornetec.Utilities.NetStandard.ExceptionHandling;

namespace Lornetec.DesktopCommunicationUtils.Pipes
{
    /// <summary>
    /// Represents an IPC pipe that can send and receive objects
    /// </summary>
    public abstract class Pipe : DisposableBase
    {
        private readonly PipeStream _sendPipeStream;
        private readonly PipeStream _receivePipeStream;

        /// <summary>
        /// Reads larger than this are split into chunks so a large length prefix does not allocate
        /// its whole buffer up front.
        /// </summary>
        private const int ReadChunkSize = 81920;

        private readonly BinaryWriter _writer;
        private readonly BinaryReader _reader;

        protected Pipe(PipeStream sendPipeStream, PipeStream receivePipeStream)
        {
            _sendPipeStream = sendPipeStream;
            _receivePipeStream = receivePipeStream;

            // The reader and writer wrap the streams for the synchronous path; the async path
            // writes to the streams directly, and both use the same 4-byte length prefix.
            _writer = new BinaryWriter(_sendPipeStream);
            _reader = new BinaryReader(_receivePipeStream);
        }

        #region Send & Receive Methods

        /// <summary>
        /// Serializes and sends an object over the IPC pipe.
        /// </summary>
        /// <typeparam name="T">The type of the data to be sent.</typeparam>
        /// <param name="data">The data to be sent.</param>
        public virtual void Send<T>(T data)
        {
            string json = data.ToJson();
            byte[] bytes = Encoding.UTF8.GetBytes(json);

            // The length prefix is the UTF-8 byte count, not the string length; "é" is one char
            // but two bytes.
            _writer.Write(bytes.Length);
            _writer.Write(bytes);
        }

        /// <summary>
        /// Deserializes an object received over an IPC pipe.
        /// </summary>
        /// <typeparam name="T">The type of the data to be received.</typeparam>
        /// <returns>The received data.</returns>
        public virtual T Receive<T>()
        {
            int messageLength = _reader.ReadInt32();
            byte[] bytes = ReadFromReader(messageLength);

            return Encoding.UTF8.GetString(bytes).FromJson<T>();
        }

        /// <summary>
        /// Serializes and sends an object over the IPC pipe asynchronously.
        /// </summary>
        /// <typeparam name="T">The type of the data to be sent.</typeparam>
        /// <param name="data">The data to be sent.</param>
        public virtual async Task SendAsync<T>(T data) where T : class
        {
            byte[] bytes = Encoding.UTF8.GetBytes(data.ToJson());

            // Prefix and body go out as two separate writes; concurrent senders could interleave
            // them, so sends must not overlap.
            await SendBufferLengthAsync(bytes.Length).ConfigureAwait(false);
            await WriteToPipeAsync(bytes).ConfigureAwait(false);
        }

        /// <summary>
        /// Deserializes an object received over an IPC pipe asynchronously.
        /// </summary>
        /// <typeparam name="T">The type of the data to be received.</typeparam>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/>.</param>
        /// <returns>The received data.</returns>
        public virtual async Task<T> ReceiveAsync<T>(CancellationToken cancellationToken)
        {
            // The length is read before the body; a negative value is rejected by
            // ReadFromPipeAsync.
            int messageLength = await ReceiveBufferLengthAsync(cancellationToken);
            byte[] bytes = await ReadFromPipeAsync(messageLength, cancellationToken).ConfigureAwait(false);

            return Encoding.UTF8.GetString(bytes).FromJson<T>();
        }

        /// <summary>
        /// Deserializes an string received over an IPC pipe asynchronously.
        /// </summary>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/>.</param>
        /// <returns>The received message.</returns>
        public virtual async Task<string> ReceiveRawAsync(CancellationToken cancellationToken)
        {
            int messageLength = await ReceiveBufferLengthAsync(cancellationToken);
            byte[] bytes = await ReadFromPipeAsync(messageLength, cancellationToken).ConfigureAwait(false);

            return Encoding.UTF8.GetString(bytes);
        }

        #endregion

        #region Send Helpers

        /// <summary>
        /// Sends an integer that indicates how long the upcoming message buffer is.
        /// </summary>
        /// <param name="length">The length of the upcoming buffer.</param>
        private async Task SendBufferLengthAsync(int length)
        {
            // BitConverter uses machine byte order, which matches BinaryWriter's little-endian
            // Int32 on little-endian hosts, so both paths share one wire format there.
            await WriteToPipeAsync(BitConverter.GetBytes(length)).ConfigureAwait(false);
        }

        /// <summary>
        /// Write some bytes to the pipe
        /// </summary>
        /// <param name="bytes">The bytes to write to the pipe.</param>
        private async Task WriteToPipeAsync(byte[] bytes)
        {
            await _sendPipeStream.WriteAsync(bytes, 0, bytes.Length).ConfigureAwait(false);
        }

        #endregion

        #region Receive Helpers

        /// <summary>
        /// Reads some bytes from the pipe through the binary reader, growing the buffer as data arrives.
        /// </summary>
        /// <param name="length">The length of the buffer.</param>
        /// <returns>The buffer of bytes.</returns>
        private byte[] ReadFromReader(int length)
        {
            // Negative lengths come from a corrupt or mismatched stream; they are rejected before
            // any read.
            if (length < 0)
            {
                throw new WorkerCommunicationException("Received an invalid message length.");
            }

            if (length <= ReadChunkSize)
            {
                return _reader.ReadBytes(length);
            }

            using (MemoryStream buffer = new MemoryStream())
            {
                int remaining = length;
                while (remaining > 0)
                {
                    int requested = Math.Min(remaining, ReadChunkSize);
                    byte[] chunk = _reader.ReadBytes(requested);
                    buffer.Write(chunk, 0, chunk.Length);

                    // A short chunk means the stream ended; the loop stops and returns fewer bytes
                    // than the prefix stated, with no error.
                    if (chunk.Length < requested)
                    {
                        break;
                    }

                    remaining -= chunk.Length;
                }

                return buffer.ToArray();
            }
        }

        /// <summary>
        /// Receives a 32-bit integer, which indicates the length of the upcoming message buffer.
        /// </summary>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/>.</param>
        /// <returns>The message buffer length.</returns>
        private async Task<int> ReceiveBufferLengthAsync(CancellationToken cancellationToken)
        {
            // Reading through ReadFromPipeAsync guarantees all 4 bytes arrive, even when the pipe
            // delivers them in pieces.
            return BitConverter.ToInt32(await ReadFromPipeAsync(4, cancellationToken).ConfigureAwait(false), 0);
        }

        /// <summary>
        /// Reads some bytes from the pipe.
        /// </summary>
        /// <param name="length">The length of the buffer.</param>
        /// <param name="token">A <see cref="CancellationToken"/>.</param>
        /// <returns>The buffer of bytes.</returns>
        private async Task<byte[]> ReadFromPipeAsync(int length, CancellationToken token)
        {
            if (length < 0)
            {
                throw new WorkerCommunicationException("Received an invalid message length.");
            }

            int bytesRead = 0;
            // A zero length gives an empty array and skips the loop, so an empty message is valid.
            byte[] rawBytes = new byte[Math.Min(length, ReadChunkSize)];

            while (bytesRead < length)
            {
                // The buffer doubles only once it is full, capped at the length; for 200000 bytes
                // it grows 81920 → 163840 → 200000.
                if (bytesRead == rawBytes.Length)
                {
                    // The long cast keeps the doubling from overflowing int when lengths are close
                    // to int.MaxValue.
                    Array.Resize(ref rawBytes, (int)Math.Min((long)rawBytes.Length * 2, length));
                }

                int bytesThisTime = await _receivePipeStream.ReadAsync(rawBytes.AsMemory(bytesRead, rawBytes.Length - bytesRead), token).ConfigureAwait(false);

                // A zero-byte read means the other end closed the pipe; without this check the
                // loop would spin forever.
                if (bytesThisTime == 0)
                {
                    throw new WorkerCommunicationException("an unknown error occured");
                }

                bytesRead += bytesThisTime;
            }

            return rawBytes;
        }

        #endregion

        protected override void PerformDispose(bool disposing)
        {
            if (disposing)
            {
                // Both streams are owned by the pipe and are released together; the reader and
                // writer are not disposed separately because they wrap these same streams.
                _sendPipeStream.Close();
                _sendPipeStream.Dispose();

                _receivePipeStream.Close();
                _receivePipeStream.Dispose();
            }
        }
    }
}
