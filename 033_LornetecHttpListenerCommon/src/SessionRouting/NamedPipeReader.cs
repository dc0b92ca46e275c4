using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Lornetec.HttpListener.Common.SessionRouting;

/// <summary>
/// Reads a body written by <see cref="NamedPipeWriter"/>: the frames' payloads in order, until
/// the empty end-of-body frame or the end of the pipe, after which every read returns 0.
/// </summary>
public sealed class NamedPipeReader : Stream
{
	private readonly Stream _pipe;
	private byte[] _frame = Array.Empty<byte>();
	private int _offset;
	private bool _ended;

	public NamedPipeReader(Stream pipe)
	{
		_pipe = pipe;
	}

	public override async ValueTask<int> ReadAsync(Memory<byte> buffer, CancellationToken cancellationToken = default)
	{
		if (buffer.Length == 0)
			return 0;

		while (!_ended && _offset >= _frame.Length)
		{
			var frame = await PipeHttpFraming.ReadFrameAsync(_pipe, NamedPipeWriter.MaxChunk, cancellationToken).ConfigureAwait(false);
			// A closed pipe ends the body like the end-of-body frame does.
			if (frame is null || frame.Length == 0)
			{
				_ended = true;
				break;
			}

			_frame = frame;
			_offset = 0;
		}

		if (_ended)
			return 0;

		int count = Math.Min(buffer.Length, _frame.Length - _offset);
		_frame.AsMemory(_offset, count).CopyTo(buffer);
		_offset += count;
		return count;
	}

	public override Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
		=> ReadAsync(buffer.AsMemory(offset, count), cancellationToken).AsTask();

	public override int Read(byte[] buffer, int offset, int count)
		=> ReadAsync(buffer, offset, count, CancellationToken.None).GetAwaiter().GetResult();

	public override bool CanRead => true;
	public override bool CanSeek => false;
	public override bool CanWrite => false;
	public override long Length => throw new NotSupportedException();
	public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
	public override void Flush() { }
	public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
	public override void SetLength(long value) => throw new NotSupportedException();
	public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();
}
