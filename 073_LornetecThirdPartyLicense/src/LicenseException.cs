/*
 * Thrown when an embedded licence resource cannot be found or cannot be decoded, which is distinct
 * from access being refused.
 */
using System.Runtime.Serialization;

namespace Lornetec.ThirdParty.License;

[Serializable]
public sealed class LicenseException : Exception
{
    public LicenseException(string message) : base(message)
    {
    }

    private LicenseException(SerializationInfo serializationInfo, StreamingContext streamingContext)
        : base(serializationInfo, streamingContext)
    {
    }
}
