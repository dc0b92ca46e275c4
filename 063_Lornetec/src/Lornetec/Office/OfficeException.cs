using System;
using System.Runtime.Serialization;

namespace Lornetec.Office;

[Serializable]
public partial class OfficeException : Exception
{
    public readonly string FriendlyMessage;
    public readonly string TechnicalMessage;

    /// <summary>
    /// No underlying exception: the friendly text is the exception's message, the technical one is
    /// kept for diagnostics.
    /// </summary>
    protected OfficeException(string friendlyMessage, string technicalMessage)
        : base(friendlyMessage)
    {
        FriendlyMessage = friendlyMessage ?? string.Empty;
        TechnicalMessage = technicalMessage ?? string.Empty;
    }

    /// <summary>
    /// Wraps the failure raised by the office suite (COM) or the file layer; its message becomes the
    /// technical message.
    /// </summary>
    protected OfficeException(string friendlyMessage, Exception innerException)
        : base(friendlyMessage, innerException)
    {
        FriendlyMessage = friendlyMessage ?? string.Empty;
        TechnicalMessage = innerException?.Message ?? string.Empty;
    }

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
