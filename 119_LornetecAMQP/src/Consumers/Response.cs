using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Lornetec.AMQP.Connections;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.AMQP.Consumers
{
    /// <summary>
    /// A <see cref="Response"/> is intended to be a fluent interface for
    /// specifying how to handle a message once it's been processed within
    /// <see cref="Consumer.HandleMessage"/>.
    ///
    /// In addition to acknowledging the message (or not), consumers can publish new messages, etc.
    /// <see cref="ChannelActionSequence"/> expresses sequence of actions on a given AMQP channel.
    /// </summary>
    public class Response
    {
        #region Operations

        /// <summary>
        /// Returns a response with the given channel action added to the
        /// sequence of channel actions.
        /// </summary>
        public Response Then(ChannelAction channelAction)
            => new Response(ChannelActionSequence.Append(channelAction), ConsumerAction);


        /// <summary>
        /// Returns a response with the given sequence of channel actions
        /// appended to the sequence of channel actions.
        /// </summary>
        public Response Then(IEnumerable<ChannelAction> channelActionSequence)
            => new Response(ChannelActionSequence.Concat(channelActionSequence), ConsumerAction);


        /// <summary>
        /// Returns a response with the given sequence of channel actions
        /// appended to the sequence of channel actions.
        /// </summary>
        public Response Then(params ChannelAction[] channelActionSequence)
            => new Response(ChannelActionSequence.Concat(channelActionSequence), ConsumerAction);


        /// <summary>
        /// Returns a response with a <see cref="ChannelAction.AcceptMessage"/>
        /// action added to the sequence.
        /// </summary>
        public Response Accept(DeliveredMessage message) 
            => Then(ChannelAction.AcceptMessage(message));


        /// <summary>
        /// Returns a response with a <see cref="ChannelAction.RejectMessage"/>
        /// action added to the sequence, such that the message will be
        /// destroyed.
        /// </summary>
        public Response RejectAndDestroy(DeliveredMessage message) 
            => Then(ChannelAction.RejectMessage(message, requeue: false));


        /// <summary>
        /// Returns a response with a <see cref="ChannelAction.RejectMessage"/>
        /// action added to the sequence, such that the message will be
        /// rejected and requeued to its AMQP Message Queue.
        /// </summary>
        public Response RejectAndRequeue(DeliveredMessage message) 
            => Then(ChannelAction.RejectMessage(message, requeue: true));

        #endregion

        #region Response Operations

        /// <summary>
        /// Returns a response with a send action for a message with the given
        /// body and exchange/routing information.
        /// </summary>
        public Response Send(
            byte[] body, 
            MessagePropertiesBuilder properties, 
            string exchange, 
            string routingKey) => Send(body, properties.ToMessageProperties(), exchange, routingKey);


        /// <summary>
        /// Returns a response with a send action for a message with the given
        /// body and exchange/routing information.
        /// </summary>
        public Response Send(
            byte[] body, 
            MessageProperties properties, 
            string exchange, 
            string routingKey) =>
            Send(new Message(body, properties, 
                    new MessageRoutingInformation(exchange, routingKey)), 
                expectMessageToBeDelivered: true);


        /// <summary>
        /// Returns a response with a send action for the given message.
        /// </summary>
        public Response Send(Message message, bool expectMessageToBeDelivered = true)
            => Then(ChannelAction.SendMessage(message, expectMessageToBeDelivered));


        /// <summary>
        /// Returns a response with a send action for a sequence of messages.
        /// </summary>
        public Response Send(params Message[] messages) => Send((IEnumerable<Message>) messages);


        /// <summary>
        /// Returns a response with a send action for a sequence of messages.
        /// Please see <see cref="Send(Message, bool)"/> for further details.
        /// </summary>
        public Response Send(IEnumerable<Message> messages) => 
            Then(messages.Select(message => ChannelAction.SendMessage(message, expectMessageToBeDelivered: true)));


        /// <summary>
        /// Returns a response with a send action for a message to reply to
        /// again. This version of the method is similar to
        /// <see cref="Send(Message, bool)"/> but allows you to easily reply to
        /// a Request using a provided <see cref="DeliveredMessage"/>. If the
        /// incoming <see cref="DeliveredMessage"/> has a correlation ID then
        /// this response will also carry it over to the reply.
        /// (https://www.rabbitmq.com/direct-reply-to.html)
        /// </summary>
        public Response ReplyTo(
            DeliveredMessage messageToReplyTo,
            byte[] body, 
            MessagePropertiesBuilder properties) =>
            ReplyTo(messageToReplyTo, body, properties.ToMessageProperties());


        /// <summary>
        /// Returns a response with a send action for a message to reply to
        /// again. This version of the method is similar to
        /// <see cref="Send(Message, bool)"/> but allows you to easily reply to
        /// a Request using a provided <see cref="DeliveredMessage"/>. If the
        /// incoming <see cref="DeliveredMessage"/> has a correlation ID then
        /// this response will also carry it over to the reply.
        /// (https://www.rabbitmq.com/direct-reply-to.html)
        /// </summary>
        public Response ReplyTo(
            DeliveredMessage messageToReplyTo,
            byte[] body, 
            MessageProperties properties)
        {
            // A reply needs an address to go to. Throwing here fails when the response is built,
            // before any channel action for the reply is added.
            if (messageToReplyTo.Properties.ReplyTo == null)
            {
                throw new System.InvalidOperationException(
                    $"The given message has no {nameof(MessageProperties.ReplyTo)}Address.");
            }

            // A correlation ID set by the caller always wins. The request's ID is copied over only
            // when the reply has none; if neither has one, the reply is sent without it.
            if (properties.CorrelationID == null && messageToReplyTo.Properties.CorrelationID != null)
            {
                var propertiesBuilder = MessagePropertiesBuilder.From(properties);
                propertiesBuilder.CorrelationID = messageToReplyTo.Properties.CorrelationID;

                properties = propertiesBuilder.ToMessageProperties();
            }

            // The routing comes from the request's reply address, not from an exchange and routing
            // key. The reply is expected to be delivered.
            return Send(new Message(
                    body, 
                    properties,
                    MessageRoutingInformation.FromAddress(messageToReplyTo.Properties.ReplyTo))
                , expectMessageToBeDelivered: true);
        }


        /// <summary>
        /// Returns a response whose <see cref="ConsumerAction"/> tells the
        /// consumer to stop consuming.
        /// </summary>
        public Response AndStopConsuming(bool letActiveMessageHandlersFinish = true) => 
            new Response(ChannelActionSequence, 
                letActiveMessageHandlersFinish 
                    ? ConsumerActionKind.StopConsuming 
                    : ConsumerActionKind.StopConsumingAndCancelActiveMessageHandlers);

        #endregion

        #region Properties

        /// <summary>
        /// A sequence of <see cref="ChannelAction"/>s - such
        /// as <see cref="ChannelAction.AcceptMessage"/> for an incoming
        /// message - to be executed on the AMQP channel associated with the
        /// message received.
        /// </summary>
        public ReadOnlyCollection<ChannelAction> ChannelActionSequence { get; }

        /// <summary>
        /// The action to take after handling a message. If this is unset then
        /// the consumer shouldn't change anything; if this is set then the
        /// consumer may alter how it behaves.
        /// </summary>
        public ConsumerActionKind? ConsumerAction { get; }

        #endregion

        #region Constructor/Fields

        /// <summary>
        /// An empty response: no channel actions and no consumer action, the start of every
        /// fluent chain.
        /// </summary>
        public Response()
            : this(Enumerable.Empty<ChannelAction>(), null)
        {
        }

        /// <summary>
        /// Intended only to be called by <see cref="Response"/> itself.
        /// </summary>
        private Response(IEnumerable<ChannelAction> channelActionSequence, ConsumerActionKind? consumerAction)
        {
            // Every fluent method builds a new Response from this sequence, so an existing
            // Response is never altered. A partly built response can be reused as a base for
            // several different ones.
            ChannelActionSequence = channelActionSequence.ToReadOnlyCollection();
            // Null means the consumer keeps its current behaviour. The consumer action is carried
            // separately from the channel actions, so AndStopConsuming can appear anywhere in the
            // chain and later calls keep it.
            ConsumerAction = consumerAction;
        }
        #endregion

        #region Non-Trivial Public Types
        /// <summary>
        /// To be read by the Consumer after HandleMessage to see how to
        /// proceed.
        /// </summary>
        public enum ConsumerActionKind
        {
            /// <summary>
            /// Stops taking new messages but lets handlers that are already running finish.
            /// </summary>
            StopConsuming,
            /// <summary>
            /// Stops taking new messages and also cancels handlers that are still running.
            /// </summary>
            StopConsumingAndCancelActiveMessageHandlers
        }

        #endregion
    }
}
