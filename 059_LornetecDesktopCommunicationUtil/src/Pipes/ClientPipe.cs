using System;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Lornetec.Utilities.NetStandard.ExceptionHandling;
using Lornetec.Utilities.NetStandard.Tuples;

namespace Lornetec.DesktopCommunicationUtils.Pipes
{
    /// <summary>
    /// Represents an IPC client pipe that can send and receive objects from a server pipe
    /// </summary>
    public class ClientPipe : Pipe
    {
        /// <summary>
        /// Writes to the server go through this stream; it is connected before the receive stream.
        /// </summary>
        private readonly NamedPipeClientStream _sendPipeStream;
        private readonly NamedPipeClientStream _receivePipeClientStream;

        private bool _connected;

        /// <summary>
        /// Creates a client for the server pipe whose <see cref="ServerPipe.ServerPipeIdentifier"/> is
        /// given; the server's receive pipe is this client's send pipe and the server's send pipe
        /// its receive pipe.
        /// </summary>
        public ClientPipe(string serverPipeIdentifier) : this(ParsePipeIdentifier(serverPipeIdentifier))
        {
        }

        private ClientPipe(NotNullTuple<string, string> pipeIdentifiers) :
            this(new NamedPipeClientStream(".", pipeIdentifiers.Item1, PipeDirection.Out, PipeOptions.Asynchronous),
                new NamedPipeClientStream(".", pipeIdentifiers.Item2, PipeDirection.In, PipeOptions.Asynchronous))
        {
        }

        private ClientPipe(NamedPipeClientStream sendPipeStream,
            NamedPipeClientStream receivePipeClientStream) :
            base(sendPipeStream, receivePipeClientStream)
        {
            _sendPipeStream = sendPipeStream;
            _receivePipeClientStream = receivePipeClientStream;
        }

        /// <summary>
        /// Expects "a,b" with exactly two non-empty parts; the tuple holds them swapped, so "x,y"
        /// yields ("y", "x").
        /// </summary>
        private static NotNullTuple<string, string> ParsePipeIdentifier(string serverPipeIdentifier)
        {
            string[] threadIdentifiers = serverPipeIdentifier.Split(',');
            // Rejects "a", "a,b,c" and "a," alike; a null identifier fails at Split before this
            // check.
            if (threadIdentifiers.Length != 2 || threadIdentifiers.Any(string.IsNullOrEmpty))
                throw new ArgumentException("Invalid identifier given.", nameof(serverPipeIdentifier));

            return new NotNullTuple<string, string>(threadIdentifiers[1], threadIdentifiers[0]);
        }

        #region Connection

        /// <summary>
        /// Connects the pipe ready for communication
        /// </summary>
        private void EnsureConnected()
        {
            // Connecting happens once; later calls return at once.
            if (_connected)
            {
                return;
            }

            try
            {
                // A zero timeout means no waiting: if no server pipe exists, this throws
                // TimeoutException straight away.
                if (!_sendPipeStream.IsConnected)
                    _sendPipeStream.Connect(0);
                // If the send stream connected but this one fails, the flag stays false and the
                // next call tries this one again.
                _receivePipeClientStream.Connect(0);

                _connected = true;
            }
            catch (IOException exception)
            {
                // An IOException here is reported as the server being busy with another client.
                throw new LornetecIoException("The server is connected to another client.", exception);
            }
            catch (TimeoutException exception)
            {
                // A timeout is mapped to the pipe-closed exception so callers can tell "no server"
                // apart from other I/O errors.
                throw new LornetecPipeClosedException("No server pipe was available to connect to.", exception);
            }
        }

        #endregion

        #region Send & Receive

        /// <inheritdoc />
        public override void Send<T>(T data)
        {
            // Every public send or receive connects first, so no separate connect step is needed.
            EnsureConnected();
            base.Send(data);
        }

        /// <inheritdoc />
        public override T Receive<T>()
        {
            EnsureConnected();
            return base.Receive<T>();
        }

        /// <inheritdoc />
        public override async Task SendAsync<T>(T data)
        {
            EnsureConnected();
            await base.SendAsync(data).ConfigureAwait(false);
        }

        /// <inheritdoc />
        public override Task<T> ReceiveAsync<T>(CancellationToken cancellationToken)
        {
            EnsureConnected();
            return base.ReceiveAsync<T>(cancellationToken);
        }

        /// <inheritdoc />
        public override Task<string> ReceiveRawAsync(CancellationToken cancellationToken)
        {
            EnsureConnected();
            return base.ReceiveRawAsync(cancellationToken);
        }

        #endregion
    }
}
