/*
 * Excel-specific exception types that add no members of their own and pass every constructor
 * straight to the Office base classes. Callers can catch Excel failures apart from other Office
 * failures while keeping the friendly and technical messages and the wrapped COM or IO cause.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using Lornetec.Utilities.NetStandard.ExceptionHandling;

namespace Lornetec.Office.Excel
{
    [Serializable]
    public class ExcelException : OfficeException
    {
        public ExcelException(string friendlyMessage, string technicalMessage)
            : base(friendlyMessage, technicalMessage) { }

        public ExcelException(string friendlyMessage, COMException ex)
            : base(friendlyMessage, ex) { }

        public ExcelException(string friendlyMessage, LornetecIoException ex)
            : base(friendlyMessage, ex) { }

        /// <summary>
        /// Deserialization constructor that serializable exceptions need; without it the runtime
        /// cannot rebuild the exception from serialized data.
        /// </summary>
        protected ExcelException(SerializationInfo serializationInfo,
            StreamingContext streamingContext)
            : base(serializationInfo, streamingContext) { }
    }

    [Serializable]
    public class ExcelIncorrectPasswordException : OfficeIncorrectPasswordException
    {
        public ExcelIncorrectPasswordException(COMException innerException)
            : base(innerException) { }

        protected ExcelIncorrectPasswordException(SerializationInfo serializationInfo,
            StreamingContext streamingContext)
            : base(serializationInfo, streamingContext) { }
    }
}
