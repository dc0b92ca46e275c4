/*
 * Sealed exception taking caller-supplied friendly and technical texts; the friendly text becomes
 * Exception.Message, and the private constructor restores both on deserialization.
 */
using System;
using System.Runtime.Serialization;

namespace Lornetec.Office;

[Serializable]
public sealed class OfficeInstallNotFoundException : OfficeException
{
    public OfficeInstallNotFoundException(string friendlyMessage, string technicalMessage)
        : base(friendlyMessage, technicalMessage)
    {
    }

    private OfficeInstallNotFoundException(
            SerializationInfo serializationInfo,
            StreamingContext streamingContext)
        : base(serializationInfo, streamingContext)
    {
    }
}
