/*
 * Wraps one operation so it can run later against whichever Connection.Channel the caller supplies
 * to Apply. Each public factory captures its message and flags in a lambda and passes it through
 * FromAction into the private sealed subclass, which just invokes the stored delegate, so callers
 * only ever see the abstract type.
 */
using System;
using Lornetec.AMQP.Connections;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.AMQP.Consumers
{
    public abstract class ChannelAction
    {
        private static ChannelAction FromAction(Action<Connection.Channel> action)
        {
            return new BasicChannelAction(action);
        }

        private sealed class BasicChannelAction : ChannelAction
        {
            private readonly Action<Connection.Channel> mAction;

            public BasicChannelAction(Action<Connection.Channel> action)
            {
                mAction = action;
            }

            public override void Apply(Connection.Channel channel)
            {
                mAction(channel);
            }
        }

        public static ChannelAction AcceptMessage(DeliveredMessage message)
        {
            // The lambda body, including the AssertNotNull check on the channel, runs only when
            // Apply is called, not when the action is created.
            return FromAction(channel => channel.AssertNotNull().Accept(message));
        }

        public static ChannelAction RejectMessage(DeliveredMessage message, bool requeue)
        {
            return FromAction(channel => channel.AssertNotNull().Reject(message, requeue));
        }

        public static ChannelAction SendMessage(Message message, bool expectMessageToBeDelivered)
        {
            return FromAction(channel =>
                channel.AssertNotNull().Send(message, expectMessageToBeDelivered));
        }

        public abstract void Apply(Connection.Channel channel);
    }
}
