/*
 * Exception type raised when redline output cannot be generated, such as numbering properties
 * missing an id or level.
 */
using System;
using System.Runtime.Serialization;

namespace Lornetec.Docx.Redline
{
    [Serializable]
    public class RedlineGenerationException : Exception
    {
        public RedlineGenerationException(string message) : base(message)
        {
        }

        protected RedlineGenerationException(SerializationInfo serializationInfo, StreamingContext streamingContext)
            : base(serializationInfo, streamingContext)
        {
        }
    }
}
