/*
 * Exception for inputs the comparer cannot handle; the comparer core throws it for template
 * documents, detected by 'template' in the main part's content type, and it offers the usual
 * constructors.
 */
using System;
using System.Runtime.Serialization;

namespace Lornetec.Docx.Compare
{
    [Serializable]
    public class DocxUnsupportedFeatureException : Exception
    {
        public DocxUnsupportedFeatureException()
        {
        }

        public DocxUnsupportedFeatureException(string message) : base(message)
        {
        }

        public DocxUnsupportedFeatureException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected DocxUnsupportedFeatureException(SerializationInfo serializationInfo, StreamingContext streamingContext) : base(serializationInfo, streamingContext)
        {
        }
    }
}
