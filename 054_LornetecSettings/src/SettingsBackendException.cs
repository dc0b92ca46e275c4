using System.Runtime.Serialization;

namespace Lornetec.Settings;

/// <summary>
/// Custom exception for cases when the settings backend I/O fails
/// </summary>
[Serializable]
public class SettingsBackendException : Exception
{
    /// <summary>
    /// Base type for settings I/O failures, letting callers catch registry and preference-list
    /// errors together.
    /// </summary>
    public SettingsBackendException(string message)
        : base(message) { }

    public SettingsBackendException(string message, Exception ex)
        : base(message, ex) { }

    /// <summary>
    /// Serialization constructor so subclasses can chain to it.
    /// </summary>
    protected SettingsBackendException(
        SerializationInfo serializationInfo,
        StreamingContext streamingContext
    )
        : base(serializationInfo, streamingContext) { }
}
