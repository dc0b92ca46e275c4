/*
 * Lets IPC callers read and write a few configuration values by name, guarded by two allowlists. A
 * name must parse to a KnownSetting and be in ExposedSettings, and for writes it must also be in
 * WritableSettings, before the registry is touched. Reads go through GetSetting and writes go
 * through SetSetting; each turns registry exceptions into a null or false result that the public
 * Handle methods report as Failed. Other exceptions inside either Handle's try block are also
 * caught and returned as Failed.
 */
using System.Text.Json;
using static Lornetec.CompareTool.BackgroundWorker.Core.IpcMessage;
using Lornetec.CompareTool.Configuration;
using Lornetec.CompareTool.Ipc.NamedPipe;
using log4net;

namespace Lornetec.CompareTool.BackgroundWorker.Handlers.QueryOperations
{
    /// <summary>
    /// Handler for setting and setting query operations with allowlist security
    /// </summary>
    public class SettingQueryHandler
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(SettingQueryHandler));
        // Allowlist of setting names that can be read or written
        private static readonly HashSet<KnownSetting> ExposedSettings = new HashSet<KnownSetting>
        {
            KnownSetting.OfficeAddinPreferences,
            KnownSetting.SendStatistics
        };

        // Allowlist of setting names that can be written (subset of exposed settings)
        private static readonly HashSet<KnownSetting> WritableSettings = new HashSet<KnownSetting>
        {
            KnownSetting.OfficeAddinPreferences,
        };

        /// <summary>
        /// With the current sets, only OfficeAddinPreferences and SendStatistics can be read. For
        /// example, "PersistedViewerValues" parses but fails the allowlist and gets the "not
        /// available" reply, even though GetSetting has a case for it.
        /// </summary>
        public IpcMessageResponse Handle(GetSettingQuery query)
        {
            try
            {
                var settingName = query.SettingName;

                // The generic Enum.TryParse used below is case-sensitive, fails on null or empty
                // names and also accepts numeric strings such as "999"; whatever value it yields
                // must still be in ExposedSettings, so values outside the allowlist are rejected.
                Log.Debug($"Get setting requested: {settingName}");

                // Validate setting name against known settings
                if (!Enum.TryParse<KnownSetting>(settingName, out var knownSetting))
                {
                    Log.Warn($"Unknown setting requested: {settingName}");
                    return new IpcMessageResponse.Failed($"Unknown setting: {settingName}");
                }

                // Security check: Verify setting is in allowlist
                if (!ExposedSettings.Contains(knownSetting))
                {
                    Log.Warn($"Attempted to read non-exposed setting: {settingName}");
                    return new IpcMessageResponse.Failed($"Setting '{settingName}' is not available via HTTP listener");
                }

                // Retrieve requested setting
                var settingValue = GetSetting(knownSetting);

                // A null here means either that GetSetting has no case for the setting or that it
                // swallowed an exception; both produce the same "Failed to retrieve" reply.
                if (settingValue == null)
                {
                    Log.Error($"Failed to retrieve allowlisted setting: {settingName}");
                    return new IpcMessageResponse.Failed($"Failed to retrieve setting: {settingName}");
                }

                // Truncate log value for readability
                var logValue = settingValue.Length > 100 ? settingValue[..100] + "..." : settingValue;
                // The logged value is cut to 100 characters plus "...": a 250-character value logs
                // only its first 100 characters, and a 40-character one is logged unchanged.
                Log.Debug($"Returning setting {settingName}: {logValue}");

                // The reply echoes the name exactly as the caller sent it, not the parsed enum
                // name, so a numeric name is echoed as the number.
                var result = new
                {
                    name = settingName,
                    value = settingValue
                };

                return new IpcMessageResponse.ContentResponse(JsonSerializer.Serialize(result));
            }
            catch (Exception ex)
            {
                Log.Error($"Error retrieving setting {query.SettingName}", ex);
                return new IpcMessageResponse.Failed($"Get setting failed: {ex.Message}");
            }
        }

        /// <summary>
        /// The checks run in the order parse, exposed, writable. SendStatistics passes the first
        /// two checks and is refused as read-only, and a name that fails to parse never reaches the
        /// allowlists.
        /// </summary>
        public IpcMessageResponse Handle(SetSettingCommand query)
        {
            try
            {
                var settingName = query.SettingName;
                var value = query.Value;

                Log.Debug($"Set setting requested: {settingName}");

                // Validate setting name against known settings
                if (!Enum.TryParse<KnownSetting>(settingName, out var knownSetting))
                {
                    Log.Warn($"Attempted to write unknown setting: {settingName}");
                    return new IpcMessageResponse.Failed($"Unknown setting: {settingName}");
                }

                // Security check: Verify setting is in allowlist
                if (!ExposedSettings.Contains(knownSetting))
                {
                    Log.Warn($"Attempted to write non-exposed setting: {settingName}");
                    return new IpcMessageResponse.Failed($"Setting '{settingName}' is not available via HTTP listener");
                }

                // Security check: Verify setting is writable
                if (!WritableSettings.Contains(knownSetting))
                {
                    Log.Warn($"Attempted to write read-only setting: {settingName}");
                    return new IpcMessageResponse.Failed($"Setting '{settingName}' is read-only and cannot be modified via HTTP listener");
                }

                // Set requested setting
                var success = SetSetting(knownSetting, value);

                // SetSetting returns false either when its write threw or when the setting has no
                // case there, so adding a name to WritableSettings without a matching case still
                // ends here.
                if (!success)
                {
                    Log.Error($"Failed to write allowlisted setting: {settingName}");
                    return new IpcMessageResponse.Failed($"Failed to update setting: {settingName}");
                }

                Log.Info($"Setting {settingName} updated successfully");

                var result = new
                {
                    name = settingName,
                    success = true
                };

                return new IpcMessageResponse.ContentResponse(JsonSerializer.Serialize(result));
            }
            catch (Exception ex)
            {
                Log.Error($"Error setting {query.SettingName}", ex);
                return new IpcMessageResponse.Failed($"Set setting failed: {ex.Message}");
            }
        }

        /// <summary>
        /// Read setting value from the configuration registry
        /// </summary>
        private static string? GetSetting(KnownSetting knownSetting)
        {
            try
            {
                // SendStatistics is returned as the lower-cased text of its value, so True is sent
                // as "true"; any setting without a case yields null.
                return knownSetting switch
                {
                    KnownSetting.OfficeAddinPreferences => FrontendConfigurationRegistry.OfficeAddinPreferences.Value,
                    KnownSetting.PersistedViewerValues => FrontendConfigurationRegistry.PersistedViewerValues.Value,
                    KnownSetting.CustomStatusTags => FrontendConfigurationRegistry.CustomStatusTags.Value,
                    KnownSetting.SendStatistics => SensitiveConfigurationRegistry.SendStatistics.Value.ToString().ToLowerInvariant(),
                    _ => null
                };
            }
            catch (Exception ex)
            {
                Log.Error($"Exception while reading {knownSetting}: {ex.Message}", ex);
                return null;
            }
        }

        /// <summary>
        /// Set setting value in the configuration registry
        /// </summary>
        private static bool SetSetting(KnownSetting knownSetting, string value)
        {
            try
            {
                // Only OfficeAddinPreferences has a write case; the default branch returns false
                // for everything else, including any setting added to WritableSettings but not
                // handled here.
                switch (knownSetting)
                {
                    case KnownSetting.OfficeAddinPreferences:
                        FrontendConfigurationRegistry.OfficeAddinPreferences.Value = value;
                        return true;
                    default:
                        Log.Warn($"Attempted to write non-writable setting: {knownSetting}");
                        return false;
                }
            }
            catch (Exception ex)
            {
                Log.Error($"Exception while setting {knownSetting}: {ex.Message}", ex);
                return false;
            }
        }
    }
}
