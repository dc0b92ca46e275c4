/*
 * Sealed office exception built from a caller-supplied friendly text, which becomes
 * Exception.Message, and a technical text kept for diagnostics; both are restored on
 * deserialization.
 */
using System;
using System.Runtime.Serialization;

namespace Lornetec.Office;

[Serializable]
public sealed class SpreadSheetCompareNotFoundException : OfficeException
{
    public SpreadSheetCompareNotFoundException(string friendlyMessage, string technicalMessage)
        : base(friendlyMessage, technicalMessage)
    {
    }

    private SpreadSheetCompareNotFoundException(
            SerializationInfo serializationInfo,
            StreamingContext streamingContext)
        : base(serializationInfo, streamingContext)
    {
    }
}
