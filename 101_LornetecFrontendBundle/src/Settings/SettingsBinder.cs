/*
 * Connects registered settings to the frontend through the transport, keyed two ways: by state key
 * for pushing values out, and by command key for applying incoming changes. A frontend
 * subscription to a known state key pushes that setting's current value at once. A matching
 * command deserializes the payload into the setting, raises OnSettingChanged, and pushes the value
 * read back from the setting. Disposing detaches from the transport's subscription events and
 * clears every map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.FrontendBundle.Transport;
using log4net;
using Newtonsoft.Json.Linq;

namespace Lornetec.FrontendBundle.Settings
{
    public class SettingsBinder : IDisposable
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod()?.DeclaringType);

        private readonly TransportHost transport;
        /// <summary>
        /// The two maps index the same ISetting instances; registration keeps them in step.
        /// </summary>
        private readonly Dictionary<string, ISetting> settingsByStateKey = new Dictionary<string, ISetting>();
        private readonly Dictionary<string, ISetting> settingsByCommandKey = new Dictionary<string, ISetting>();
        private readonly HashSet<string> subscribedKeys = new HashSet<string>();

        public event EventHandler<SettingChangedEventArgs> OnSettingChanged;

        public SettingsBinder(TransportHost transport)
        {
            this.transport = transport;
            // Subscriptions from the frontend drive the first push of each setting, so values can
            // arrive without PushAllSettings being called.
            this.transport.OnSubscribe += OnSubscribe;
            this.transport.OnUnsubscribe += OnUnsubscribe;
        }

        private void OnUnsubscribe(object sender, string key)
        {
            subscribedKeys.Remove(key);
        }

        /// <summary>
        /// Register settings to be managed by the binder.
        /// </summary>
        public void RegisterSettings(IEnumerable<ISetting> settings)
        {
            foreach (var setting in settings)
            {
                RegisterSetting(setting);
            }
        }

        /// <summary>
        /// Register a single setting.
        /// </summary>
        public void RegisterSetting(ISetting setting)
        {
            // Registering a duplicate key overwrites the earlier entry, so the last registration
            // wins; if a state key is reused with a new command key, the old command key still
            // points to the replaced setting.
            settingsByStateKey[setting.StateKey] = setting;
            settingsByCommandKey[setting.CommandKey] = setting;
            Log.Debug($"Registered setting: {setting.StateKey} / {setting.CommandKey}");
        }

        /// <summary>
        /// Handle an incoming command from the frontend.
        /// Called by TransportHost.
        /// </summary>
        public bool HandleCommand(string commandName, JToken payload)
        {
            if (string.IsNullOrEmpty(commandName))
                return false;

            // Unknown command names return false so the transport can pass the command on to other
            // handlers.
            if (settingsByCommandKey.TryGetValue(commandName, out var setting))
            {
                // A missing payload becomes a null string, which Setting.SetValueFromJson ignores
                // without changing the stored value.
                var jsonValue = payload?.ToString(Newtonsoft.Json.Formatting.None);
                Log.Debug($"Setting command received: {commandName} = {jsonValue}");

                setting.SetValueFromJson(jsonValue);

                // Fire change event
                OnSettingChanged?.Invoke(this, new SettingChangedEventArgs(setting.StateKey, jsonValue));

                // Push updated value back
                PushSettingInternal(setting);

                // True means the command key matched, not that the value was applied.
                return true;
            }

            return false;
        }

        /// <summary>
        /// Push all registered settings to the frontend.
        /// Typically called after initial subscription.
        /// </summary>
        public void PushAllSettings()
        {
            Log.Info($"PushAllSettings: Pushing {settingsByStateKey.Count} settings");
            int pushed = 0;

            // Settings are pushed in dictionary enumeration order, one PushState call each.
            foreach (var setting in settingsByStateKey.Values)
            {
                PushSettingInternal(setting);
                pushed++;
            }

            Log.Info($"PushAllSettings: Completed pushing {pushed} settings");
        }

        /// <summary>
        /// Push a specific setting to the frontend.
        /// </summary>
        public void PushSetting(string stateKey)
        {
            // An unregistered state key is ignored without logging.
            if (settingsByStateKey.TryGetValue(stateKey, out var setting))
            {
                PushSettingInternal(setting);
            }
        }

        private void PushSettingInternal(ISetting setting)
        {
            var value = setting.GetValue();

            // Log language-related settings specifically
            if (setting.StateKey == "general.availableLanguages")
            {
                // A value that is null or not enumerable counts as 0; a list of three items logs
                // 3.
                var count = (value as System.Collections.IEnumerable)?.Cast<object>().Count() ?? 0;
                Log.Info($"Pushing availableLanguages: {count} languages");
            }
            else
            {
                Log.Debug($"Pushing setting: {setting.StateKey}");
            }

            transport.PushState(setting.StateKey, value);
        }


        private void OnSubscribe(object sender, string key)
        {
            // An unknown key is only logged, so the frontend gets no value for it.
            if (settingsByStateKey.TryGetValue(key, out var setting))
            {
                subscribedKeys.Add(key);
                PushSettingInternal(setting);
            }
            else
            {
                Log.Warn($"Subscription requested for unknown setting: {key}");
            }
        }

        public void Dispose()
        {
            transport.OnSubscribe -= OnSubscribe;
            transport.OnUnsubscribe -= OnUnsubscribe;
            settingsByStateKey.Clear();
            settingsByCommandKey.Clear();
            subscribedKeys.Clear();
        }
    }

    /// <summary>
    /// Carries the state key and raw incoming JSON of a setting changed by a frontend command.
    /// </summary>
    public class SettingChangedEventArgs : EventArgs
    {
        public string StateKey { get; }
        public string JsonValue { get; }

        public SettingChangedEventArgs(string stateKey, string jsonValue)
        {
            StateKey = stateKey;
            JsonValue = jsonValue;
        }
    }
}
