/*
 * Declares a serializable exception with the usual constructors, so it can carry a message, wrap
 * an inner exception, or be rebuilt from serialized data.
 */
using System;
using System.Runtime.Serialization;

namespace Lornetec.CompareTool.ComparisonDisplay
{
    [Serializable]
    public class ViewerException : Exception
    {
        public ViewerException()
        {
        }

        public ViewerException(string message) : base(message)
        {
        }

        /// <summary>
        /// Deserialization calls this constructor, and the base class restores the message and
        /// inner exception from serializationInfo.
        /// </summary>
        public ViewerException(SerializationInfo serializationInfo, StreamingContext streamingContext)
            : base(serializationInfo, streamingContext)
        {
        }

        public ViewerException(string msg, Exception innerException)
            : base(msg, innerException)
        {
        }
    }
}
