/*
 * Exception for malformed messages, offering the usual constructor set, including the protected
 * serialization constructor that [Serializable] exceptions need.
 */
using System;
using System.Runtime.Serialization;

namespace Lornetec.CompareMessaging
{
    [Serializable]
    public class MessageFormatException : Exception
    {
        public MessageFormatException()
        {
        }

        public MessageFormatException(string message) : base(message)
        {
        }

        public MessageFormatException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected MessageFormatException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
