/*
 * Exception type in the comparison namespace that offers the usual four Exception constructors,
 * including the protected one that restores its state from serialized data.
 */
using System;
using System.Runtime.Serialization;

namespace Lornetec.Docx.Compare
{
    [Serializable]
    public class DocxCompareException : Exception
    {
        public DocxCompareException()
        {
        }

        public DocxCompareException(string message) : base(message)
        {
        }

        public DocxCompareException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected DocxCompareException(SerializationInfo serializationInfo, StreamingContext streamingContext) : base(serializationInfo, streamingContext)
        {
        }
    }
}
