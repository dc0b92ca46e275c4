/*
 * Reads messages from a RabbitMQ queue for tests. It starts a RabbitMessagesConsumer and waits for
 * the first buffer of its message stream, which closes after the timeout or once maxMessages
 * arrive, whichever comes first. The two shorter overloads forward to the TimeSpan overload, and
 * the consumer is disposed once that buffer is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.AMQP.Connections;
using RabbitMQ.Client;
using System.Reactive.Linq;

namespace Lornetec.TestUtilities
{
    public static class RabbitChannelExtensions
    {
        public static DeliveredMessage ConsumeSingleMessage(this IModel channel, string queue, int timeoutMillis)
        {
            // Returns the default value when nothing arrives in time, because the buffer is then
            // empty.
            return channel.ConsumeMessages(1, queue, timeoutMillis).FirstOrDefault();
        }
        
        public static IList<DeliveredMessage> ConsumeMessages(this IModel channel, int maxMessages, string queue, int timeoutMillis)
        {
            return channel.ConsumeMessages(queue, maxMessages, TimeSpan.FromMilliseconds(timeoutMillis));
        }

        public static IList<DeliveredMessage> ConsumeMessages(this IModel channel, string queue, int maxMessages, TimeSpan timeout)
        {
            using (var consumer = new RabbitMessagesConsumer(channel, queue))
            {
                // Start must run before the wait so that deliveries reach the replay subject.
                consumer.Start();
                return consumer.Messages
                    .Buffer(timeout, maxMessages)
                    .FirstAsync()
                    .Wait();
            }
        }
    }
}
