namespace Lornetec.WebFrame.Settings
{
    /// <summary>
    /// Represents a bindable setting that can be pushed to and received from the web application
    /// </summary>
    public interface ISetting
    {
        /// <summary>
        /// The state channel name (e.g., "settings.theme")
        /// </summary>
        string StateKey { get; }

        /// <summary>
        /// The command channel name for updates (e.g., "settings.theme.set")
        /// </summary>
        string? CommandKey { get; }

        /// <summary>
        /// Get the current value as a JSON-serializable object
        /// </summary>
        object? GetValue();

        /// <summary>
        /// Update the value from a JSON string
        /// </summary>
        void SetValueFromJson(string json);
    }
}
