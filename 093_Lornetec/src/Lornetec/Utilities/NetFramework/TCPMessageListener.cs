/*
 * Receives one-shot text messages over TCP on the loopback address and lets callers send them. The
 * constructor starts a TcpListener and queues an asynchronous accept. Each accepted connection is
 * read once, decoded as UTF-8 and passed to the callback, and only then is the next accept queued,
 * so connections are handled one at a time. HandleAccept and Dispose share _disposeLock and
 * _disposed, so the listener is not stopped while a message is being handled and no accept is
 * queued after disposal.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Lornetec.ExceptionHandling;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.ExceptionHandling;
using Lornetec.Utilities.NetStandard.Extensions;
using JetBrains.Annotations;

namespace Lornetec.Utilities.NetFramework
{
    [UsedImplicitly]
    public abstract class TCPMessageListener : IDisposable
    {
        [NotNull]
        private readonly IPEndPoint _ipEndPoint;
        [NotNull]
        private readonly TcpListener _listener;
        [NotNull]
        private readonly Action<string> _messageReceivedCallback;
        [NotNull]
        private readonly object?                          _disposeLock;
        private          bool                                 _disposed;

        protected TCPMessageListener(
            int? port,
            [NotNull] Action<string> messageReceivedCallback
        )
        {
            // A null port becomes 0, which asks the operating system for a free port. Binding to
            // loopback only means the listener accepts connections from the local machine alone.
            _ipEndPoint             = new IPEndPoint(IPAddress.Loopback, port ?? 0);
            _disposeLock            = new object();
            _messageReceivedCallback = messageReceivedCallback;

            _listener = new TcpListener(_ipEndPoint);
            try
            {
                _listener.Start();
            }
            catch (SocketException exception)
            {
                // A Start failure, such as the port already being in use, reaches callers as a
                // LornetecIoException rather than a raw SocketException.
                throw new LornetecIoException(exception);
            }

            // Accepting begins inside the base constructor, so the callback can fire before a
            // derived constructor body has run.
            BeginAccept();
        }

        [UsedImplicitly]
        public int Port => _ipEndPoint.Port;

        private void BeginAccept()
        {
            // ContinueWith calls HandleAccept however the accept task ends, including when it
            // faults. Nothing awaits the returned task, so HandleAccept must deal with every error
            // itself.
            _listener.AcceptTcpClientAsync().ContinueWith(HandleAccept);
        }

        /// <summary>
        /// Being async void, this method cannot pass exceptions to a caller, so the outer catch
        /// reports anything left over.
        /// </summary>
        private async void HandleAccept([NotNull] Task<TcpClient> task)
        {
            try
            {
                TcpClient tcpClient;
                try
                {
                    // Any failure of the accept other than ObjectDisposedException goes to the
                    // outer catch, which reports it and also ends the accept loop.
                    tcpClient = await task;
                }
                catch (ObjectDisposedException exception)
                {
                    // This is expected when the _listener has been disposed while
                    // BeginAccept was waiting for a client connection.
                    if (!_disposed)
                        ExceptionsPubSub.Instance.RequestHandling(exception, LogLevel.Major);
                    // Returning without calling BeginAccept stops the accept loop for good.
                    return;
                }

                lock (_disposeLock ?? new object())
                {
                    // The flag is checked under the lock. If Dispose got there first, the accepted
                    // client is left unread and no further accept is queued.
                    if (_disposed)
                        return;

                    try
                    {
                        // A failure while reading one message, or inside the callback, is reported
                        // here. The loop then carries on, because BeginAccept still runs
                        // afterwards.
                        ReceiveMessage(tcpClient);
                    }
                    catch (Exception exception)
                    {
                        ExceptionsPubSub.Instance.RequestHandling(exception, LogLevel.Major);
                    }

                    BeginAccept();
                }
            }
            catch (Exception exception)
            {
                ExceptionsPubSub.Instance.RequestHandling(exception, LogLevel.Major);
            }
        }

        /// <summary>
        /// The callback runs only after the client has been disposed. Because it runs while
        /// HandleAccept holds _disposeLock, a Dispose from another thread waits until the callback
        /// returns.
        /// </summary>
        private void ReceiveMessage([NotNull] TcpClient tcpClient)
        {
            string message;
            using (tcpClient)
            {
                Assert.That(tcpClient.Connected, "tcpClient.Connected");
                message = IoTools.FromUtf8Bytes(tcpClient.GetStream().ReadFully());
                tcpClient.Close();
                // tcpClient.Dispose() will be performed by the using structure during this 
                // scope's clean-up automatically.
            }

            _messageReceivedCallback(message);
        }

        [UsedImplicitly]
        protected static void Send(int port, [NotNull] string message)
        {
            try
            {
                Assert.That(message != null, "message != null");
                var messageBytes = IoTools.ToUtf8Bytes(message);
                Assert.That(messageBytes != null, "messageBytes != null");

                using var client = new TcpClient();

                client.Connect(IPAddress.Loopback, port);

                client.GetStream().Write(messageBytes, 0, messageBytes.Length);
                client.Close();
            }
            catch (SocketException exception)
            {
                throw new LornetecIoException(exception);
            }
            catch (IOException exception)
            {
                throw new LornetecIoException(exception);
            }
        }

        /// <summary>
        /// Does the same as Send without blocking on connect or write. The rewrapped exceptions
        /// surface when the returned task is awaited.
        /// </summary>
        protected static async Task SendAsync(int port, [NotNull] string message)
        {
            try
            {
                Assert.That(message != null, "message != null");
                var messageBytes = IoTools.ToUtf8Bytes(message);
                Assert.That(messageBytes != null, "messageBytes != null");

                using var client = new TcpClient();
                await client.ConnectAsync(IPAddress.Loopback, port);

                await client.GetStream().WriteAsync(messageBytes.AsMemory());
                client.Close();
            }
            catch (SocketException exception)
            {
                throw new LornetecIoException(exception);
            }
            catch (IOException exception)
            {
                throw new LornetecIoException(exception);
            }
        }

        public void Dispose()
        {
            GC.SuppressFinalize(this);
            Dispose(true);
        }

        ~TCPMessageListener()
        {
            Dispose(false);
        }

        /// <summary>
        /// The check outside the lock returns early on repeat calls. The second check inside the
        /// lock covers two threads disposing at once, so only one of them reaches _listener.Stop.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            if (disposing)
            {
                Assert.That(_disposeLock != null, nameof(_disposeLock) + " != null");

                // Wait for _listener (a class field) to not be in use by HandleAccept!
                lock (_disposeLock)
                {
                    if (_disposed)
                        return;

                    // The flag is set under the lock, so any HandleAccept that takes the lock
                    // afterwards sees it and neither reads a message nor queues another accept.
                    _disposed = true;
                }
            }
            else
            {
                _disposed = true;
            }

            if (disposing)
            {
                try
                {
                    // Stop runs after the lock has been released. The pending accept then
                    // completes with an error, and HandleAccept does not report it as an
                    // ObjectDisposedException, because _disposed is already true.
                    _listener.Stop();
                }
                catch (SocketException)
                {
                    // This might happen in a normal application shut-down,
                    // if BeginAccept() isn't done yet, but the listener is
                    // already closed.
                }
            }
        }
    }
}
