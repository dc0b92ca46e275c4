/*
 * Exception type for comparison failures that carries a message; the protected constructor lets
 * serialization-based deserialization rebuild it.
 */
using System.Runtime.Serialization;

namespace Lornetec.Xlsx.Redline
{
    [Serializable]
    public class ExcelCompareException : Exception
    {
        public ExcelCompareException(string message)
            : base(message)
        { }

        protected ExcelCompareException(SerializationInfo serializationInfo, StreamingContext streamingContext)
            : base(serializationInfo, streamingContext)
        { }
    }
}
