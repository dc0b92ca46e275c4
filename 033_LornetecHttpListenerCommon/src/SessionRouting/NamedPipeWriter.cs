using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Lornetec.HttpListener.Common.SessionRouting;

/// <summary>
/// Writes a body over a session pipe as a run of length-prefixed frames (see
/// <see cref="PipeHttpFraming"/>), each at most <see cref="MaxChunk"/> bytes, ended by an empty
/// frame (<see cref="Terminate"/>). An empty frame always means "end of body", so empty writes
/// send nothing.
/// </summary>
public sealed class NamedPipeWriter : Stream
{
	/// <summary>The largest body chunk put in one frame.</summary>
	public const int MaxChunk = 64 * 1024;

	private readonly Stream _pipe;
	private readonly Func<CancellationToken, Task>? _beforeFirstWrite;
	private bool _started;
	private bool _terminated;

	/// <param name="pipe">The pipe the frames are written to.</param>
	/// <param name="beforeFirstWrite">Runs once, before the first frame goes out (also before the
	/// terminator of an empty body); e.g. to send a response head first. Null for none.</param>
	public NamedPipeWriter(Stream pipe, Func<CancellationToken, Task>? beforeFirstWrite)
	{
		_pipe = pipe;
		_beforeFirstWrite = beforeFirstWrite;
	}

	/// <summary>True once <see cref="Terminate"/> has sent the end-of-body frame.</summary>
	public bool IsTerminated => _terminated;

	/// <summary>Runs the before-first-write step if it has not run yet.</summary>
	public async Task EnsureStartedAsync(CancellationToken cancellationToken)
	{
		if (_started)
			return;
		_started = true;
		if (_beforeFirstWrite != null)
			await _beforeFirstWrite(cancellationToken).ConfigureAwait(false);
	}

	public override async ValueTask WriteAsync(ReadOnlyMemory<byte> buffer, CancellationToken cancellationToken = default)
	{
		if (_terminated)
			throw new InvalidOperationException("The body has already been terminated.");
		if (buffer.Length == 0)
			return;

		await EnsureStartedAsync(cancellationToken).ConfigureAwait(false);
		for (int offset = 0; offset < buffer.Length; offset += MaxChunk)
		{
			var chunk = buffer.Slice(offset, Math.Min(MaxChunk, buffer.Length - offset));
			await PipeHttpFraming.WriteFrameAsync(_pipe, chunk, cancellationToken).ConfigureAwait(false);
		}
	}

	public override Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
		=> WriteAsync(buffer.AsMemory(offset, count), cancellationToken).AsTask();

	public override void Write(byte[] buffer, int offset, int count)
		=> WriteAsync(buffer, offset, count, CancellationToken.None).GetAwaiter().GetResult();

	/// <summary>Sends the end-of-body frame; later calls do nothing.</summary>
	public async Task Terminate(CancellationToken cancellationToken)
	{
		if (_terminated)
			return;
		await EnsureStartedAsync(cancellationToken).ConfigureAwait(false);
		_terminated = true;
		await PipeHttpFraming.WriteFrameAsync(_pipe, ReadOnlyMemory<byte>.Empty, cancellationToken).ConfigureAwait(false);
	}

	public override Task FlushAsync(CancellationToken cancellationToken) => _pipe.FlushAsync(cancellationToken);

	public override void Flush() => _pipe.Flush();

	public override bool CanRead => false;
	public override bool CanSeek => false;
	public override bool CanWrite => true;
	public override long Length => throw new NotSupportedException();
	public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
	public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();
	public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
	public override void SetLength(long value) => throw new NotSupportedException();
}
