/*
 * Exception raised when comparing math content fails; it keeps the standard serialization
 * constructor.
 */
namespace Lornetec.Docx.Compare.Math;

using System;
using System.Runtime.Serialization;

[Serializable()]
public class MathCompareException : Exception
{
    public MathCompareException(string message) : base(message) { }

    protected MathCompareException(
        SerializationInfo serializationInfo,
        StreamingContext streamingContext) : base(serializationInfo, streamingContext)
    {
    }
}
