/*
 * Runs a background loop that serves one client at a time over a Windows named pipe. Run starts
 * CoreRun on the thread pool. Each pass of the loop does the following: it creates a fresh pipe
 * instance from the provider's name and sets the shared ready event. It then waits for a client,
 * sends the configured token, reads one message, writes back one reply and resets the event.
 * StreamString frames every string as a four-byte little-endian length followed by UTF-16 bytes.
 * Disposal cancels the shared token source, which ends the loop, then waits for the task and
 * releases the pipe and the event.
 */
using System.IO.Pipes;
using System.Text;
using Lornetec.ExceptionHandling;
using Lornetec.Utilities.NetStandard.Disposable;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Text;
using log4net;

namespace Lornetec.CompareTool.Ipc.NamedPipe
{
    public class NamedPipeServer : LockableDisposableBase
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(NamedPipeServer));
        

        private readonly INamedPipeConfig _config;
        private readonly IIpcMessageHandler _ipcMessageHandler;
        private readonly IPipeNameProvider _pipeNameProvider;
        /// <summary>
        /// Named, manual-reset event that other processes can wait on; it is signalled while a pipe
        /// instance is waiting for a client and reset after each connection.
        /// </summary>
        private readonly EventWaitHandle _serverReadyEvent;

        /// <summary>
        /// Most recent pipe instance, kept so PerformDispose can close it; the loop's using
        /// declaration also disposes it at the end of each pass.
        /// </summary>
        private NamedPipeServerStream? _pipeServer;
        private Task? _serverTask;
        private readonly CancellationTokenSource _cancellationTokenSource = new();

        public NamedPipeServer(
            IIpcMessageHandler ipcMessageHandler,
            IPipeNameProvider pipeNameProvider,
            INamedPipeConfig config)
        {
            Logger.Info("[IPC] NamedPipeServer constructor called");
            _ipcMessageHandler = ipcMessageHandler;
            _pipeNameProvider = pipeNameProvider;
            _config = config;
            // Initial state is unsignalled; if an event with this name already exists, the
            // existing one is opened and keeps its current state.
            _serverReadyEvent = new(false, EventResetMode.ManualReset, config.ServerReadyEventName);
            Logger.Info("[IPC] NamedPipeServer constructor completed");
        }

        public WaitHandle ServerReady => _serverReadyEvent;
        /// <summary>
        /// Shared by Run, the loop, the connection wait, handler dispatch and PerformDispose;
        /// cancelling it is what stops the server, and it is public so callers can cancel too.
        /// </summary>
        public CancellationTokenSource CancellationTokenSource => _cancellationTokenSource;


        public Task Run()
        {
            Logger.Info("[IPC] NamedPipeServer.Run() called - starting server task");
            
            try
            {
                // CoreRun returns a Task, so Task.Run unwraps it and the returned task completes
                // when the loop exits; if the token is already cancelled, the task is cancelled
                // without CoreRun running.
                _serverTask = Task.Run(this.CoreRun, this.CancellationTokenSource.Token);
                Logger.Info("[IPC] NamedPipeServer task started successfully");
                return _serverTask;
            }
            catch (Exception ex)
            {
                Logger.Error($"[IPC] Failed to start NamedPipeServer task: {ex}");
                throw;
            }
        }


        private static NamedPipeServerStream CreatePipeServer(string pipeName)
        {
            // Pipe names carry the "Global\\" prefix.
            var globalPipeName = $"Global\\{pipeName}";
            
            // Create PipeSecurity to allow other accounts to connect
            var pipeSecurity = new PipeSecurity();

            // Add access rule for the current user
            var currentUser = System.Security.Principal.WindowsIdentity.GetCurrent();
            // Throws before any pipe exists; CoreRun calls this outside its per-connection try, so
            // this exception reaches the outer catch and ends the loop.
            var userSid = currentUser.User ?? throw new InvalidOperationException("Current Windows identity has no User SID.");
            pipeSecurity.AddAccessRule(new PipeAccessRule(
                userSid,
                PipeAccessRights.FullControl,
                System.Security.AccessControl.AccessControlType.Allow));

            // Grant access to the Local Service account
            pipeSecurity.AddAccessRule(new PipeAccessRule(
                new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.LocalServiceSid, null),
                PipeAccessRights.ReadWrite,
                System.Security.AccessControl.AccessControlType.Allow));

            // Grant access to the Local System account
            pipeSecurity.AddAccessRule(new PipeAccessRule(
                new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.LocalSystemSid, null),
                PipeAccessRights.ReadWrite,
                System.Security.AccessControl.AccessControlType.Allow));

            Logger.Debug($"[IPC] SERVER will listen on: '{globalPipeName}'");

            // A maximum of one server instance means only one pipe of this name exists at a time,
            // so clients are served strictly in sequence by the loop.
            return NamedPipeServerStreamAcl.Create(
                globalPipeName,
                PipeDirection.InOut,
                1,
                PipeTransmissionMode.Byte,
                PipeOptions.Asynchronous,
                0, // inBufferSize
                0, // outBufferSize
                pipeSecurity);
        }


        /// <summary>
        /// Loops until cancellation or until an exception escapes outside the per-connection try;
        /// failures inside one connection are logged and a new instance is created.
        /// </summary>
        private async Task CoreRun()
        {
            Logger.Info("[IPC] NamedPipeServer.CoreRun() starting");
            
            try
            {
                while (true)
                {
                    Logger.Debug("[IPC] Starting new server loop iteration");
                    // Checked at the top of each pass, so a cancel issued while a reply was being
                    // written stops the loop before another pipe is created.
                    this.CancellationTokenSource.Token.ThrowIfCancellationRequested();

                    string pipeName = _pipeNameProvider.GetPipeName();
                    Logger.Debug($"[IPC] Creating pipe server with name: {pipeName}");
                    // Created outside the inner try: an UnauthorizedAccessException, IOException
                    // or other failure here skips the per-connection catches and ends the server.
                    _pipeServer = NamedPipeServer.CreatePipeServer(pipeName);

                    using NamedPipeServerStream pipeServer = _pipeServer;

                    try
                    {
                        Logger.Debug("[IPC] Pipe server created successfully, setting ServerReady event");
                        // Signalled only after the instance exists, so a process waiting on the
                        // event does not try to connect before there is a pipe.
                        _serverReadyEvent.Set();
                        Logger.Debug("Waiting for connection ...");

                        // Cancellation here throws OperationCanceledException, which neither inner
                        // catch matches, so the loop exits through the outer catch.
                        await pipeServer.WaitForConnectionAsync(this.CancellationTokenSource.Token);
                        Logger.Debug("Connection established.");

                        // The exchange is fixed per connection: a token frame out, one message
                        // frame in, then one reply frame out.
                        var ioStream = new StreamString(_pipeServer);
                        ioStream.WriteString(this._config.Token);
                        string ipcMessage = ioStream.ReadString();
                        // PING probes go to the Debug log; any other message is passed through
                        // LinkRedaction.ForLog before it reaches the Info log.
                        if (ipcMessage == "PING")
                        {
                            Logger.Debug($"Received Message: {ipcMessage.Truncate(70)}...");
                        }
                        else
                        {
                            string ipcMessageRedacted = LinkRedaction.ForLog(ipcMessage);
                            Logger.Info($"Received Message: {ipcMessageRedacted.Truncate(70)}...");
                        }

                        // Handler failures become a reply holding the exception message, so the
                        // client still gets a frame and the loop carries on.
                        try
                        {
                            string messageReply = await DoMessageHandling(ipcMessage);
                            ioStream.WriteString(messageReply);
                        }
                        catch (Exception ex)
                        {
                            Logger.Error(ex);
                            ioStream.WriteString(ex.Message);
                        }
                    }
                    catch (IOException ex)
                    {
                        // Pipe read or write failures, such as a broken pipe, are reported through
                        // ExceptionsPubSub at Error level, and the loop then creates a new
                        // instance.
                        Logger.Debug("ERROR: " + ex.Message);
                        ExceptionsPubSub.Instance.RequestHandling(ex, LogLevel.Error);
                    }
                    catch (InvalidOperationException ex)
                    {
                        // StreamString throws InvalidOperationException when the client closes
                        // mid-frame; this is only logged. ObjectDisposedException derives from
                        // InvalidOperationException, so it lands here as well.
                        Logger.Debug("Connection closed by client: " + ex.Message);
                    }
                    finally
                    {
                        // Runs after every connection, including failed ones, so ServerReady stays
                        // unsignalled until the next instance is created.
                        _serverReadyEvent.Reset();
                    }
                }
            }
            catch (OperationCanceledException)
            {
                Logger.Info("[IPC] NamedPipeServer CoreRun cancelled");
                /* Task cancelled, exit gracefully. */
            }
            catch (UnauthorizedAccessException ex)
            {
                // Ends the server after reporting; no further pipe instance is created.
                Logger.Error($"[IPC] NamedPipeServer UnauthorizedAccessException: {ex}");
                ExceptionsPubSub.Instance.RequestHandling(ex);
            }
            catch (Exception ex)
            {
                Logger.Error($"[IPC] NamedPipeServer unexpected exception in CoreRun: {ex}");
                ExceptionsPubSub.Instance.RequestHandling(ex);
            }
        }


        /// <summary>
        /// PING is answered here without touching the handler. Any other message goes to the
        /// handler on the thread pool; Task.Run unwraps the handler's
        /// Task&lt;IpcMessageResponse&gt;, and the reply string is taken from the response. If the
        /// token is already cancelled, the await throws, and CoreRun turns that into a reply
        /// holding the exception message.
        /// </summary>
        private async ValueTask<string> DoMessageHandling(string message)
        {
            if (message == "PING")
            {
                return "PONG";
            }

            string messageReply = (await Task.Run(
                () => _ipcMessageHandler.HandleMessage(message),
                this.CancellationTokenSource.Token)).Result;
            return messageReply;
        }


        /// <summary>
        /// The order of steps matters: cancel first so the loop leaves WaitForConnectionAsync, then
        /// wait up to 10 seconds, and only then close the pipe and dispose the event that the loop
        /// still uses.
        /// </summary>
        protected override void PerformDispose(bool disposing)
        {
            try
            {
                this.CancellationTokenSource.Cancel();

                if (_serverTask != null)
                {
                    try
                    {
                        bool completed = _serverTask.Wait(TimeSpan.FromSeconds(10));
                        if (!completed)
                        {
                            Logger.Warn("The task did not complete within the timeout period during disposal.");
                        }
                    }
                    catch (AggregateException aex)
                    {
                        // CoreRun catches its own cancellation, so an OperationCanceledException
                        // here is expected and skipped. This includes the TaskCanceledException
                        // raised when the task was cancelled before it started. Anything else is
                        // reported.
                        foreach (Exception innerEx in aex.Flatten().InnerExceptions)
                        {
                            if (innerEx is not OperationCanceledException)
                            {
                                Logger.Debug(innerEx);
                                ExceptionsPubSub.Instance.RequestHandling(
                                    innerEx,
                                    LogLevel.Error);
                            }
                        }
                    }
                }

                // The field still refers to the last instance, which the loop's using declaration
                // may already have disposed; disposing a stream again has no further effect.
                _pipeServer?.Close();
                _pipeServer?.Dispose();
                _serverReadyEvent.Dispose();
            }
            catch (Exception ex)
            {
                // Any failure during disposal is reported instead of being thrown to the caller.
                ExceptionsPubSub.Instance.RequestHandling(
                    ex,
                    LogLevel.Error);
            }
        }
    }


    /// <summary>
    /// Frames strings over a stream as a four-byte little-endian byte count followed by UTF-16LE
    /// bytes; for example, "PING" is sent as 08 00 00 00 and then eight bytes. Reads and writes
    /// must stay in step with the peer, because nothing else marks message boundaries.
    /// </summary>
    public class StreamString(Stream ioStream)
    {
        private readonly Stream _ioStream = ioStream;
        private readonly UnicodeEncoding _streamEncoding = new UnicodeEncoding();

        public string ReadString()
        {
            // A length of zero skips the read loop and returns an empty string.
            int byteArrayLength = this.ReadInt32();
            byte[] byteArray = new byte[byteArrayLength];

            int totalRead = 0;
            // Read can return fewer bytes than requested, so it repeats until the full count
            // arrives; a result of 0 means the peer closed the pipe.
            while (totalRead < byteArrayLength)
            {
                int read = _ioStream.Read(byteArray, totalRead, byteArrayLength - totalRead);
                if (read == 0)
                {
                    throw new InvalidOperationException("Pipe connection closed before all data was received.");
                }

                totalRead += read;
            }

            return _streamEncoding.GetString(byteArray);
        }

        public void WriteString(string outString)
        {
            byte[] outBuffer = _streamEncoding.GetBytes(outString);
            int outBufferLength = outBuffer.Length;
            this.WriteInt32(outBufferLength);
            _ioStream.Write(outBuffer, 0, outBufferLength);
            // Flushed after each frame so the peer can read it without waiting for more output.
            _ioStream.Flush();
        }

        private int ReadInt32()
        {
            int low = _ioStream.ReadByte();
            int medLow = _ioStream.ReadByte();
            int medHigh = _ioStream.ReadByte();
            int high = _ioStream.ReadByte();

            // ReadByte returns -1 at end of stream; a peer that closes before sending a length
            // makes the fourth read return -1, and this throws.
            if (high == -1)
            {
                throw new InvalidOperationException("stream has closed");
            }

            // Reassembles the value low byte first; for example, bytes 0A 00 00 00 give 10, which
            // is five UTF-16 characters.
            return low | (medLow << 8) | (medHigh << 16) | (high << 24);
        }

        private void WriteInt32(int value)
        {
            // Writes the low byte first to match ReadInt32; each cast keeps the lowest eight bits
            // of the shifted value.
            _ioStream.WriteByte((byte)value);
            _ioStream.WriteByte((byte)(value >> 8));
            _ioStream.WriteByte((byte)(value >> 16));
            _ioStream.WriteByte((byte)(value >> 24));
        }
    }


    /// <summary>
    /// NamedPipeServer never reads AggregationWindow; it calls HandleMessage once for each
    /// connection whose message is not PING.
    /// </summary>
    public interface IIpcMessageHandler
    {
        /// <summary>
        ///     A 'tick' is the time window within which detected messages are
        ///     aggregated together before being handled, because human users can
        ///     be fast sometimes. A 'tick' should be as small as possible while
        ///     still allowing the message aggregation to only handle one message
        ///     (but not lump multiple messages together, as a safety-feature so
        ///     if a client goes crazy, we never start rendering one file hundreds
        ///     of times).
        /// </summary>
        TimeSpan AggregationWindow { get; }

        /// <summary>
        ///     Parse the incoming message and the corresponding response.
        /// </summary>
        /// <param name="message">The incoming IPC message from the client.</param>
        /// <returns>The server's reply.</returns>
        Task<IpcMessageResponse> HandleMessage(string message);
    }
}
