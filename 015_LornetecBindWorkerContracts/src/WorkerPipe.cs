using System;
using System.Buffers.Binary;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Lornetec.DesktopCommunicationUtils.Pipes;
using Lornetec.Json;

namespace Lornetec.Bind.Worker.Contracts;

/// <summary>A named-pipe connection between the server and the worker.
///
/// Named pipes rather than sockets because the server and the worker are the
/// same user on the same machine and a pipe needs no port: .NET maps it to a
/// Unix domain socket on macOS and a named pipe on Windows, and the server never
/// treats them as different. The <c>\\.\pipe\</c> prefix belongs to the Windows
/// implementation; the name here is unprefixed.
/// </summary>
public sealed class WorkerPipe : Pipe
{
    /// <summary>Largest frame body either side will accept.
    ///
    /// A 4-byte length field is 2 GiB of reachable allocation for a local process;
    /// the ceiling turns that into an <see cref="InvalidDataException"/>.
    /// </summary>
    public const int MaxFrameBytes = 16 * 1024 * 1024;

    /// <summary>The first read of a connection.
    ///
    /// Nothing larger than this is believed before the peer has proved it holds
    /// the session token, so the larger allocation is reached only by something
    /// already trusted.
    /// </summary>
    public const int MaxHelloBytes = 64 * 1024;

    private readonly PipeStream stream;
    private readonly SemaphoreSlim sendLock;

    /// <summary>
    /// The one duplex stream serves as both the read and the write side.
    /// </summary>
    private WorkerPipe(PipeStream stream) : base(stream, stream)
    {
        // One send at a time, so frames from concurrent senders never interleave.
        sendLock = new SemaphoreSlim(1, 1);
        this.stream = stream;
    }

    /// <summary>A fresh name. Unique per process, not cryptographically: the access
    /// control is that the name is the one the server created, with permissions
    /// limited to the current user, not that it is guess-proof.</summary>
    public static string NewName() => $"dd-bw-{Guid.NewGuid():N}";

    /// <summary>Completes when exactly one worker has connected. The pipe is
    /// limited to one instance and is disposed if the wait fails or is cancelled.</summary>
    public static async Task<WorkerPipe> AcceptAsync(string name, CancellationToken ct)
    {
        // Owned here until ownership passes to the returned pipe.
        NamedPipeServerStream stream = new(
            name,
            PipeDirection.InOut,
            maxNumberOfServerInstances: 1,
            PipeTransmissionMode.Byte,
            PipeOptions.CurrentUserOnly | PipeOptions.Asynchronous);
        try
        {
            await stream.WaitForConnectionAsync(ct).ConfigureAwait(false);
            return new WorkerPipe(stream);
        }
        catch (Exception)
        {
            // Also runs on cancellation; with one instance allowed, an undisposed stream would
            // keep holding the name.
            await stream.DisposeAsync().ConfigureAwait(false);
            throw;
        }
    }

    /// <summary>Completes when this side has connected to <paramref name="name"/>.</summary>
    public static async Task<WorkerPipe> ConnectAsync(string name, TimeSpan timeout, CancellationToken ct)
    {
        NamedPipeClientStream stream = new(
            ".", name, PipeDirection.InOut, PipeOptions.CurrentUserOnly | PipeOptions.Asynchronous);
        try
        {
            // Throws TimeoutException if no server accepts within timeout; the catch below
            // disposes the stream.
            await stream.ConnectAsync(timeout, ct).ConfigureAwait(false);
            return new WorkerPipe(stream);
        }
        catch (Exception)
        {
            await stream.DisposeAsync().ConfigureAwait(false);
            throw;
        }
    }

    public async Task SendMessageAsync(WireMessage message)
    {
        // No token: a send waits as long as the one before it holds the lock.
        await sendLock.WaitAsync().ConfigureAwait(false);
        try
        {
            await SendAsync(message).ConfigureAwait(false);
        }
        finally
        {
            // In finally, so a failed send cannot leave every later send blocked.
            sendLock.Release();
        }
    }

    /// <summary>Reads one frame and decodes it as a <see cref="WireMessage"/>.
    ///
    /// Bounded twice: by <paramref name="maxBytes"/> at the length field, and by
    /// the type of the value — there is no type name to dispatch on.
    /// </summary>
    /// <exception cref="IOException">End of stream.</exception>
    /// <exception cref="InvalidDataException">An oversized frame, or a body that is
    /// not a <see cref="WireMessage"/>.</exception>
    public async Task<WireMessage> ReceiveMessageAsync(int maxBytes, CancellationToken ct)
    {
        byte[] header = new byte[sizeof(int)];
        await stream.ReadExactlyAsync(header, ct).ConfigureAwait(false);
        // Little-endian: bytes 00 00 00 01 give 16,777,216, exactly MaxFrameBytes, which passes
        // when that is the limit.
        int length = BinaryPrimitives.ReadInt32LittleEndian(header);
        // A header with the top bit set reads as negative and is refused; a length equal to the
        // limit is allowed.
        if (length < 0 || length > maxBytes)
            throw new InvalidDataException($"frame of {length} bytes, limit {maxBytes}");
        // Allocated only after the check, so never more than maxBytes.
        byte[] body = new byte[length];
        await stream.ReadExactlyAsync(body, ct).ConfigureAwait(false);
        try
        {
            // Invalid UTF-8 becomes U+FFFD here rather than an exception.
            return Encoding.UTF8.GetString(body).FromJson<WireMessage>();
        }
        catch (Exception ex) when (ex is Newtonsoft.Json.JsonException or System.Runtime.Serialization.SerializationException)
        {
            throw new InvalidDataException("frame is not a message", ex);
        }
    }

    protected override void PerformDispose(bool disposing)
    {
        base.PerformDispose(disposing);
        if (disposing) sendLock.Dispose();
    }
}
