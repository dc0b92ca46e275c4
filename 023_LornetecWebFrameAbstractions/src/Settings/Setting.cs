using log4net;
using System;

namespace Lornetec.WebFrame.Abstractions.Settings
{
    /// <summary>
    /// Wraps a backing store with a type-erased interface and optional JS-friendly shape.
    /// </summary>
    public class Setting<TStorage, TJs> : ISetting
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(Setting<TStorage, TJs>));

        private readonly Func<TStorage> _get;
        private readonly Action<TStorage> _set;
        private readonly Func<TStorage, TJs> _toJs;
        private readonly Func<TJs, TStorage> _fromJs;

        private readonly string _stateKey;
        private readonly string _commandKey;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="toJs">Transformation function from storage to JS variable.</param>
        /// <param name="fromJs">Transformation function from JS variable to storage.</param>
        public Setting(string stateKey, string commandKey, Func<TStorage> getter, Action<TStorage> setter, Func<TStorage, TJs> toJs, Func<TJs, TStorage> fromJs)
        {
            _stateKey = stateKey;
            _commandKey = commandKey;
            _get = getter;
            _set = setter;
            _toJs = toJs;
            _fromJs = fromJs;
        }

        public string StateKey => _stateKey;
        public string CommandKey => _commandKey;

        /// <summary>
        /// Reads from the backing store on each call and converts it to the shape the page sees.
        /// </summary>
        public object? GetValue()
        {
            var value = _get();
            return _toJs(value);
        }

        public void SetValueFromJson(string? json)
        {
            // A null input is ignored and leaves the stored value unchanged.
            if (json == null) return;

            try
            {
                var jsValue = Newtonsoft.Json.JsonConvert.DeserializeObject<TJs>(json);
                // A JSON "null" or a reference-type result that comes back null is ignored rather
                // than written to storage.
                if (jsValue != null)
                {
                    var value = _fromJs(jsValue!);
                    _set(value);
                }
            }
            catch (Exception ex)
            {
                // Bad JSON and failures in the conversion or the setter are logged and rethrown
                // so the caller knows the value was not applied; the stored value stays as it was.
                Log.Warn($"Failed to deserialize setting {StateKey}: {ex.Message}");
                throw;
            }
        }
    }

    /// <summary>
    /// Storage and page share one type, so both conversions pass the value through unchanged.
    /// </summary>
    public class Setting<T> : Setting<T, T>
    {
        public Setting(string stateKey, string commandKey, Func<T> getter, Action<T> setter)
            : base(stateKey, commandKey, getter, setter, v => v, v => v)
        { }
    }

}
