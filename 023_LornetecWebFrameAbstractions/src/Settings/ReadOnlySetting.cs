/*
 * Exposes settings that can be read but never written. Each one wraps a getter delegate that is
 * called again on every GetValue. Each reports an empty CommandKey, and SetValueFromJson only logs
 * a warning instead of applying the value.
 */
using log4net;
using System;

namespace Lornetec.WebFrame.Abstractions.Settings
{
    /// <summary>
    /// Read-only setting — getter without a setter.
    /// </summary>
    public class ReadOnlySetting : ISetting
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ReadOnlySetting));

        /// <summary>
        /// The value is never cached, so each read reflects the current source, and anything the
        /// delegate throws reaches the caller of GetValue.
        /// </summary>
        private readonly Func<object?> _getter;
        private readonly string _stateKey;

        public string StateKey => _stateKey;
        /// <summary>
        /// Always empty: no command name is associated with this setting.
        /// </summary>
        public string CommandKey => "";

        public ReadOnlySetting(string stateKey, Func<object?> getValue)
        {
            _stateKey = stateKey;
            _getter = getValue;
        }

        public object? GetValue() => _getter();

        public void SetValueFromJson(string? json)
        {
            // The incoming JSON is neither parsed nor stored.
            Log.Warn($"SetValueFromJson called on read-only setting '{StateKey}' - ignoring");
        }
    }

    /// <summary>
    /// Typed read-only setting — getter of type T, transport sees the typed value directly.
    /// </summary>
    public class ReadOnlySetting<T> : ISetting
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ReadOnlySetting<T>));

        private readonly Func<T> _getter;
        private readonly string _stateKey;

        public string StateKey => _stateKey;
        public string CommandKey => "";

        public ReadOnlySetting(string stateKey, Func<T> getValue)
        {
            _stateKey = stateKey;
            _getter = getValue;
        }

        /// <summary>
        /// The T result is boxed to object, so value types reach the transport as boxed values.
        /// </summary>
        public object? GetValue() => _getter();

        public void SetValueFromJson(string? json)
        {
            Log.Warn($"SetValueFromJson called on read-only setting '{StateKey}' - ignoring");
        }
    }
}
