using System;
using RabbitMQ.Client;
using RabbitMQ.Client.Framing.Impl;

namespace Lornetec.AMQP.Connections
{
    /// <summary>
    /// Every timeout is 10 seconds, so an unreachable or stalled broker fails the connect within
    /// about that time rather than hanging.
    /// </summary>
    public class RabbitConnectionFactory : IRabbitConnectionFactory
    {
        public IConnection Build(Uri uri)
        {
            int timeoutms = (int) TimeSpan.FromSeconds(10).TotalMilliseconds;
            ConnectionFactory connectionFactory = new ConnectionFactory
            {
                Uri = uri,
                Protocol = Protocols.AMQP_0_9_1,
                UseBackgroundThreadsForIO = true,      // amqp can handle reading/writing from dedicated I/O threads,
				// We want unlimited max channels
				RequestedChannelMax = 0,
				// Set to 0 to use whatever broker decides the maximum frame size to be.
				RequestedFrameMax = 0,
                ContinuationTimeout = TimeSpan.FromSeconds(10),

                // If something is sufficiently wrong with the broker as to need to wait more than 10 seconds for 
                // the handshake continuation to arrive, we want to fail fast and promptly.
                HandshakeContinuationTimeout = TimeSpan.FromSeconds(10),

                RequestedConnectionTimeout = timeoutms,
                SocketReadTimeout = timeoutms,
                SocketWriteTimeout = timeoutms,

                // Applies heartbeat between client and broker to check connection is as we believe it (to match UAT/PROD)
                // ie. Set to N seconds, so heartbeat occurs approx every N*2 seconds 
                // See https://en.wikipedia.org/wiki/AMQP#Advanced_Message_Queuing_Protocol for details of other AMQP features.
                RequestedHeartbeat = 30,

                // Supports recovery of the connection should it close, eg. due to AMQP heartbeat failure (if heartbeat
                // had been left enabled). We now use AMQP heartbeats, so the connection should close when we
                // wake up from hibernation and every 2*N seconds 
                AutomaticRecoveryEnabled = true,

                // Supports re-attaching channels and subscriptions to a recovered connection.
                TopologyRecoveryEnabled = true,

                // In the event of a dropped connection, this is how long the connection waits before it tries to recover
                NetworkRecoveryInterval = TimeSpan.FromSeconds(10),

                Ssl = { AcceptablePolicyErrors = System.Net.Security.SslPolicyErrors.None}
            };

            return connectionFactory.CreateConnection();
        }
    }
}
