/*
 * Holds, as event data, the subscription that was canceled and one of three reasons why; both are
 * set once in the constructor and exposed through read-only properties.
 */
using System;
using Lornetec.AMQP.Connections;

namespace Lornetec.AMQP.Connections
{
    public class CanceledEventArgs : EventArgs
    {
        private readonly Subscription subscription;
        private readonly CancelReason reason;

        public Subscription Subscription => this.subscription;
        public CancelReason Reason => this.reason;

        public enum CancelReason
        {
            ChannelIsClosing,
            SubscriptionIsDisposed,
            QueueWasDeleted
        }

        /// <summary>
        /// No null check is made, so Subscription returns whatever the caller passed, including
        /// null.
        /// </summary>
        public CanceledEventArgs(Subscription subscription, CancelReason reason)
        {
            this.subscription = subscription;
            this.reason = reason;
        }
    }
}
