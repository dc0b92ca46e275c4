namespace Lornetec.WebFrame.Abstractions.Settings
{
    /// <summary>
    /// Non-generic interface for settings that can be bound across the modern / classic boundary.
    /// This allows manageable setting registration and batch push operations.
    /// 
    /// Implementations should encapsulate get/set logic against their backing store.
    /// </summary>
    public interface ISetting
    {
        /// <summary>Key used when pushing state to the embedded product website.</summary>
        string StateKey { get; }

        /// <summary>
        /// Key used when receiving commands from the embedded product website.
        /// Null if this setting is display-only (not writable).
        /// </summary>
        string CommandKey { get; }

        /// <summary>Gets the current value (for pushing to the embedded product website).</summary>
        object GetValue();

        /// <summary>
        /// Sets the value from a JSON string (for receiving commands from the embedded product website).
        /// </summary>
        void SetValueFromJson(string json);
    }
}
