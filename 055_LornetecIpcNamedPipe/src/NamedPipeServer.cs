/*
 * Runs a single-instance named pipe server that answers one request per client connection. Run
 * starts CoreRun on the thread pool. CoreRun keeps calling RunLoop; when a failure escapes, it
 * counts attempts, tells the observer at the start of each failure streak, and retries after an
 * exponential delay, reporting recovery once a pipe is next created. Each RunLoop pass creates the
 * pipe, sets ServerReady, awaits a client, sends the configured token, reads one message and
 * writes one reply. StreamString frames every message as a 4-byte little-endian length followed by
 * UTF-16 bytes. Disposal cancels the shared token source and waits for the run task.
 */
using System.Diagnostics;
using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using Lornetec.Utilities.NetStandard.Disposable;
using Lornetec.Utilities.NetStandard.Extensions;
using log4net;
using Lornetec.ExceptionHandling;

namespace Lornetec.Ipc.NamedPipe;

/// <summary>
/// Reports named-pipe server availability to the hosting process.
/// </summary>
public interface IPipeServerObserver
{
    /// <summary>
    /// Called on the first failure of a streak; CoreRun passes "busy", "denied" or "other" as
    /// chosen by DescribeFailure.
    /// </summary>
    void Unavailable(string reason);
    /// <summary>
    /// attempts counts the failed tries plus the one that succeeded, so two failures then a success
    /// gives 3; after is the time since the first failure.
    /// </summary>
    void Recovered(int attempts, TimeSpan after);
}

public class NamedPipeServer : LockableDisposableBase
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(NamedPipeServer));
    private readonly INamedPipeConfig _config;
    private readonly IIpcMessageHandler _ipcMessageHandler;
    private readonly IPipeNameProvider _pipeNameProvider;
    /// <summary>
    /// A named manual-reset event stays signalled for every waiter, including other processes
    /// opening the same name, until RunLoop resets it after each connection.
    /// </summary>
    private readonly EventWaitHandle _serverReady;
    private readonly IPipeServerObserver? _observer;
    private NamedPipeServerStream? _pipeServer;
    private Task? _runTask;
    /// <summary>
    /// Shared by Run, RunLoop, ProcessMessage and disposal; cancelling it is what ends the server
    /// loop.
    /// </summary>
    private readonly CancellationTokenSource _cancellationTokenSource = new();
    /// <summary>
    /// The retry delay starts here and doubles with each consecutive failure, up to
    /// MaximumFailureDelay.
    /// </summary>
    private static readonly TimeSpan BaseFailureDelay = TimeSpan.FromMilliseconds(100);
    private static readonly TimeSpan MaximumFailureDelay = TimeSpan.FromSeconds(5);
    /// <summary>
    /// Compared against an IOException's HResult in DescribeFailure to classify a failure as
    /// "busy".
    /// </summary>
    private const int ErrorPipeBusyHResult = unchecked((int)0x800700E7);

    public NamedPipeServer(
        IIpcMessageHandler ipcMessageHandler,
        IPipeNameProvider pipeNameProvider,
        INamedPipeConfig config,
        IPipeServerObserver? observer = null
    )
    {
        Log.Info("[IPC] NamedPipeServer constructor called");
        _ipcMessageHandler = ipcMessageHandler;
        _pipeNameProvider = pipeNameProvider;
        _config = config;
        _observer = observer;
        // Starts unsignalled; RunLoop sets it only once a pipe exists.
        _serverReady = new EventWaitHandle(
            false,
            EventResetMode.ManualReset,
            config.ServerReadyEventName
        );
        Log.Info("[IPC] NamedPipeServer constructor completed");
    }

    public WaitHandle ServerReady => _serverReady;

    /// <summary>
    /// Cancelling this from outside stops CoreRun the same way disposal does.
    /// </summary>
    public CancellationTokenSource CancellationTokenSource => _cancellationTokenSource;

    public Task Run()
    {
        Log.Info("[IPC] NamedPipeServer.Run() called - starting server task");
        try
        {
            // Passing the token means the task ends as cancelled without running CoreRun if
            // cancellation was already requested.
            _runTask = Task.Run(CoreRun, CancellationTokenSource.Token);
            Log.Info("[IPC] NamedPipeServer task started successfully");
            return _runTask;
        }
        catch (Exception ex)
        {
            Log.Error($"[IPC] Failed to start NamedPipeServer task: {ex}");
            throw;
        }
    }

    private static NamedPipeServerStream CreatePipeServerWithElevatedAccess(string pipeName)
    {
        // The Global\ prefix is added here, so the provider returns the name without it.
        var fullPipeName = @"Global\" + pipeName;

        // The ACL grants the current user full control and the local service and local system
        // accounts read/write; no other rules are added.
        var pipeSecurity = new PipeSecurity();

        // Allow the current user full control
        var currentUserSid = WindowsIdentity.GetCurrent().User
                             ?? throw new InvalidOperationException(
                                 "Current Windows identity has no User SID."
                             );
        pipeSecurity.AddAccessRule(new PipeAccessRule(
            currentUserSid,
            PipeAccessRights.FullControl,
            AccessControlType.Allow)
        );

        // Allow the local service and local system accounts
        pipeSecurity.AddAccessRule(new PipeAccessRule(
            new SecurityIdentifier(WellKnownSidType.LocalServiceSid, null),
            PipeAccessRights.ReadWrite,
            AccessControlType.Allow)
        );
        pipeSecurity.AddAccessRule(new PipeAccessRule(
            new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null),
            PipeAccessRights.ReadWrite,
            AccessControlType.Allow)
        );

        // The stream below allows one instance and asynchronous I/O, so at most one client is
        // connected at a time and RunLoop makes a fresh instance per connection.
        Log.Debug($"[IPC] SERVER will listen on: '{fullPipeName}'");

        // Create and return the NamedPipeServerStream with the custom security
        return NamedPipeServerStreamAcl.Create(
            fullPipeName,
            PipeDirection.InOut,
            1, // single instance
            PipeTransmissionMode.Byte,
            PipeOptions.Asynchronous,
            0,
            0,
            pipeSecurity
        );
    }

    private async Task CoreRun()
    {
        Log.Info("[IPC] NamedPipeServer.CoreRun() starting");

        var cancellationToken = CancellationTokenSource.Token;
        // failureCount counts consecutive failed RunLoop attempts; zero means the server is
        // listening normally.
        var failureCount = 0;
        // blockedSince times the current failure streak from its first failure.
        var blockedSince = new Stopwatch();

        while (!cancellationToken.IsCancellationRequested)
        {
            try {
                // RunLoop only returns by throwing. Its callback runs each time a pipe has been
                // created; after a failure streak it reports recovery and resets the count, so the
                // next streak starts again at the base delay.
                await RunLoop(
                    () => {
                        if (failureCount == 0) {
                            return;
                        }
                        // Includes the successful try: after 3 failures, attempts is 4.
                        var attempts = failureCount + 1;
                        failureCount = 0;
                        Log.Info($"[IPC] Listening again after {attempts} tries ({blockedSince.ElapsedMilliseconds} ms)");
                        NotifyObserver(observer => observer.Recovered(attempts, blockedSince.Elapsed));
                    }
                );
            } catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested) {
                // Exits only when this server's token was cancelled; any other cancellation is
                // counted as a failure below.
                break;
            } catch (Exception ex) {
                failureCount += 1;
                // Only the first failure of a streak is logged as a warning, reported and sent to
                // the observer; later ones log at debug level.
                if (failureCount == 1) {
                    blockedSince.Restart();
                    Log.Warn($"[IPC] Not listening, trying again: {ex}");
                    var reason = DescribeFailure(ex);
                    // Busy failures are not passed to ExceptionsPubSub.
                    if (reason != "busy") {
                        ExceptionsPubSub.Instance.RequestHandling(ex, LogLevel.Debug);
                    }
                    NotifyObserver(observer => observer.Unavailable(reason));
                } else {
                    Log.Debug($"[IPC] Still not listening after {failureCount} tries: {ex.Message}");
                }

                try {
                    await Task.Delay(GetFailureDelay(failureCount), cancellationToken);
                } catch (OperationCanceledException) {
                    // Cancellation during the wait ends the loop without another attempt.
                    break;
                }
            }
        }

        Log.Info("[IPC] NamedPipeServer CoreRun cancelled");
    }

    /// <summary>
    /// failureCount 1 gives 100 ms, 2 gives 200 ms, 6 gives 3200 ms; 7 would give 6400 ms but is
    /// capped at 5000 ms, as is every later count.
    /// </summary>
    private static TimeSpan GetFailureDelay(int failureCount)
    {
        var backoffMilliseconds = Math.Min(
            BaseFailureDelay.TotalMilliseconds * Math.Pow(2, failureCount - 1),
            MaximumFailureDelay.TotalMilliseconds
        );
        return TimeSpan.FromMilliseconds(backoffMilliseconds);
    }

    /// <summary>
    /// Maps an exception to the reason text given to the observer; only an IOException with the
    /// busy HResult becomes "busy".
    /// </summary>
    private static string DescribeFailure(Exception ex)
    {
        return ex switch
        {
            IOException io when io.HResult == ErrorPipeBusyHResult => "busy",
            UnauthorizedAccessException => "denied",
            _ => "other"
        };
    }

    /// <summary>
    /// Observer exceptions are logged and swallowed, so a throwing observer cannot break the retry
    /// loop.
    /// </summary>
    private void NotifyObserver(Action<IPipeServerObserver> notify)
    {
        if (_observer == null)
        {
            return;
        }

        try
        {
            notify(_observer);
        }
        catch (Exception ex)
        {
            Log.Warn("[IPC] Pipe server observer failed: " + ex.Message);
        }
    }

    /// <summary>
    /// Loops until an exception leaves it. Exceptions from GetPipeName or pipe creation, and
    /// cancellation of WaitForConnectionAsync, propagate to CoreRun. IOException and
    /// InvalidOperationException raised while serving a connection are reported, and the loop goes
    /// on with a new pipe.
    /// </summary>
    private async Task RunLoop(Action onListening)
    {
        while (true) {
            Log.Debug("[IPC] Starting new server loop iteration");

            // Checked at the start of each pass, so a cancellation arriving after a connection
            // ends stops the loop before a new pipe is made.
            this.CancellationTokenSource.Token.ThrowIfCancellationRequested();

            string pipeName = _pipeNameProvider.GetPipeName();
            Log.Debug($"[IPC] Creating pipe server with name: {pipeName}");

            // Create pipe server.
            this._pipeServer = CreatePipeServerWithElevatedAccess(pipeName);
            // Disposes this pass's stream when the iteration ends; _pipeServer still references it
            // so disposal can close it.
            using var pipeServer = this._pipeServer;

            try
            {
                Log.Debug("[IPC] Pipe server created successfully, setting ServerReady event");
                // Runs before Set, so the observer hears of recovery before waiters see the server
                // ready.
                onListening();
                _serverReady.Set();

                Log.Debug("Waiting for connection ...");
                await this
                    ._pipeServer.WaitForConnectionAsync(this.CancellationTokenSource.Token);
                Log.Debug("Connection established.");

                var ss = new StreamString(this._pipeServer);

                // 1. Write token.
                ss.WriteString(_config.Token);

                // 2. Read from the pipe (requesting RPC method).
                string message = ss.ReadString();
                // Pings log at debug level, other messages at info.
                if (message == "PING")
                {
                    Log.Debug($"Received Message: {message.Truncate(70)}...");
                } else {
                    Log.Info($"Received Message: {message.Truncate(70)}...");
                }

                //
                // LOCAL PROCESSING
                //

                try
                {
                    string response = await ProcessMessage(message);
                    ss.WriteString(response);
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                    // The exception message is sent as the reply, so the client still receives a
                    // framed response.
                    ss.WriteString(ex.Message);
                }
            }
            catch (Exception e)
            when (e is IOException or InvalidOperationException)
            {
                Log.Debug($"ERROR: {e.Message}");
                ExceptionsPubSub.Instance.RequestHandling(e);
                // we don't rethrow and allow the loop to continue
            }
            finally
            {
                // Reset after every connection, whether it succeeded or failed, and set again once
                // the next pipe exists.
                _serverReady.Reset();
            }
        }
    }

    /// <summary>
    /// PING is answered here without calling the handler; other messages run through HandleMessage
    /// on the thread pool, and the response's Result becomes the reply text.
    /// </summary>
    private async ValueTask<string> ProcessMessage(string message)
    {
        if (message == "PING")
        {
            return "PONG";
        }

        // Task.Run unwraps the handler's task; the token only prevents a start after cancellation
        // and does not abort a running handler.
        var response = await Task.Run(() => _ipcMessageHandler.HandleMessage(message), CancellationTokenSource.Token);

        return response.Result;
    }

    /// <summary>
    /// Cancels first so CoreRun leaves its loop, waits up to ten seconds for it, then closes the
    /// last pipe stream and the event; exceptions are reported rather than thrown.
    /// </summary>
    protected override void PerformDispose(bool disposing)
    {
        try
        {
            CancellationTokenSource.Cancel();

            if (_runTask != null)
            {
                try
                {
                    if (!_runTask.Wait(TimeSpan.FromSeconds(10)))
                    {
                        Log.Warn("The task did not complete within the timeout period during disposal.");
                    }
                }
                catch (AggregateException ae)
                {
                    foreach (var ex in ae.Flatten().InnerExceptions)
                    {
                        // Cancellation is the expected way for the run task to end, so only other
                        // exceptions are reported.
                        if (ex is not OperationCanceledException)
                        {
                            Log.Debug(ex);
                            ExceptionsPubSub.Instance.RequestHandling(ex);
                        }
                    }
                }
            }

            _pipeServer?.Close();
            _pipeServer?.Dispose();
            _serverReady.Dispose();
        }
        catch (Exception ex)
        {
            ExceptionsPubSub.Instance.RequestHandling(ex);
        }
    }
}

/// <summary>
/// Wraps a stream with framed string I/O: "PING" is sent as 08 00 00 00 followed by its eight
/// UTF-16 bytes.
/// </summary>
public class StreamString(Stream ioStream)
{
    private readonly Stream _ioStream = ioStream;
    /// <summary>
    /// The default UnicodeEncoding is little-endian UTF-16, and GetBytes adds no byte order mark.
    /// </summary>
    private readonly UnicodeEncoding _streamEncoding = new();

    /// <summary>
    /// Read a 4-byte length-prefixed message from the stream.
    /// </summary>
    public string ReadString()
    {
        var len = Read();
        if (len < 0)
        {
            // A negative length comes from a prefix with its high bit set.
            throw new InvalidOperationException("Invalid message length received.");
        }

        // Grow the message as data actually arrives instead of trusting the announced length up front.
        var chunk = new byte[Math.Min(len, 81920)];
        using var received = new MemoryStream();
        // The chunk above is no larger than the announced length or 81920 bytes, so a 200000-byte
        // message takes at least three reads.
        var remaining = len;
        while (remaining > 0)
        {
            var read = _ioStream.Read(chunk, 0, Math.Min(remaining, chunk.Length));
            // A zero-byte read means the stream ended.
            if (read == 0)
            {
                throw new InvalidOperationException("Pipe connection closed before all data was received.");
            }
            received.Write(chunk, 0, read);
            remaining -= read;
        }
        // GetBuffer returns the backing array, which may be longer than the data, so the length
        // bound is needed; a zero length skips the loop and yields an empty string.
        return _streamEncoding.GetString(received.GetBuffer(), 0, (int)received.Length);
    }

    /// <summary>
    /// Write a 4-byte length-prefixed message to the stream.
    /// </summary>
    public void WriteString(string outString)
    {
        var outBuffer = _streamEncoding.GetBytes(outString);
        var len = outBuffer.Length;
        // The prefix is the byte count, not the character count: "PING" writes 8.
        Write(len);

        _ioStream.Write(outBuffer, 0, len);
        // Flushing pushes the whole frame out so the peer can read it before this side reads
        // again.
        _ioStream.Flush();
    }

    /// <summary>
    /// Read a 32-bit int from the object's _ioStream.
    /// </summary>
    /// <returns>The read int.</returns>
    private int Read()
    {
        int b1 = _ioStream.ReadByte();
        int b2 = _ioStream.ReadByte();
        int b3 = _ioStream.ReadByte();
        int b4 = _ioStream.ReadByte();

        // ReadByte returns -1 at end of stream, and once the earlier reads reach the end, the
        // fourth returns -1 too.
        if (b4 == -1)
        {
            throw new InvalidOperationException("stream has closed");
        }

        // Bytes 05 00 00 00 give 5; 00 00 00 80 gives a negative int, which ReadString rejects.
        return b1 | (b2 << 8) | (b3 << 16) | (b4 << 24);
    }

    /// <summary>
    /// Writes a 32-bit int to the object's _ioStream.
    /// </summary>
    /// <param name="value">The int value.</param>
    private void Write(int value)
    {
        // Low byte first, mirroring Read: 8 is written as 08 00 00 00.
        _ioStream.WriteByte((byte) value);
        _ioStream.WriteByte((byte) (value >> 8));
        _ioStream.WriteByte((byte) (value >> 16));
        _ioStream.WriteByte((byte) (value >> 24));
    }
}
