using System;
using System.Collections.Generic;
using System.Diagnostics;
using Lornetec.WebFrame.Transport;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Lornetec.WebFrame.Settings
{
    /// <summary>
    /// Binds Settings to TransportHost and manages automatic pushing
    /// </summary>
    public class SettingsBinder : IDisposable
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(SettingsBinder));

        private readonly TransportHost _transport;
        private readonly Dictionary<string, ISetting> _settings;
        private readonly Dictionary<string, ISetting> _settingsByCommandKey;
        private readonly HashSet<string> _subscribedStates;

        public event EventHandler<SettingChangedEventArgs>? OnSettingChanged;

        public SettingsBinder(TransportHost transport)
        {
            _transport = transport;
            _settings = new Dictionary<string, ISetting>();
            _settingsByCommandKey = new Dictionary<string, ISetting>();
            _subscribedStates = new HashSet<string>();

            // Subscribe to transport events for automatic binding
            _transport.OnSubscribe += OnTransportSubscribe;
            _transport.OnUnsubscribe += OnTransportUnsubscribe;
        }

        private void OnTransportUnsubscribe(object? sender, string stateKey)
        {
            _subscribedStates.Remove(stateKey);
        }

        /// <summary>
        /// Register a setting and bind it to the transport
        /// </summary>
        public void RegisterSettings(IEnumerable<ISetting> settings)
        {
            foreach (var setting in settings)
            {
                RegisterSetting(setting);
            }
        }

        public void RegisterSetting(ISetting setting)
        {
            // Keyed by StateKey, so registering a second setting with the same key replaces the
            // first without error.
            _settings[setting.StateKey] = setting;
            
            // Register command handler for setting updates
            if (!string.IsNullOrEmpty(setting.CommandKey))
            {
                _settingsByCommandKey[setting.CommandKey] = setting;
                
                // A command handler is attached on every registration; a setting registered twice
                // under one CommandKey gets the handler twice, subject to how OnCommand treats
                // repeats.
                _transport.OnCommand(setting.CommandKey, payload =>
                {
                    // A null payload gives a null jsonValue, and that null is still handed to
                    // SetValueFromJson despite the non-null parameter.
                    var jsonValue = payload?.ToString(Formatting.None);
                    Logger.Debug($"Setting command received: {setting.CommandKey} = {jsonValue}");
                    
                    // If SetValueFromJson throws, no change event fires and no state is pushed
                    // back for this command.
                    setting.SetValueFromJson(jsonValue!);
                    
                    // Fire change event
                    OnSettingChanged?.Invoke(this, new SettingChangedEventArgs(setting.StateKey, jsonValue));
                    
                    // Push updated state
                    PushSettingInternal(setting);
                });
            }
            
            Logger.Debug($"Registered setting: {setting.StateKey} / {setting.CommandKey}");
        }

        /// <summary>
        /// Try to get a registered setting by its state key
        /// </summary>
        public bool TryGetSetting(string stateKey, out ISetting? setting)
        {
            return _settings.TryGetValue(stateKey, out setting);
        }

        /// <summary>
        /// Push all settings to the web application
        /// </summary>
        public void PushAllSettings()
        {
            var sw = Stopwatch.StartNew();
            int count = 0;
            // Pushes every registered setting regardless of whether anything has subscribed to its
            // key.
            foreach (var setting in _settings.Values)
            {
                PushSettingInternal(setting);
                count++;
            }
            sw.Stop();
            Logger.Info($"PushAllSettings: pushed {count} settings in {sw.ElapsedMilliseconds}ms");
        }

        /// <summary>
        /// Push a specific setting to the web application
        /// </summary>
        public void PushSetting(string stateKey)
        {
            if (_settings.TryGetValue(stateKey, out var setting))
            {
                PushSettingInternal(setting);
            }
        }

        /// <summary>
        /// Shared by single push, bulk push, subscription and command echo, so each setting's value
        /// is read and sent in one place.
        /// </summary>
        private void PushSettingInternal(ISetting setting)
        {
            // Isolate the value accessor: a setting that throws in GetValue()
            // would otherwise propagate out of the subscribe/bulk-push loop.
            // Log and skip the offending setting; others still push.
            object? value;
            try
            {
                value = setting.GetValue();
            }
            catch (Exception ex)
            {
                Logger.Warn($"PushSetting: getter for '{setting.StateKey}' threw — skipping. {ex.GetType().Name}: {ex.Message}");
                return;
            }
            Logger.Debug($"Pushing setting: {setting.StateKey}");
            _transport.PushState(setting.StateKey, value);
        }

        /// <summary>
        /// Only registered keys are recorded as subscribed; subscriptions to unknown keys are
        /// logged and dropped.
        /// </summary>
        private void OnTransportSubscribe(object? sender, string stateKey)
        {
            // Push the current value to the newly subscribed component
            if (_settings.TryGetValue(stateKey, out var setting))
            {
                _subscribedStates.Add(stateKey);
                PushSettingInternal(setting);
            }
            else
            {
                Logger.Debug($"Subscription requested for unregistered state: {stateKey}");
            }
        }

        /// <summary>
        /// Unhooks from the transport first, so no subscribe callback runs against the cleared
        /// dictionaries; command handlers already given to OnCommand stay registered.
        /// </summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);
            _transport.OnSubscribe -= OnTransportSubscribe;
            _transport.OnUnsubscribe -= OnTransportUnsubscribe;
            _settings.Clear();
            _settingsByCommandKey.Clear();
            _subscribedStates.Clear();
        }
    }

    /// <summary>
    /// Raised after a command from the web side has been applied; JsonValue is the compact payload
    /// text, or null when no payload came.
    /// </summary>
    public class SettingChangedEventArgs : EventArgs
    {
        public string StateKey { get; }
        public string? JsonValue { get; }

        public SettingChangedEventArgs(string stateKey, string? jsonValue)
        {
            StateKey = stateKey;
            JsonValue = jsonValue;
        }
    }
}
