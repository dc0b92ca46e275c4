/*
 * Wraps a message's raw body bytes with its properties and routing information, and turns them
 * into readable text for logs. MessageDescription joins the text from BodyDescription with JSON
 * forms of the properties and routing data, and ToString returns that same string.
 */
using System;
using Lornetec.Json;
using Lornetec.Monitoring;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.AMQP.Connections
{
    public class Message
    {
        private readonly Byte[] _body;
        private readonly MessageProperties _properties;
        private readonly MessageRoutingInformation _routingInformation;

        public Byte[] Body { get { return _body; } }
        public MessageProperties Properties { get { return _properties; } }
        public MessageRoutingInformation RoutingInformation { get { return _routingInformation; } }

        public Message(Byte[] body, MessageProperties properties, MessageRoutingInformation routingInformation)
        {
            _body = body;
            _properties = properties;
            _routingInformation = routingInformation;
        }

        public String BodyDescription()
        {
            String bodyDescription;

            try
            {
                // If decoding as UTF-8 or the not-null check throws, the catch below falls back to
                // showing the bytes as ASCII, prefixed with a warning that gives the byte count.
                bodyDescription = IoTools.FromUtf8Bytes(this.Body).AssertNotNull();
            }
            catch
            {
                try
                {
                    String ascii = IoTools.GetAsciiString(this.Body, 0, this.Body.Length);
                    bodyDescription = $"Warning: byte[{this.Body.Length}] could not be parsed as UTF-8. Displaying as ASCII:\n{ascii.AssertNotNull()}";
                }
                catch (Exception e)
                {
                    // This is reached only when the ASCII fallback also throws. The exception is
                    // reported and a fixed placeholder is returned, so that describing a message
                    // never throws from here.
                    Track.Instance.CaptureException(e, null, null, false);
                    bodyDescription = "Unknown error occurred in deserialization.";
                }
            }

            // Text of up to 1100 characters is kept whole. Longer text is cut to 1024 characters
            // plus a count. For example, 1500 characters become the first 1024 and "... (476
            // characters truncated)". Text of 1025–1100 characters is never cut, because the
            // suffix would be nearly as long as what it removed.
            if (bodyDescription.Length > 1100)
                bodyDescription = bodyDescription.Substring(0, 1024) + $"... ({bodyDescription.Length - 1024} characters truncated)";

            return bodyDescription;
        }

        public String MessageDescription()
        {
            return $"Message(body: {BodyDescription()}, properties: {Properties.ToJson()}, routingInformation: {RoutingInformation.ToJson()})";
        }
        public override String ToString()
        {
            return this.MessageDescription();
        }
    }
}
