using System.Runtime.Serialization;

namespace Lornetec.Settings;

/// <summary>
/// A subclass of SettingsBackendException, allowing for or filtering and handling of exceptions
/// caused specifically by Windows running into a problem when reading or writing to the registry.
/// </summary>
[Serializable]
public class LornetecRegistryIoException : SettingsBackendException
{
    /// <summary>
    /// Only this constructor exists for callers, so every registry failure must carry the
    /// underlying exception.
    /// </summary>
    public LornetecRegistryIoException(string message, Exception ex)
        : base(message, ex) { }

    /// <summary>
    /// Serialization constructor, matching the base so the type round-trips when serialized.
    /// </summary>
    protected LornetecRegistryIoException(
        SerializationInfo serializationInfo,
        StreamingContext streamingContext
    )
        : base(serializationInfo, streamingContext) { }
}
