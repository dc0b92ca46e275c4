/*
 * Connects an ITaskHandler to a subscription: each delivered message goes to the handler, and the
 * Reply it returns becomes a Response. That Response may publish a reply to the message's ReplyTo,
 * sends any follow-up messages, and accepts, rejects or requeues the message. The queueing mode
 * decides whether the base subscription uses an exclusive queue, and the handler's
 * ConcurrentTaskLimit caps concurrent processing. Handler exceptions, null replies and invalid
 * replies are reported to monitoring, and the message is rejected and destroyed. The one exception
 * is a cancellation requested through the token, which propagates to the caller.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Lornetec.AMQP.Connections;
using Lornetec.Monitoring;
using Lornetec.Utilities.NetStandard.Diagnostics;
using log4net;

namespace Lornetec.AMQP.Consumers.RPC
{
    public class RPCConsumer : SubscriptionConsumer
    {
        public enum QueueingMode
        {
            /// <summary>
            /// The consumer shares a queue with other clients.
            /// </summary>
            UseSharedQueueAndCompeteForMessages,

            /// <summary>
            /// The queue will be exclusive to us, but not to anyone else, so all messages will go to all clients.
            /// </summary>
            UseExclusiveQueueAndReceiveAllMessages
        }

        private static readonly ILog log = LogManager.GetLogger(typeof(RPCConsumer));
        private readonly ITaskHandler taskHandler;
        private readonly QueueingMode mode;

        /// <summary>
        /// Durable is always true, and exclusive is set only for
        /// UseExclusiveQueueAndReceiveAllMessages. taskHandler is dereferenced in the
        /// base-constructor arguments, so a null handler throws before the body runs.
        /// </summary>
        public RPCConsumer(string exchange, string routingKey, ITaskHandler taskHandler, QueueingMode mode = QueueingMode.UseSharedQueueAndCompeteForMessages)
            : base(exchange, routingKey,
                   exclusive: mode == QueueingMode.UseExclusiveQueueAndReceiveAllMessages, durable: true, concurrentMessageProcessingLimit: taskHandler.ConcurrentTaskLimit)
        {
            this.taskHandler = taskHandler;
            this.mode = mode;
        }

        /// <summary>
        /// Gets the TaskHandler that we use to process Messages.
        /// </summary>
        public ITaskHandler TaskHandler => this.taskHandler;

        /// <summary>
        /// Gets the queuing mode this consumer is operating with.
        /// </summary>
        public QueueingMode Mode => this.mode;

        /// <summary>
        /// Builds the Response in order: the reply first (only when ReplyProperties is set), then
        /// the follow-up messages, then the acknowledgement. A reply aimed at a message with no
        /// ReplyTo short-circuits to a fresh Response that only rejects and destroys, so any
        /// follow-up messages in that Reply are dropped.
        /// </summary>
        private static Response HandleResponseForMessage(Reply reply, DeliveredMessage message)
        {
            var response = new Response();
            // A Reply carries a reply only when ReplyProperties is non-null; a ReplyBody paired
            // with null properties is never published.
            if (reply.ReplyProperties != null)
            {
                if (message.Properties.ReplyTo == null)
                {
                    const string assertMessage = "TaskHandler attempted to send a reply to a message that has no ReplyTo.";
                    Assert.That(false, assertMessage);
                    Track.Instance.CaptureException(
                        new InvalidOperationException("TaskHandler attempted to send a reply to a message that has no ReplyTo."),
                        new Dictionary<string, object>
                        {
                            {"message", message.MessageDescription()},
                            {"reply", new Message(reply.ReplyBody ?? Array.Empty<byte>(), reply.ReplyProperties, new MessageRoutingInformation("<None>", "<None>")).MessageDescription()}
                        });

                    // The task handler tried to reply to the message, but it is an unreplyable.
                    // We have no options, because we can't actually send a message back, and since we won't receive an ACK,
                    // the only possible choice is to reject the message and destroy it. No point in sending it back to ourselves.
                    return new Response().RejectAndDestroy(message);
                }

                // A null ReplyBody is sent as an empty byte array.
                response = response.ReplyTo(message, reply.ReplyBody ?? Array.Empty<byte>(), reply.ReplyProperties);
            }

            response = response.Send(reply.FollowUpMessages);
            switch (reply.Acknowledgement)
            {
                case Reply.AcknowledgementKind.Accept:
                    return response.Accept(message);
                case Reply.AcknowledgementKind.RejectAndDestroy:
                    return response.RejectAndDestroy(message);
                case Reply.AcknowledgementKind.RejectAndRequeue:
                    return response.RejectAndRequeue(message);
                // An acknowledgement outside the three enum members, such as one produced by a
                // cast, is tracked. A fresh Response then rejects and destroys the message,
                // discarding the reply and follow-ups built so far.
                default:
                    Track.Instance.CaptureException(
                        new InvalidOperationException($@"Unknown value for acknowledgement: {reply.Acknowledgement}"),
                        new Dictionary<string, object>
                        {
                            {"message", message.MessageDescription()},
                        });
                    return new Response().RejectAndDestroy(message);
            }
        }

        /// <summary>
        /// Every path returns a Response, except a cancellation requested on the given token, which
        /// is rethrown.
        /// </summary>
        protected override async Task<Response> HandleMessage(DeliveredMessage message, CancellationToken cancellationToken)
        {
            try
            {
                Reply? reply = await this.TaskHandler.HandleAmqpMessage(message, cancellationToken);

                // A null Reply is logged and tracked as an error rather than thrown, and the
                // message is destroyed rather than requeued.
                if (reply != null)
                {
                    return HandleResponseForMessage(reply, message);
                }
                else
                {
                    log.Error("TaskHandler.HandleMessage gave us a null Reply for the Message. Message contents:\n" + message.MessageDescription());
                    Track.Instance.CaptureMessage("TaskHandler.HandleMessage invalidly gave us a null Reply.", MonitoringMsgLevel.Error, new Dictionary<string, object> { { "message", message.MessageDescription() } });
                    return new Response().RejectAndDestroy(message);
                }
            }
            catch (OperationCanceledException e)
            {
                // The exception counts as real cancellation only when this token was signalled.
                // Otherwise it is wrapped, tracked and handled like any other handler failure.
                if (cancellationToken.IsCancellationRequested)
                {
                    throw;
                }

                Track.Instance.CaptureException(new InvalidOperationException($"An unexpected OperationCanceledException was thrown by TaskHandler.HandleMessage", e),
                    new Dictionary<string, object> { { "message", message.MessageDescription() } });
                return new Response().RejectAndDestroy(message);
            }
            catch (Exception e)
            {
                // Any other exception is tracked along with the message description, and the
                // message is destroyed rather than requeued.
                Track.Instance.CaptureException(e, new Dictionary<string, object> { { "message", message.MessageDescription() } });
                return new Response().RejectAndDestroy(message);
            }
        }
    }
}
