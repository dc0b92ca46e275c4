using System;
using Newtonsoft.Json;

namespace Lornetec.FrontendBundle.Settings
{
    /// <summary>
    /// Setting with separate storage and JS types.
    /// Use when storage type differs from what JS expects.
    /// </summary>
    public class Setting<TStorage, TJs> : ISetting
    {
        private readonly Func<TStorage> getter;
        private readonly Action<TStorage> setter;
        private readonly Func<TStorage, TJs> toJs;
        private readonly Func<TJs, TStorage> fromJs;
        private readonly string stateKey;
        private readonly string commandKey;

        public string StateKey => stateKey;
        public string CommandKey => commandKey;

        /// <summary>
        /// Create a setting with transform.
        /// </summary>
        /// <param name="stateKey">Key for backend-to-frontend state (e.g., "server.url")</param>
        /// <param name="commandKey">Key for frontend-to-backend commands (e.g., "settings.setServerUrl")</param>
        /// <param name="getter">Get value from host</param>
        /// <param name="setter">Set value on host</param>
        /// <param name="toJs">Transform storage value to JS-friendly value</param>
        /// <param name="fromJs">Transform JS value to storage value</param>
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
        /// Reads the host value on every call and converts it with toJs; no value is cached between
        /// pushes.
        /// </summary>
        public object GetValue()
        {
            var value = getter();
            return toJs(value);
        }

        public void SetValueFromJson(string json)
        {
            // A null payload leaves the stored value untouched and never reaches the setter.
            if (json == null) return;

            // Malformed JSON, a type mismatch, or an exception thrown by fromJs or the setter is
            // swallowed, so the host value stays as it was.
            try
            {
                // A JSON "null" for a reference type deserializes to null and is skipped, so a
                // setting cannot be cleared from the page.
                var jsValue = JsonConvert.DeserializeObject<TJs>(json);
                if (jsValue != null)
                {
                    var storageValue = fromJs(jsValue);
                    setter(storageValue);
                }
            }
            catch (Exception)
            {
                // Silently ignore deserialization errors
            }
        }
    }

    /// <summary>
    /// Setting with same storage and JS type.
    /// Use when the value can be serialized directly without transform.
    /// </summary>
    public class Setting<T> : Setting<T, T>
    {
#pragma warning disable S1146 // Identity lambdas - needed to satisfy base constructor
        /// <summary>
        /// Identity conversions in both directions, so the stored value is sent and received as is.
        /// </summary>
        public Setting(
            string stateKey,
            string commandKey,
            Func<T> getter,
            Action<T> setter)
            : base(
                stateKey,
                commandKey,
                getter,
                setter,
                v => v,
                v => v)
        {
        }
#pragma warning restore S1146
    }
}
