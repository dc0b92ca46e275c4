using System;

namespace Lornetec.AMQP
{
    /// <summary>
    /// An empty exception, used to wrap exceptions happening inside the AMQP controller.
    /// </summary>
    public class AmqpConnectionException : Exception
    {
        /// <summary>
        /// Creates a blank <see cref="AmqpConnectionException" />.
        /// </summary>
        public AmqpConnectionException()
        {
        }
        
        /// <summary>
        /// Creates a blank <see cref="AmqpConnectionException" /> with a specified message and (optional)
        /// innerException.
        /// </summary>
        /// <param name="message">The message </param>
        public AmqpConnectionException(string message) : base(message)
        {
        }
        
        /// <inheritdoc />
        public AmqpConnectionException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
