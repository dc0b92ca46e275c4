using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.ExceptionHandling;

namespace Lornetec.DesktopCommunicationUtils.Pipes
{
    /// <summary>
    /// A <see cref="Pipe"/> that acts as the server in communications.
    /// </summary>
    public class ServerPipe : Pipe
    {
        /// <summary>
        /// Set only by the receiveTimeout constructor; null means the connection wait has no time
        /// limit.
        /// </summary>
        private readonly TimeSpan? timeout;

        private readonly string sendPipeIdentifier;
        private readonly string receivePipeIdentifier;

        private readonly NamedPipeServerStream sendServerStream;
        private readonly NamedPipeServerStream receiveServerStream;

        private enum PipeState { 
            Disconnected,
            Connected,
            Failed 
        }

        private PipeState state = PipeState.Disconnected;

        private readonly object connectionLock = new object();

        /// <summary>
        /// Creates a new <see cref="ServerPipe"/>, using random pipe names.
        /// </summary>
        /// <remarks>
        /// For backward compatibility, if the IOException occurs when setting up
        /// the named pipe, then connections must be established manually by
        /// calling <see cref="ClientPipe(string)"/>.  The client will only be
        /// able to connect after the IOException has been resolved.
        /// </remarks>
        /// <exception cref="LornetecIoException">
        /// An IOException might occur when establishing the named pipe streams. This is
        /// caught and wrapped in this exception type.
        /// </exception>
        public static ServerPipe CreateNamedPipe()
        {
            var sendIdentifier = CreateSendReceiveIdentifier();
            var receiveIdentifier = CreateSendReceiveIdentifier();
            return TryCreateNamedPipe(sendIdentifier, receiveIdentifier);
        }

        private static string CreateSendReceiveIdentifier()
        {
            // A fresh GUID per name keeps separate server pipes on one machine from colliding.
            return "Lornetec.Utilities.Communication.Pipe." + Guid.NewGuid();
        }

        private static NamedPipeServerStream CreateNamedPipeServerStream(
            string pipeName,
            PipeDirection direction
            )
        {
            try
            {
                // A server instance count of 1 lets only one client attach to each name; a second
                // server stream with the same name fails with IOException.
                return new NamedPipeServerStream(
                    pipeName,
                    direction,
                    1,
                    PipeTransmissionMode.Byte,
                    PipeOptions.Asynchronous
                );
            }
            catch (IOException ioException)
            {
                throw new LornetecIoException("Unable to create pipe.", ioException);
            }
        }

        /// <summary>
        /// Attempts to create an instance of <see cref="ServerPipe"/> using the specified send and receive stream identifiers.
        /// When connecting, it is expected that the send and receive stream identifiers will be inverted.
        /// </summary>
        /// <param name="sendIdentifier">The identifier to use for sending.</param>
        /// <param name="receiveIdentifier">The identifier to use for receiving.</param>
        /// <remarks>
        /// For backward compatibility, if the IOException occurs when setting up
        /// the named pipe, then connections must be established manually by
        /// calling <see cref="ClientPipe(string)"/>.  The client will only be
        /// able to connect after the IOException has been resolved.
        /// </remarks>
        /// <exception cref="LornetecIoException">
        /// An IOException might occur when establishing the named pipe streams. This is
        /// caught and wrapped in this exception type.
        /// </exception>
        public static ServerPipe TryCreateNamedPipe(string sendIdentifier, string receiveIdentifier)
        {
            NamedPipeServerStream sendServerStream;
            NamedPipeServerStream receiveServerStream;

            // If the receive stream fails to create, the send stream made here is not disposed by
            // this method.
            sendServerStream = CreateNamedPipeServerStream(sendIdentifier, PipeDirection.Out);
            receiveServerStream = CreateNamedPipeServerStream(receiveIdentifier, PipeDirection.In);

            return new ServerPipe(sendIdentifier, receiveIdentifier, sendServerStream, receiveServerStream);
        }

        /// <summary>
        /// Creates a new <see cref="ServerPipe"/> with random pipe names, whose wait for a client
        /// connection gives up after <paramref name="receiveTimeout"/> with a TimeoutException.
        /// </summary>
        public ServerPipe(TimeSpan? receiveTimeout)
            : this(CreateSendReceiveIdentifier(), CreateSendReceiveIdentifier(), receiveTimeout)
        {
        }

        private ServerPipe(string sendIdentifier, string receiveIdentifier, TimeSpan? receiveTimeout)
            : this(sendIdentifier, receiveIdentifier,
                CreateNamedPipeServerStream(sendIdentifier, PipeDirection.Out),
                CreateNamedPipeServerStream(receiveIdentifier, PipeDirection.In))
        {
            timeout = receiveTimeout;
        }

        private ServerPipe(
            string sendIdentifier,
            string receiveIdentifier,
            NamedPipeServerStream sendPipeStream,
            NamedPipeServerStream receivePipeStream)
            : base (sendPipeStream, receivePipeStream)
        {
            sendPipeIdentifier = sendIdentifier;
            receivePipeIdentifier = receiveIdentifier;

            sendServerStream = sendPipeStream;
            receiveServerStream = receivePipeStream;
        }

        public string ServerPipeIdentifier
        {
            get
            {
                // Both names joined with a comma, send first, so a client can split them and
                // invert the roles.
                return sendPipeIdentifier + "," + receivePipeIdentifier;
            }
        } 

        /// <summary>
        /// Returns true if a failure was encountered with either of the named pipes in this server pipe.
        /// </summary>
        public bool HasFailed => state == PipeState.Failed;

        private void WaitForConnection()
        {
            lock (connectionLock)
            {
                WaitForConnectionLocked();
            }
        }

        private void WaitForConnectionLocked()
        {
            // Connected and Failed are terminal, so only the first call from Disconnected blocks;
            // every later send or receive goes straight to the base stream or throws.
            switch (state)
            {
                case PipeState.Connected:
                    return;
                case PipeState.Failed:
                    throw new LornetecIoException(
                        "Attempted to connect to failed pipe."
                    );
            }

            try
            {
                // Both directions must have a client before either stream is used, so the two
                // waits run together and complete only when each stream has one.
                var both = Task.WhenAll(
                    sendServerStream.WaitForConnectionAsync(),
                    receiveServerStream.WaitForConnectionAsync()
                );
                if (timeout != null)
                {
                    // On timeout the pending waits are left running and the pipe stays Failed for
                    // good; later calls throw at the state check instead of waiting again.
                    if (Task.WhenAny(both, Task.Delay(timeout.Value)).GetAwaiter().GetResult() != both)
                    {
                        state = PipeState.Failed;
                        throw new TimeoutException($"Timeout of {timeout.Value} reached");
                    }
                    else
                    {
                        both.GetAwaiter().GetResult();
                        state = PipeState.Connected;
                    }
                }
                else
                {
                    both.GetAwaiter().GetResult();
                    state = PipeState.Connected;
                }
            }
            catch (IOException ioException)
            {
                state = PipeState.Failed;
                throw new LornetecIoException(
                    "Error waiting for client connection to pipe.", ioException
                );
            }
        }

        public override void Send<T>(T data)
        {
            WaitForConnection();
            base.Send(data);
        }

        public override T Receive<T>()
        {
            WaitForConnection();
            return base.Receive<T>();
        }

        public override async Task SendAsync<T>(T data)
        {
            // This wait blocks the calling thread synchronously before the first await.
            WaitForConnection();
            await base.SendAsync(data).ConfigureAwait(false);
        }

        public override Task<T> ReceiveAsync<T>(CancellationToken cancellationToken)
        {
            WaitForConnection();
            return base.ReceiveAsync<T>(cancellationToken);
        }

        public override Task<string> ReceiveRawAsync(CancellationToken cancellationToken)
        {
            WaitForConnection();
            return base.ReceiveRawAsync(cancellationToken);
        }
    }
}
