using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using log4net;
using Newtonsoft.Json;
using Lornetec.WebFrame.Abstractions.Transport;

namespace Lornetec.WebFrame.Abstractions.Settings
{
    /// <summary>
    /// Manages bidirectional synchronization of settings between a backend class
    /// and the frontend via the Transport layer.
    ///
    /// State is pushed on subscription and after each command from the frontend.
    /// Commands from the frontend are routed back to the registered setting.
    /// </summary>
    public class SettingsBinder : IDisposable
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(SettingsBinder));

        /// <summary>
        /// Keyed by StateKey; registering a second setting with the same key replaces the first, so
        /// only the newest one is pushed and found by TryGetSetting.
        /// </summary>
        private readonly Dictionary<string, ISetting> _settingsByState;
        /// <summary>
        /// Only settings with a non-empty CommandKey land here; display-only settings never accept
        /// values from the page.
        /// </summary>
        private readonly Dictionary<string, ISetting> _settingsByCommand;
        /// <summary>
        /// Holds state keys the page has subscribed to and that were registered at that time;
        /// unsubscribing removes the key again.
        /// </summary>
        private readonly HashSet<string> _activeSubscriptions;
        private readonly TransportHost _transport;

        /// <summary>
        /// Fires when a setting is changed by the frontend. Can be used to persist to storage.
        /// </summary>
        public event EventHandler<SettingChangedEventArgs> OnSettingChanged;

        public SettingsBinder(TransportHost transport)
        {
            _settingsByState = new Dictionary<string, ISetting>();
            _settingsByCommand = new Dictionary<string, ISetting>();
            _activeSubscriptions = new HashSet<string>();
            _transport = transport;

            // Handlers are detached in Dispose; a binder that is not disposed stays reachable from
            // the transport through these handlers.
            _transport.OnSubscribe += OnSubscribe;
            _transport.OnUnsubscribe += OnUnsubscribe;
        }

        private void OnUnsubscribe(object sender, string p)
        {
            _activeSubscriptions.Remove(p);
        }

        /// <summary>
        /// Registers multiple settings with this binder, setting up state push
        /// and command handling for each.
        /// </summary>
        public void RegisterSettings(IEnumerable<ISetting> settings)
        {
            foreach (var setting in settings)
            {
                RegisterSetting(setting);
            }
        }

        /// <summary>
        /// Registers a single setting with this binder.
        /// </summary>
        public void RegisterSetting(ISetting setting)
        {
            // Registering after the page has already subscribed does not push the value; call
            // PushSetting or PushAllSettings to bring the page up to date.
            _settingsByState[setting.StateKey] = setting;

            if (!string.IsNullOrEmpty(setting.CommandKey))
            {
                // A repeated CommandKey overwrites the map entry here, but the OnCommand handler
                // for the earlier setting is registered separately below.
                _settingsByCommand[setting.CommandKey] = setting;

                // Wire up command handler — setter is in closure scope, no lookup needed
                _transport.OnCommand(setting.CommandKey, payload =>
                {
                    // A null payload gives a null string, which is passed to SetValueFromJson and
                    // OnSettingChanged as is.
                    var jsonString = payload?.ToString(Formatting.None);

                    // Steps run in a fixed order: the setter is applied, listeners are notified,
                    // then the value read back is pushed, so the page sees the stored result
                    // rather than its own input.
                    Log.Debug($"Setting command received: {setting.CommandKey} = {jsonString}");

                    // Apply the value; a rejected value is not announced and the page gets the
                    // stored value back.
                    try
                    {
                        setting.SetValueFromJson(jsonString);
                    }
                    catch (Exception)
                    {
                        PushSetting(setting);
                        return;
                    }

                    // Notify listeners (for persistence, etc.)
                    OnSettingChanged?.Invoke(this, new SettingChangedEventArgs(setting.StateKey, jsonString));

                    // Push updated state back to frontend
                    PushSetting(setting);
                });
            }

            Log.Debug($"Registered setting: {setting.StateKey} / {setting.CommandKey}");
        }

        /// <summary>
        /// Gets a registered setting by its state key.
        /// </summary>
        public bool TryGetSetting(string stateKey, out ISetting setting)
        {
            return _settingsByState.TryGetValue(stateKey, out setting);
        }

        /// <summary>
        /// Pushes all registered settings to the frontend.
        /// </summary>
        public void PushAllSettings()
        {
            var sw = Stopwatch.StartNew();
            var count = 0;

            // ToList takes a copy, so registering settings during the push does not break the
            // enumeration.
            foreach (var setting in _settingsByState.Values.ToList())
            {
                PushSetting(setting);
                count++;
            }
            sw.Stop();
            Log.Info($"PushAllSettings: pushed {count} settings in {sw.ElapsedMilliseconds}ms");
        }

        /// <summary>
        /// Pushes a specific setting to the frontend by its state key.
        /// </summary>
        public void PushSetting(string stateKey)
        {
            // Unknown state keys are ignored without logging.
            if (_settingsByState.TryGetValue(stateKey, out var setting))
            {
                PushSetting(setting);
            }
        }

        private void PushSetting(ISetting setting)
        {
            object value;
            try
            {
                value = setting.GetValue();
            }
            catch (Exception ex)
            {
                // One broken getter must not abort the entire batch.  PushAllSettings
                // iterates every registered setting in a single pass; an unguarded throw
                // here leaves the frontend with only the settings pushed before the
                // exception, all remaining settings appear at their JS-init defaults.
                Log.Warn($"PushSetting: getter for '{setting.StateKey}' threw — skipping. {ex.GetType().Name}: {ex.Message}");
                // Returning skips only this setting, so the page keeps whatever value it had for
                // it.
                return;
            }

            // Push raw value — TransportHost serializes it
            Log.Debug($"Pushing setting: {setting.StateKey}");
            // Raw value is handed over; serialization happens in TransportHost.
            _transport.PushState(setting.StateKey, value);
        }

        private void OnSubscribe(object sender, string p)
        {
            // Only registered keys are recorded and answered; others are logged and get no state.
            if (_settingsByState.TryGetValue(p, out var setting))
            {
                _activeSubscriptions.Add(p);

                // Push current value immediately on subscribe
                PushSetting(setting);
            }
            else
            {
                Log.Debug($"Subscription requested for unregistered state: {p}");
            }
        }

        public void Dispose()
        {
            // Detaching the transport events comes first so no subscribe arrives while the maps
            // are cleared.
            GC.SuppressFinalize(this);
            _transport.OnSubscribe -= OnSubscribe;
            _transport.OnUnsubscribe -= OnUnsubscribe;
            _settingsByState.Clear();
            _settingsByCommand.Clear();
            _activeSubscriptions.Clear();
        }
    }

    /// <summary>
    /// Event args for when a setting changes (for persistence, etc.)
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
