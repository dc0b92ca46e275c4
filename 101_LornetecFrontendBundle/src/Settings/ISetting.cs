namespace Lornetec.FrontendBundle.Settings
{
    /// <summary>
    /// Settings implement this interface to hook into the Frontend Bridge.
    /// </summary>
    public interface ISetting
    {
        /// <summary>
        /// This key is used to save the state of the setting locally when it cannot be
        /// saved to the server. i.e. Chat history setting because the user is not
        /// yet authenticated at this point. In this case the setting is saved locally
        /// with this key, so that it persists to the next session where it
        /// can be properly saved to the server.
        /// </summary>
        string StateKey { get; }
        /// <summary>
        /// This is a shared key for the various setting commands, i.e. setSetting, getSetting...
        /// </summary>
        string CommandKey { get; }
        /// <summary>
        /// Triggerable by 'getSettings' hook. Must return the *C# representation* of this
        /// setting. For example a protocol setting, would return true/false boolean.
        /// Chat history would return the URI where the chat history is stored.
        /// </summary>
        /// 
        /// <returns>Hook-returned representation of this setting within C#</returns>
        object GetValue();
        /// <summary>
        /// Triggered by the 'setSettings' hook. Receives the *json representation*
        /// of this setting to use within C#. For example a protocol setting, would
        /// receive true/false boolean. Chat history will receive a file URI.
        /// </summary>
        /// 
        /// <param name="json">Value to set this setting to, as a json value</param>
        void SetValueFromJson(string json);
    }
}
