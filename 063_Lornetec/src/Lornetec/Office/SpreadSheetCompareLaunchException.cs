/*
 * Sealed office exception whose friendly and technical texts come from the caller; a private
 * constructor restores them after deserialization.
 */
using System;
using System.Runtime.Serialization;

namespace Lornetec.Office;

[Serializable]
public sealed class SpreadSheetCompareLaunchException : OfficeException
{
    /// <summary>
    /// The single text serves as both the friendly and the technical message.
    /// </summary>
    public SpreadSheetCompareLaunchException(string friendlyMessage)
        : base(friendlyMessage, friendlyMessage)
    {
    }

    public SpreadSheetCompareLaunchException(string friendlyMessage, string technicalMessage)
        : base(friendlyMessage, technicalMessage)
    {
    }

    private SpreadSheetCompareLaunchException(
            SerializationInfo serializationInfo,
            StreamingContext streamingContext)
        : base(serializationInfo, streamingContext)
    {
    }
}
