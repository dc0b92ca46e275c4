/*
 * Holds the exchange name and routing key that a message is published with. It is serializable as
 * a data contract. FromAddress builds one from a RabbitMQ PublicationAddress.
 */
using System;
using System.Runtime.Serialization;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.AMQP.Connections
{
    [DataContract()]
    public class MessageRoutingInformation
    {
        [DataMember (IsRequired = true)]
        public String Exchange { get { return _exchange; } }
        [DataMember (IsRequired = true)]
        public String RoutingKey { get { return _routingKey; } }

        private readonly String _exchange;
        private readonly String _routingKey;

        public MessageRoutingInformation(String exchange, String routingKey)
        {
            _exchange = exchange;
            _routingKey = routingKey;
        }

        public static MessageRoutingInformation FromAddress(RabbitMQ.Client.PublicationAddress address)
        {
            // Both parts of the address go through AssertNotNull before they are stored.
            return new MessageRoutingInformation(address.ExchangeName.AssertNotNull(), address.RoutingKey.AssertNotNull());
        }
    }
}
