/*
 * Thrown when the access-control check refuses a licence; IsLicenseDenial detects it even when
 * wrapped inside other exceptions.
 */
using System.Runtime.Serialization;

namespace Lornetec.ThirdParty.License;

[Serializable]
public class LicenseAccessDeniedException : Exception
{
    public LicenseAccessDeniedException(string message) : base(message)
    {
    }

    protected LicenseAccessDeniedException(SerializationInfo serializationInfo, StreamingContext streamingContext)
        : base(serializationInfo, streamingContext)
    {
    }
}
