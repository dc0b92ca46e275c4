/*
 * Subscribes an event-driven consumer to one RabbitMQ queue and pushes each delivery into a replay
 * subject. Subscribers that attach after messages arrive still see all of them. Construct the
 * consumer, then call Start to register it with the broker. Dispose cancels the broker consumer if
 * it was started and the channel is open, then unhooks the handler and disposes the subject. Stop
 * disposes the channel that was passed in.
 */
using System;
using System.Collections.Generic;
using Lornetec.AMQP.Connections;
using Lornetec.AMQP.Internal;
using RabbitMQ.Client;
using RabbitMQ.Client.Events;
using System.Reactive.Subjects;
using System.Reactive.Linq;

namespace Lornetec.TestUtilities
{
    public class RabbitMessagesConsumer : IDisposable
    {
        private readonly IModel channel;
        private readonly string queue;
        /// <summary>
        /// Passed to BasicConsume as the autoAck flag; the default is false.
        /// </summary>
        private readonly bool autoAck;
        private readonly EventingBasicConsumer consumer;
        /// <summary>
        /// Replays every message it has received, so memory grows with the number of deliveries
        /// until disposal.
        /// </summary>
        private readonly ReplaySubject<DeliveredMessage> messages;

        /// <summary>
        /// Received messages, replayed to every subscriber.
        /// </summary>
        public IObservable<DeliveredMessage> Messages => messages.AsObservable();
        private List<DateTime> receiveTimes = new List<DateTime>();
        
        public RabbitMessagesConsumer(IModel channel, string queue, bool autoAck = false)
        {
            consumer = new EventingBasicConsumer(channel);
            this.channel = channel;
            this.queue = queue;
            this.autoAck = autoAck;
            consumer.Received += OnMessageReceived;
            messages = new ReplaySubject<DeliveredMessage>();
            receiveTimes = new List<DateTime>();
        }
        
        /// <summary>
        /// Starts consuming messages.
        /// </summary>
        public void Start()
        {
            // Keeps the tag that BasicConsume returns so Dispose can cancel this consumer; before
            // Start it is null, and Dispose then skips the cancel.
            consumerTag = channel.BasicConsume(queue, autoAck, consumer);
        }

        /// <summary>
        /// Stops consuming messages. 
        /// </summary>
        public void Stop()
        {
            channel.Dispose();
        }
        
        private void OnMessageReceived(object sender, BasicDeliverEventArgs args)
        {
            var message = args.ToMessage();
            receiveTimes.Add(DateTime.Now);
            // Runs on the client's delivery thread, so subscribers are called from that thread.
            messages.OnNext(message);
        }
        
        public void Dispose()
        {
            // Makes a repeated Dispose do nothing instead of cancelling and disposing twice.
            if (disposed) return;
            disposed = true;

            // Cancels the broker consumer and unhooks the handler before disposing the subject, so no
            // delivery reaches a disposed subject.
            if (consumerTag != null && channel.IsOpen) channel.BasicCancel(consumerTag);
            consumer.Received -= OnMessageReceived;
            messages.Dispose();
            GC.SuppressFinalize(this);
        }

        private bool disposed;
        private string consumerTag;
    }
}
