using System;
using log4net;

namespace Lornetec.WebFrame.Settings
{
    /// <summary>
    /// Read-only JS setting owned by C# that's pushed to JavaScript but cannot be changed back.
    /// </summary>
    public class ReadOnlySetting : ISetting
    {
        /// <summary>
        /// Pushes a value computed by C# to script; values coming back from script are refused.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(ReadOnlySetting));
        private readonly Func<object> getValue;
        private readonly string stateKey;

        public string StateKey => stateKey;
        /// <summary>
        /// An empty command key stands for no incoming command.
        /// </summary>
        public string CommandKey => ""; // Read-only settings have no command key

        public ReadOnlySetting(string stateKey, Func<object> getValue)
        {
            this.stateKey = stateKey;
            this.getValue = getValue;
        }

        /// <summary>
        /// Gets the current value from C#.
        /// </summary>
        public object GetValue()
        {
            // The delegate runs on every read, so the value is always current.
            return getValue();
        }

        /// <summary>
        /// No-op for read-only settings. JavaScript cannot set these values.
        /// </summary>
        public void SetValueFromJson(string json)
        {
            // Writes from script are logged and discarded; the value can only change on the C#
            // side.
            log.Warn($"SetValueFromJson called on read-only setting '{StateKey}' - ignoring");
        }
    }

    /// <summary>
    /// Read-only JS setting owned by C# that's pushed to JavaScript but cannot be changed back.
    /// </summary>
    public class ReadOnlySetting<T> : ISetting
    {
        /// <summary>
        /// Typed form of the read-only setting; the value is boxed when read through ISetting.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(ReadOnlySetting<T>));
        private readonly Func<T> getValue;
        private readonly string stateKey;

        public string StateKey => stateKey;
        public string CommandKey => ""; // Read-only settings have no command key

        public ReadOnlySetting(string stateKey, Func<T> getValue)
        {
            this.stateKey = stateKey;
            this.getValue = getValue;
        }

        /// <summary>
        /// Gets the current value from C#.
        /// </summary>
        public object GetValue()
        {
            // Value types are boxed here to fit the object-returning interface.
            return getValue();
        }

        /// <summary>
        /// No-op for read-only settings. JavaScript cannot set these values.
        /// </summary>
        public void SetValueFromJson(string json)
        {
            log.Warn($"SetValueFromJson called on read-only setting '{StateKey}' - ignoring");
        }
    }
}
