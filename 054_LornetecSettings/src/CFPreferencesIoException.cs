using System.Runtime.Serialization;

namespace Lornetec.Settings;

/// <summary>
/// A subclass of SettingsBackendException, allowing for or filtering and handling of exceptions
/// caused specifically by macOS running into a problem when reading or writing to a .plist.
/// </summary>
[Serializable]
public class CFPreferencesIoException : SettingsBackendException
{
    /// <summary>
    /// Wraps a macOS preference-list read or write failure so callers can catch it apart from
    /// registry failures.
    /// </summary>
    public CFPreferencesIoException(string message)
        : base(message) { }

    public CFPreferencesIoException(string message, Exception ex)
        : base(message, ex) { }

    /// <summary>
    /// Serialization constructor, kept so the type still round-trips through the base exception's
    /// serialized form.
    /// </summary>
    protected CFPreferencesIoException(
        SerializationInfo serializationInfo,
        StreamingContext streamingContext
    )
        : base(serializationInfo, streamingContext) { }
}
