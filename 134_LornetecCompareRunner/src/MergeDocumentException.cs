/*
 * Exception type that carries only a message. It is marked serializable and has the serialization
 * constructor, so instances can be rebuilt from serialized data.
 */
using System;

namespace Lornetec.CompareRunner
{
    [Serializable]
    public class MergeDocumentException : Exception
    {
        public MergeDocumentException(string message) : base(message)
        {
        }

        protected MergeDocumentException(
            System.Runtime.Serialization.SerializationInfo serializationInfo,
            System.Runtime.Serialization.StreamingContext streamingContext) : base(serializationInfo, streamingContext)
        {
        }
    }
}
