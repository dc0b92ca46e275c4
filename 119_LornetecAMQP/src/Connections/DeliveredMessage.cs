/*
 * Extends Message with the broker's delivery tag and redelivery flag. Channel.Accept and
 * Channel.Reject pass DeliveryTag back to the broker to settle this particular delivery.
 */
namespace Lornetec.AMQP.Connections
{
    public class DeliveredMessage : Message
    {
        private readonly ulong _deliveryTag;
        private readonly bool _redelivered;

        public ulong DeliveryTag
        {
            get
            {
                return _deliveryTag;
            }
        }

        /// <summary>
        /// Holds the redelivered flag exactly as given to the constructor; no logic here changes
        /// it.
        /// </summary>
        public bool Redelivered
        {
            get
            {
                return _redelivered;
            }
        }

        public DeliveredMessage(byte[] body, MessageProperties properties, MessageRoutingInformation routingInformation, ulong deliveryTag, bool redelivered)
            : base(body, properties, routingInformation)
        {
            _deliveryTag = deliveryTag;
            _redelivered = redelivered;
        }
    }
}
