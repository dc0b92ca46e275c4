using System;
using System.IO.Pipes;
using System.Security.Authentication;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using log4net;

namespace Lornetec.CompareTool.Ipc.NamedPipe
{
    /// <summary>
    /// Requests a particular compare from another instance of the CompareTool.
    /// </summary>
    public class NamedPipeClientRequestResponse : IDisposable
    {
        /// <summary>
        /// One logger per class, named after the declaring type.
        /// </summary>
        private static readonly ILog Logger =
            LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private NamedPipeClientStream _pipeStream = null;
        private readonly string _pipeName = null;

        /// <summary>
        /// Builds a new one.
        /// </summary>
        public NamedPipeClientRequestResponse(string pipeName)
        {
            _pipeName = pipeName;
        }

        /// <summary>
        /// Is there a server running on the pipe?  Attempt to connect to find out.
        /// </summary>
        public bool CanConnect(int timeout = 500)
        {
            // Each call opens a fresh pipe and the using block disposes it on exit, so _pipeStream
            // only ever holds a closed stream afterwards.
            using (_pipeStream = new NamedPipeClientStream(".", _pipeName,
                PipeDirection.InOut, PipeOptions.Asynchronous, TokenImpersonationLevel.Impersonation)) {
                try {
                    // Connect throws TimeoutException when no server accepts within timeout
                    // milliseconds; any failure is read here as no server running.
                    _pipeStream.Connect(timeout);
                    return true;
                } catch (Exception) {
                    return false;
                }
            }
        }

        /// <summary>
        /// Send a string message and get back a response string.
        /// </summary>
        /// <param name="message">text to send to the pipe</param>
        /// <param name="timeout">if we can't connect in this long, throw an exception</param>
        /// <param name="cancellationToken">just in case</param>
        public async Task<string> SendMessageAsync(string message, int timeout = 500,
            CancellationToken cancellationToken = default)
        {
            using (_pipeStream = new NamedPipeClientStream(".", _pipeName,
                PipeDirection.InOut, PipeOptions.Asynchronous, TokenImpersonationLevel.Impersonation)) {
                // Connect to server
                await _pipeStream.ConnectAsync(timeout, cancellationToken);
                Logger.Debug("Client connected to server.");

                // Authenticate the server
                StreamString ss = new StreamString(_pipeStream);
                // The server must send this exact token as its first string, before the request is
                // written; a mismatch throws and the message is never sent.
                if (ss.ReadString() != NamedPipeServerConstants.Instance.Token)
                    throw new AuthenticationException("Server verification failed.");

                // Send a request from client to server
                Logger.Debug("Sending to pipe: " + message);
                // The request is written only after the handshake, so one read and one write
                // strictly alternate; the server must answer exactly once.
                ss.WriteString(message);

                // Read server response
                string response = ss.ReadString();
                Logger.Debug("Received response from server: " + response);

                return response;
            }
        }

        /// <summary>
        /// Clean up.
        /// </summary>
        public void Dispose()
        {
            // Disposing again is harmless here, since each call's using block has already disposed
            // the stream.
            this._pipeStream?.Dispose();
            GC.SuppressFinalize(this);
        }
    }
}
