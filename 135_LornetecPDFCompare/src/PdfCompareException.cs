/*
 * Exception type for PDF comparison failures that can carry a user-facing message separately from
 * a technical one.
 */
using System;

namespace Lornetec.PDF.Compare
{
    /// <summary>
    /// Any exceptions that are thrown in PDF Compare
    /// </summary>
    [Serializable]
    public class PdfCompareException : Exception
    {
        public readonly string FriendlyMessage;
        public readonly string ExceptionMessage;

        /// <summary>
        /// The friendly message also becomes the base Message, and ExceptionMessage stays null
        /// unless one is given. The other constructors leave both fields null.
        /// </summary>
        public PdfCompareException(string friendlyMessage, string exceptionMessage = null, Exception innerException = null) : base(friendlyMessage, innerException)
        {
            FriendlyMessage = friendlyMessage;
            ExceptionMessage = exceptionMessage;
        }
        
        public PdfCompareException(string message) : base(message)
        {
        }

        public PdfCompareException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Serialization constructor that only passes through to the base class, so FriendlyMessage
        /// and ExceptionMessage are not restored.
        /// </summary>
        protected PdfCompareException(System.Runtime.Serialization.SerializationInfo serializationInfo, System.Runtime.Serialization.StreamingContext streamingContext) : base(serializationInfo, streamingContext)
        {
        }
    }
}
