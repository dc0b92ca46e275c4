using System;
using System.IO;

namespace Lornetec.Utilities.NetStandard.Streams
{
    /// <summary>
    /// Makes a forward-only readable stream seekable: everything read from the inner stream is kept
    /// in memory, so reads at any earlier position are served from the buffer and reads further on
    /// pull more data from the inner stream. Read-only.
    /// </summary>
    public sealed class BufferingWrappedStream : Stream
    {
        private Stream inner;
        private readonly MemoryStream buffer = new MemoryStream();
        private long position;

        public BufferingWrappedStream(Stream inner)
        {
            this.inner = inner ?? throw new ArgumentNullException(nameof(inner));
        }

        public override bool CanRead => true;

        public override bool CanSeek => true;

        public override bool CanWrite => false;

        /// <summary>The inner stream's length when it can tell, otherwise what has been buffered so far.</summary>
        public override long Length
        {
            get
            {
                try
                {
                    return this.inner?.Length ?? this.buffer.Length;
                }
                catch (NotSupportedException)
                {
                    return this.buffer.Length;
                }
            }
        }

        public override long Position
        {
            get => this.position;
            set => this.Seek(value, SeekOrigin.Begin);
        }

        public override int Read(byte[] array, int offset, int count)
        {
            this.FillTo(this.position + count);
            var available = (int)Math.Max(0, Math.Min(count, this.buffer.Length - this.position));
            if (available == 0)
            {
                return 0;
            }

            this.buffer.Position = this.position;
            var read = this.buffer.Read(array, offset, available);
            this.position += read;
            return read;
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            var target = origin switch
            {
                SeekOrigin.Begin => offset,
                SeekOrigin.Current => this.position + offset,
                SeekOrigin.End => this.Length + offset,
                _ => throw new ArgumentOutOfRangeException(nameof(origin)),
            };
            if (target < 0)
            {
                throw new IOException("Seek before the start of the stream.");
            }

            this.position = target;
            return target;
        }

        /// <summary>Disposes the buffer but leaves the inner stream open for its owner.</summary>
        public void ReleaseUnderlyingStreamAndDispose()
        {
            this.inner = null;
            this.Dispose();
        }

        public override void Flush()
        {
        }

        public override void SetLength(long value) => throw new NotSupportedException();

        public override void Write(byte[] array, int offset, int count) => throw new NotSupportedException();

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.inner?.Dispose();
                this.inner = null;
                this.buffer.Dispose();
            }

            base.Dispose(disposing);
        }

        // Reads from the inner stream until the buffer holds `end` bytes or the inner stream ends.
        private void FillTo(long end)
        {
            if (this.inner == null || this.buffer.Length >= end)
            {
                return;
            }

            var chunk = new byte[81920];
            this.buffer.Position = this.buffer.Length;
            while (this.buffer.Length < end)
            {
                var read = this.inner.Read(chunk, 0, chunk.Length);
                if (read <= 0)
                {
                    break;
                }

                this.buffer.Write(chunk, 0, read);
            }
        }
    }
}
