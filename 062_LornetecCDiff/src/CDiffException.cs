/*
 * Exception type for this library, carrying an optional message and inner exception, plus the
 * constructor that binary serialization requires.
 */
using System;
using System.Runtime.Serialization;

namespace Lornetec.CDiff
{
    [Serializable]
    public class CDiffException : Exception
    {
        public CDiffException() { }
        protected CDiffException(SerializationInfo info, StreamingContext context) : base(info, context) { }
        public CDiffException(string message) : base(message) { }
        public CDiffException(string message, Exception innerException) : base(message, innerException) { }
    }
}
