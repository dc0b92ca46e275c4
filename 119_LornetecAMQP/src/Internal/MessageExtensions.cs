/*
 * Converts between RabbitMQ client types and this library's message types. Incoming delivery and
 * return events become DeliveredMessage and UndeliverableMessage, and library MessageProperties
 * become client BasicProperties for outgoing messages. In both directions an optional property is
 * copied only when it is present or non-null, so an absent field stays absent instead of taking a
 * client default. Timestamps cross the boundary as Unix time.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RabbitMQ.Client;
using RabbitMQ.Client.Events;
using RabbitMQ.Client.Framing;
using Lornetec.AMQP.Connections;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Extensions;
using MessageProperties = Lornetec.AMQP.Connections.MessageProperties;

namespace Lornetec.AMQP.Internal
{
    public static class MessageExtensions
    {
        private static MessageProperties AsAmqpMessageProperties(this IBasicProperties amqpMessageProperties)
        {
            // Each Is...Present check keeps an unset header as null rather than reading whatever
            // value the client holds for it.
            string? contentType = amqpMessageProperties.IsContentTypePresent() ? amqpMessageProperties.ContentType! : null;
            string? correlationId = amqpMessageProperties.IsCorrelationIdPresent() ? amqpMessageProperties.CorrelationId! : null;
            // If the client gives no parsed ReplyToAddress, the raw string becomes the routing key
            // of a direct address with an empty exchange name, e.g. "reply.queue" gives exchange
            // "" and routing key "reply.queue".
            PublicationAddress? replyTo = amqpMessageProperties.IsReplyToPresent() ? (amqpMessageProperties.ReplyToAddress ?? new PublicationAddress("direct", "", amqpMessageProperties.ReplyTo)) : null;
            // Read without a presence check because MessageProperties holds persistence as a plain
            // bool.
            bool isPersistent = amqpMessageProperties.Persistent;
            byte? priority = amqpMessageProperties.IsPriorityPresent() ? amqpMessageProperties.Priority : null;
            // The AMQP timestamp holds Unix time, which TimeUtils turns into a .NET DateTime.
            System.DateTime? timestamp = amqpMessageProperties.IsTimestampPresent() ? TimeUtils.UnixTimeToDotnet(amqpMessageProperties.Timestamp.UnixTime) : null;
            string? expiration = amqpMessageProperties.IsExpirationPresent() ? amqpMessageProperties.Expiration : null;
            // A reference cast only, so the returned properties share the client's header
            // dictionary instead of copying it.
            IDictionary<string, object?>? headers = amqpMessageProperties.IsHeadersPresent() ? (IDictionary<string, object?>) amqpMessageProperties.Headers : null;

            return new MessageProperties(
                contentType,
                correlationId,
                replyTo,
                isPersistent,
                priority,
                timestamp,
                expiration,
                headers
            );
        }
        
        /// <summary>
        /// Null or empty optional fields are left unset, so they are not written onto the outgoing
        /// properties.
        /// </summary>
        internal static IBasicProperties AsBasicProperties(this MessageProperties amqpMessageProperties)
        {
            var basicProperties = new BasicProperties();

            if (amqpMessageProperties.ContentType != null)
                basicProperties.ContentType = amqpMessageProperties.ContentType;
            if (amqpMessageProperties.CorrelationID != null)
                basicProperties.CorrelationId = amqpMessageProperties.CorrelationID;
            // The reply address is sent in its string form.
            if (amqpMessageProperties.ReplyTo != null)
                basicProperties.ReplyTo = amqpMessageProperties.ReplyTo.ToString();
            // Always assigned, so false is also set explicitly.
            basicProperties.Persistent = amqpMessageProperties.IsPersistent;
            if (amqpMessageProperties.Priority.HasValue)
                basicProperties.Priority = amqpMessageProperties.Priority.Value;
            if (amqpMessageProperties.Timestamp.HasValue)
                basicProperties.Timestamp = new AmqpTimestamp(amqpMessageProperties.Timestamp.Value.AsUnixTime());
            if (amqpMessageProperties.Expiration != null)
                basicProperties.Expiration = amqpMessageProperties.Expiration;
            // Copied into a new dictionary, so later changes to MessageProperties.Headers do not
            // alter properties already built.
            if (amqpMessageProperties.Headers != null)
                basicProperties.Headers = amqpMessageProperties.Headers.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
            return basicProperties;
        }

        /// <summary>
        /// Body, properties, exchange and routing key must be non-null. DeliveryTag and Redelivered
        /// are passed through unchanged.
        /// </summary>
        public static DeliveredMessage ToMessage(this BasicDeliverEventArgs basicDeliverEventArgs)
            => new DeliveredMessage(
                basicDeliverEventArgs.Body.AssertNotNull(),
                basicDeliverEventArgs.BasicProperties.AssertNotNull().AsAmqpMessageProperties(),
                new MessageRoutingInformation(
                    basicDeliverEventArgs.Exchange.AssertNotNull(),
                    basicDeliverEventArgs.RoutingKey.AssertNotNull()
                ),
                basicDeliverEventArgs.DeliveryTag,
                basicDeliverEventArgs.Redelivered
            );
        
        /// <summary>
        /// A message the broker sent back as unroutable. A missing ReplyText is replaced by a fixed
        /// explanatory string, and ReplyCode is kept as given.
        /// </summary>
        public static UndeliverableMessage ToMessage(this BasicReturnEventArgs basicReturnEventArgs)
            => new UndeliverableMessage(
                basicReturnEventArgs.Body.AssertNotNull(),
                basicReturnEventArgs.BasicProperties.AssertNotNull().AsAmqpMessageProperties(),
                new MessageRoutingInformation(
                    basicReturnEventArgs.Exchange.AssertNotNull(),
                    basicReturnEventArgs.RoutingKey.AssertNotNull()
                ),
                basicReturnEventArgs.ReplyText ?? "No reason provided (i.e. the broker didn\'t grace us with a human-readable reason...)",
                basicReturnEventArgs.ReplyCode
            );

        /// <summary>
        /// A null message gives null rather than throwing.
        /// </summary>
        public static string? GetMessageBodyAsString(this DeliveredMessage? msg)
        {
            if (msg == null)
                return null;
            else
            {
                // The body is decoded as UTF-8, which also covers plain ASCII bodies.
                return Encoding.UTF8.GetString(msg.Body);
            }
        }
    }
}
