using System;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace LicenseServer.StandIn
{
    /// <summary>
    /// Stand-in for the licence server, which tests cannot reach: a TCP endpoint on 127.0.0.1 that
    /// accepts each connection and closes it at once, so every request is refused. Clients made by
    /// <see cref="CreateClient"/> connect here whatever host the licensing code addresses.
    /// </summary>
    public sealed class RefusingLicenseServer : IDisposable
    {
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly CancellationTokenSource _stop = new CancellationTokenSource();
        private int _connections;

        public RefusingLicenseServer()
        {
            _listener.Start();
            _ = Task.Run(RefuseAll);
        }

        public IPEndPoint EndPoint => (IPEndPoint)_listener.LocalEndpoint;

        /// <summary>Connections the stand-in has refused so far.</summary>
        public int Connections => Volatile.Read(ref _connections);

        public HttpClient CreateClient()
        {
            var handler = new SocketsHttpHandler
            {
                UseProxy = false,
                ConnectCallback = async (context, cancellationToken) =>
                {
                    var socket = new Socket(SocketType.Stream, ProtocolType.Tcp) { NoDelay = true };
                    await socket.ConnectAsync(EndPoint, cancellationToken).ConfigureAwait(false);
                    return new NetworkStream(socket, ownsSocket: true);
                },
            };
            return new HttpClient(handler);
        }

        private async Task RefuseAll()
        {
            while (!_stop.IsCancellationRequested)
            {
                try
                {
                    using var client = await _listener.AcceptTcpClientAsync(_stop.Token).ConfigureAwait(false);
                    Interlocked.Increment(ref _connections);
                    client.LingerState = new LingerOption(true, 0);
                }
                catch (OperationCanceledException)
                {
                    return;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                catch (SocketException)
                {
                    // The stand-in keeps refusing after a failed accept.
                }
            }
        }

        public void Dispose()
        {
            _stop.Cancel();
            _listener.Stop();
            _stop.Dispose();
        }
    }
}
