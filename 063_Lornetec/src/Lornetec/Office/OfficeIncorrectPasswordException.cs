/*
 * Reports a rejected password with a fixed friendly message and keeps the wrapped COM error's
 * message as the technical one; its constructors are protected, so only derived types can build
 * it.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;

namespace Lornetec.Office;

[Serializable]
public class OfficeIncorrectPasswordException : OfficeException
{
    protected OfficeIncorrectPasswordException(COMException innerException)
        : base("The password was incorrect.", innerException)
    {
    }

    protected OfficeIncorrectPasswordException(
            SerializationInfo serializationInfo,
            StreamingContext streamingContext)
        : base(serializationInfo, streamingContext)
    {
    }
}
