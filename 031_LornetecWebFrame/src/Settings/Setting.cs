/*
 * Links a stored C# value to the value exchanged with JavaScript through caller-supplied
 * delegates. GetValue reads storage through the getter and converts it with toJs. SetValueFromJson
 * parses the JSON as TJs, converts it back with fromJs and writes it through the setter.
 * Setting<T> uses identity conversions, so the stored and exchanged types are the same.
 */
using System;
using log4net;
using Newtonsoft.Json;
using Lornetec.WebFrame;

namespace Lornetec.WebFrame.Settings
{
    /// <summary>
    /// Base settings class.
    /// </summary>
    public class Setting<TStorage, TJs>: ISetting
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(Setting<TStorage, TJs>));
        private readonly Func<TStorage> getter;
        private readonly Action<TStorage> setter;
        private readonly Func<TStorage, TJs> toJs;
        private readonly Func<TJs, TStorage> fromJs;
        private readonly string stateKey;
        private readonly string commandKey;

        public string StateKey => stateKey;
        public string CommandKey => commandKey;

        public Setting(
            string stateKey,
            string commandKey,
            Func<TStorage> getter,
            Action<TStorage> setter,
            Func<TStorage, TJs> toJs,
            Func<TJs, TStorage> fromJs)
        {
            this.stateKey = stateKey;
            this.commandKey = commandKey;
            this.getter = getter;
            this.setter = setter;
            this.toJs = toJs;
            this.fromJs = fromJs;
        }

        /// <summary>
        /// Gets the current JavaScript-serializable value.
        /// </summary>
        public object GetValue()
        {
            // The getter runs on every call with no caching, so each read reflects the current
            // storage.
            var stored = getter();
            return toJs(stored);
        }

        /// <summary>
        /// Sets the value from JSON string.
        /// </summary>
        public void SetValueFromJson(string json)
        {
            // A null string is ignored without logging. A JSON null that deserializes to null for
            // a reference TJs is skipped below, so the setter never gets null.
            if (json == null) return;
            
            // The setter runs last, so a parse or fromJs failure leaves storage untouched. Any
            // exception is logged as a warning and not rethrown.
            try
            {
                var jsValue = JsonConvert.DeserializeObject<TJs>(json);
                if (jsValue != null)
                {
                    var stored = fromJs(jsValue);
                    setter(stored);
                }
            }
            catch (Exception ex)
            {
                log.Warn($"Failed to deserialize setting {StateKey}: {ex.Message}");
            }
        }
    }

    /// <summary>
    /// Concrete setting class for simple types where T == TStorage == TJs.
    /// No conversion needed - direct passthrough.
    /// </summary>
    public class Setting<T> : Setting<T, T>
    {
        /// <summary>
        /// The single key serves as both the state key and the command key.
        /// </summary>
        public Setting(
            string key,
            Func<T> getter,
            Action<T> setter) : base(key, key, getter, setter, v => v, v => v)
        {
        }

        public Setting(
            string stateKey,
            string commandKey,
            Func<T> getter,
            Action<T> setter) : base(stateKey, commandKey, getter, setter, v => v, v => v)
        {
        }
    }
}
