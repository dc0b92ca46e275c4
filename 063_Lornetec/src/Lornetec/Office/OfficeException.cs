using System;
using System.Runtime.Serialization;

namespace Lornetec.Office;

[Serializable]
public partial class OfficeException : Exception
{
    public readonly string FriendlyMessage;
    public readonly string TechnicalMessage;

    /// <summary>
    /// Rebuilds both messages on deserialization; a missing or null value becomes an empty string
    /// so the fields are never null.
    /// </summary>
    protected OfficeException(
            SerializationInfo serializationInfo,
            StreamingContext streamingContext)
        : base(serializationInfo, streamingContext)
    {
        FriendlyMessage = (string)serializationInfo.GetValue(
            name: "FriendlyMessage",
            type: typeof(string)) ?? string.Empty;

        TechnicalMessage = (string)serializationInfo.GetValue(
            name: "TechnicalMessage",
            type: typeof(string)) ?? string.Empty;
    }
}
