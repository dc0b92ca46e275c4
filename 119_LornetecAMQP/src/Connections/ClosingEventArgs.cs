/*
 * Pairs a Connection.Channel with one of two close reasons as event data; both are fixed by the
 * constructor and exposed through read-only properties.
 */
using System;

namespace Lornetec.AMQP.Connections
{
    public class ClosingEventArgs : EventArgs
    {
        private readonly Connection.Channel channel;
        private readonly CloseReason reason;
        public Connection.Channel Channel => this.channel;
        public CloseReason Reason => this.reason;

        public enum CloseReason
        {
            ChannelDisposed,
            ConnectionDisposed
        }

        public ClosingEventArgs(Connection.Channel channel, CloseReason reason)
        {
            this.channel = channel;
            this.reason = reason;
        }
    }
}
