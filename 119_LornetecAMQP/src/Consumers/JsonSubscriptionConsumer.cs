/*
 * Turns delivered AMQP messages into calls to handler methods, rejecting anything it cannot read.
 * The non-generic class checks the content type and decodes the body as UTF-8, then passes the
 * text to HandleJsonMessage. The generic subclass seals that step, deserialises the text into
 * TMessage and hands the typed value to its own abstract HandleMessage. A failure at any stage is
 * logged, reported to Track and answered with a reject that does not requeue, so an unreadable
 * message is dropped rather than redelivered.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Lornetec.AMQP.Connections;
using Lornetec.Json;
using Lornetec.Monitoring;
using Lornetec.Utilities.NetStandard;
using log4net;

namespace Lornetec.AMQP.Consumers
{
    /// <summary>
    /// JSON-specific helpers for a <see cref="Consumer"/>.
    /// </summary>
    public abstract class JsonSubscriptionConsumer : SubscriptionConsumer
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(JsonSubscriptionConsumer));

        /// <summary>
        /// The subscription is always exclusive and durable; derived consumers choose only the
        /// exchange, routing key and concurrency limit.
        /// </summary>
        protected JsonSubscriptionConsumer(
            string exchange,
            string routingKey,
            int? concurrentMessageProcessingLimit)
            : base(exchange, routingKey, 
                   exclusive: true, durable: true, concurrentMessageProcessingLimit) { }


        protected override async Task<Response> HandleMessage(
            DeliveredMessage message, CancellationToken cancellationToken)
        {
            var jsonMessage = GetUTF8JsonMessage(message);

            // A null result stands for both a wrong content type and a failed decode, and either
            // one destroys the message.
            return jsonMessage == null
                ? new Response().RejectAndDestroy(message)
                : await HandleJsonMessage(message, jsonMessage, cancellationToken).ConfigureAwait(true);
        }


        /// <summary>
        /// Gets a UTF-8 decoded JSON message. Returns null if the message's
        /// content is not UTF-8 encoded or if it isn't JSON.
        /// </summary>
        private static string GetUTF8JsonMessage(Message amqpMessage)
        {
            // The match is exact and ordinal, so a content type with extra parameters or different
            // casing is rejected like a missing one.
            if (amqpMessage.Properties.ContentType != "application/vnd.lornetec.request+json")
            {
                var message =
                    amqpMessage.Properties.ContentType == null
                        ? "No ContentType specified in incoming message."
                        : "Unexpected ContentType in incoming message. (ContentType = " +
                        $"\"{amqpMessage.Properties.ContentType}\"";

                var context = new Dictionary<string, object> { { "message", amqpMessage.MessageDescription() } };

                Log.Warn(message);
                Track.Instance.CaptureMessage(message, MonitoringMsgLevel.Warning, context);

                return null;
            }

            try
            {
                // Any exception from decoding is caught below and becomes a null result instead of
                // escaping the handler.
                return amqpMessage.Body.FromUtf8Bytes();
            }
            catch (Exception e)
            {
                const string message = "Failed to deserialize incoming message to UTF-8.";

                var se = new SerializationException(message, e);
                var context = new Dictionary<string, object> { { "message", amqpMessage.MessageDescription() } };

                // The full message description goes to the log, while Track gets it only as
                // context beside the wrapped exception.
                Log.Error($"{message} Message:\n{amqpMessage.MessageDescription()}", e);
                Track.Instance.CaptureException(se, context);

                return null;
            }
        }


        protected abstract
            Task<Response> HandleJsonMessage(DeliveredMessage amqpDeliveredMessage, string jsonBody, CancellationToken cancellationToken);
    }


    /// <summary>
    /// A <see cref="SubscriptionConsumer"/> that expects to receive messages that
    /// are UTF8, JSON encoded and can be deserialised into a given <typeparamref name="TMessage"/> type.
    ///
    /// The only abstract bit of functionality that this consumer doesn't provide
    /// is handling the message (however deserialised), ack'ing if the handling is 
    /// successful, or nack'ing if not.
    /// </summary>
    /// <typeparam name="TMessage">The type to deserialise the JSON message as.</typeparam>
    public abstract class JsonSubscriptionConsumer<TMessage> : JsonSubscriptionConsumer
    {
        /// <summary>
        /// Static fields are per closed generic type, so each TMessage gets its own logger field.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(JsonSubscriptionConsumer<TMessage>));

        protected JsonSubscriptionConsumer(
            string exchange, string routingKey, int? concurrentMessageProcessingLimit) 
            : base(exchange, routingKey, concurrentMessageProcessingLimit) { }


        /// <summary>
        /// Sealing this override means subclasses can only supply the typed HandleMessage and
        /// cannot change how JSON is parsed or rejected.
        /// </summary>
        protected sealed override
            async Task<Response> HandleJsonMessage(
                DeliveredMessage amqpDeliveredMessage, string jsonBody, CancellationToken cancellationToken)
        {
            TMessage message;

            try
            {
                message = jsonBody.FromJson<TMessage>();

                if (message == null)
                {
                    // A null result, for example from a body of "null", is thrown inside the try
                    // so it follows the same log, report and reject path as a parse error.
                    throw new ArgumentNullException(
                        "Failed to deserialize Message as type: " + typeof(TMessage).Name + ".");
                }
            }
            catch (Exception e)
            {
                var errorMessage = "Failed to deserialize incoming message as type: " + typeof(TMessage).Name + ".";
                var se = new SerializationException(errorMessage, e);

                Log.Error($"{errorMessage} Message:\n{jsonBody}");
                Track.Instance.CaptureException(se, new Dictionary<string, object> { { "jsonBody", jsonBody } });

                // Only the JSON body, not the message description, is attached here as context.
                return new Response().RejectAndDestroy(amqpDeliveredMessage);
            }

            // This typed overload is picked by its TMessage parameter, not the base HandleMessage
            // overridden in the non-generic class.
            return await HandleMessage(amqpDeliveredMessage, message, cancellationToken).ConfigureAwait(true);
        }


        protected abstract 
            Task<Response> HandleMessage(
                DeliveredMessage amqpDeliveredMessage, 
                TMessage message,
                CancellationToken cancellationToken);
    }
}
