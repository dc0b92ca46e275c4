/*
 * Loads and saves AddInSettings through an AddInSettingSources set, by default the registry-backed
 * one. Load takes one of two paths: if any of six per-value string settings is non-empty it builds
 * the object from the per-value settings with defaults, otherwise it deserializes the JSON blob
 * and overlays the policy-driven values. Save writes every per-value setting and then the full
 * blob, so after a save that stores a non-empty string, later loads take the per-value path.
 * Errors in both methods are logged, not thrown.
 */
using Lornetec.Sweeper.Types.Settings;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using log4net;

namespace Lornetec.Sweeper.Types.Storage;

/// <summary>
/// Store for Add-In configuration settings. Prefers individual per-component registry
/// values; falls back to the legacy JSON blob.
/// </summary>
public class AddInSettingsStore
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(AddInSettingsStore));

    /// <summary>
    /// Used for both serializing and deserializing, so the blob's camelCase property names read
    /// back into the same properties.
    /// </summary>
    private static readonly JsonSerializerSettings ContentJsonSettings = new JsonSerializerSettings
    {
        ContractResolver = new CamelCasePropertyNamesContractResolver()
    };
    
    private readonly AddInSettingSources _sources;

    /// <summary>
    /// Binds the store to the registry-backed settings; the internal constructor accepts any other
    /// source set.
    /// </summary>
    public AddInSettingsStore() : this(AddInSettingSources.Registry) { }

    internal AddInSettingsStore(AddInSettingSources sources)
    {
        _sources = sources;
    }

    /// <summary>
    /// Load Add-In settings. Tries individual per-component registry values first;
    /// if none, falls back to the legacy JSON blob.
    /// </summary>
    public AddInSettings Load()
    {
        try
        {
            // Only the six string settings decide this; the booleans cannot signal absence, so
            // with all six empty the blob path is taken whatever the booleans hold.
            if (HasIndividualOverrides())
            {
                Log.Info("Loading add-in settings from individual registry values");
                // Empty strings fall back to fixed defaults, e.g. an empty
                // SendGateTrackedChangesDetected gives "prompt" and an empty SendGateProtectedFile
                // gives "inherit"; NoRecipientsProfileId is taken as is, and the blob is not
                // consulted at all on this path.
                var settings = new AddInSettings
                {
                    NoRecipientsProfileId = _sources.NoRecipientsProfileId.Value,
                    SendGate = new SendGateConfig
                    {
                        NotFinishedCleaning = NonEmptyOr(_sources.SendGateNotFinishedCleaning.Value, "block"),
                        UnsupportedFile = NonEmptyOr(_sources.SendGateUnsupportedFile.Value, "allow"),
                        TrackedChangesDetected = NonEmptyOr(_sources.SendGateTrackedChangesDetected.Value, "prompt"),
                        ProtectedFile = ProtectedFileFromRegistry(_sources.SendGateProtectedFile.Value)
                    },
                    AttachmentSummaryFormat = NonEmptyOr(_sources.AttachmentSummaryFormat.Value, "table"),
                    AllowProfileOverride = _sources.AllowProfileOverride.Value,
                    NewOutlookMode = CleanInNewOutlookMode,
                    EmailRecipientChecking = _sources.EmailRecipientChecking.Value
                };
                return settings;
            }

            var settingsJson = _sources.AddInSettingsJson.Value;

            // Covers an unset blob, whose default is an empty string; the defaults still get the
            // policy overlay.
            if (string.IsNullOrWhiteSpace(settingsJson))
            {
                Log.Info("No add-in settings in registry, returning defaults");
                return ApplyPolicyPresence(new AddInSettings());
            }

            var blobSettings = JsonConvert.DeserializeObject<AddInSettings>(settingsJson, ContentJsonSettings);

            // Json.NET returns null for input such as the literal null, so this is checked before
            // the overlay.
            if (blobSettings == null)
            {
                Log.Warn("Add-in settings parse returned null, returning defaults");
                return ApplyPolicyPresence(new AddInSettings());
            }

            Log.Info("Loaded add-in settings from registry (JSON blob)");
            return ApplyPolicyPresence(blobSettings);
        }
        catch (Exception ex)
        {
            Log.Error("Failed to load add-in settings from registry", ex);
            // Reached on a failed registry read or malformed JSON; returns defaults instead of
            // letting the error reach the caller.
            return TryLoadPolicyPresenceDefaults();
        }
    }

    /// <summary>
    /// Second attempt after Load fails: if the overlay's reads throw again, returns plain defaults
    /// with no source values applied.
    /// </summary>
    private AddInSettings TryLoadPolicyPresenceDefaults()
    {
        try
        {
            // Return a default settings object with the policy values applied, rather than throwing.
            return ApplyPolicyPresence(new AddInSettings());
        }
        catch (Exception ex)
        {
            Log.Error("Failed to read add-in policies outside the settings blob", ex);
            return new AddInSettings();
        }
    }

    private NewOutlookMode CleanInNewOutlookMode =>
        _sources.CleanInNewOutlook.Value ? NewOutlookMode.Enabled : NewOutlookMode.Disabled;

    /// <summary>
    /// Builds a copy via with, leaving the input unchanged; for example a blob with
    /// allowProfileOverride false stays false unless the setting is read-only, in which case the
    /// setting's value wins.
    /// </summary>
    private AddInSettings ApplyPolicyPresence(AddInSettings tunables)
    {
        // When a policy lock is present, apply it (locks the UI and forces the value).
        // When not present, inherit the tunable from the settings blob.
        return tunables with
        {
            NewOutlookMode = CleanInNewOutlookMode,
            EmailRecipientChecking = _sources.EmailRecipientChecking.Value,
            AllowProfileOverride = _sources.AllowProfileOverride.IsReadOnly
                ? _sources.AllowProfileOverride.Value
                : tunables.AllowProfileOverride
        };
    }

    /// <summary>
    /// Save Add-In settings to registry as a single JSON blob and to the individual
    /// per-component registry values.
    /// </summary>
    public void Save(AddInSettings settings)
    {
        // Per-value keys are written before the blob; if one write throws, the earlier keys stay
        // written, the blob keeps its old content and the caller gets no error.
        try
        {
            // Write the individual per-component keys.
            _sources.NoRecipientsProfileId.Value = settings.NoRecipientsProfileId;
            _sources.SendGateNotFinishedCleaning.Value = settings.SendGate.NotFinishedCleaning;
            _sources.SendGateUnsupportedFile.Value = settings.SendGate.UnsupportedFile;
            _sources.SendGateTrackedChangesDetected.Value = settings.SendGate.TrackedChangesDetected;
            // Maps "inherit" to empty so that ProtectedFileFromRegistry turns it back into
            // "inherit" on load.
            _sources.SendGateProtectedFile.Value = ProtectedFileToRegistry(settings.SendGate.ProtectedFile);
            _sources.AttachmentSummaryFormat.Value = settings.AttachmentSummaryFormat;
            _sources.AllowProfileOverride.Value = settings.AllowProfileOverride;
            // Any mode other than Disabled is stored as true, so it reads back as Enabled.
            _sources.CleanInNewOutlook.Value = settings.NewOutlookMode != NewOutlookMode.Disabled;
            _sources.EmailRecipientChecking.Value = settings.EmailRecipientChecking;

            var json = JsonConvert.SerializeObject(settings, Formatting.None, ContentJsonSettings);
            _sources.AddInSettingsJson.Value = json;

            Log.Info("Saved add-in settings to registry");
        }
        catch (Exception ex)
        {
            Log.Error("Failed to save add-in settings to registry", ex);
        }
    }

    /// <summary>
    /// True if either the per-component registry values or the JSON blob value is locked by Group Policy.
    /// </summary>
    public bool IsNoRecipientsProfileIdReadOnly => _sources.AddInSettingsJson.IsReadOnly || _sources.NoRecipientsProfileId.IsReadOnly;
    /// <summary>
    /// Each of these six is locked if either its own value or the blob is, since either can supply
    /// it to Load.
    /// </summary>
    public bool IsSendGateNotFinishedCleaningReadOnly => _sources.AddInSettingsJson.IsReadOnly || _sources.SendGateNotFinishedCleaning.IsReadOnly;
    public bool IsSendGateUnsupportedFileReadOnly => _sources.AddInSettingsJson.IsReadOnly || _sources.SendGateUnsupportedFile.IsReadOnly;
    public bool IsSendGateTrackedChangesDetectedReadOnly => _sources.AddInSettingsJson.IsReadOnly || _sources.SendGateTrackedChangesDetected.IsReadOnly;
    public bool IsAllowProfileOverrideReadOnly => _sources.AddInSettingsJson.IsReadOnly || _sources.AllowProfileOverride.IsReadOnly;
    public bool IsAttachmentSummaryFormatReadOnly => _sources.AddInSettingsJson.IsReadOnly || _sources.AttachmentSummaryFormat.IsReadOnly;
    /// <summary>
    /// These two check only their own value because Load always takes them from that value, never
    /// from the blob.
    /// </summary>
    public bool IsNewOutlookModeReadOnly => _sources.CleanInNewOutlook.IsReadOnly;
    public bool IsEmailRecipientCheckingReadOnly => _sources.EmailRecipientChecking.IsReadOnly;

    /// <summary>
    /// True if any of the setting values are locked by an administratively-controlled policy.
    /// </summary>
    public bool IsReadOnly => IsNoRecipientsProfileIdReadOnly ||
                              IsSendGateNotFinishedCleaningReadOnly ||
                              IsSendGateUnsupportedFileReadOnly ||
                              IsSendGateTrackedChangesDetectedReadOnly ||
                              IsAllowProfileOverrideReadOnly ||
                              IsAttachmentSummaryFormatReadOnly ||
                              IsNewOutlookModeReadOnly ||
                              IsEmailRecipientCheckingReadOnly;

    /// <summary>
    /// Only null or empty triggers the fallback; a whitespace-only value is kept.
    /// </summary>
    private static string NonEmptyOr(string value, string fallback) =>
        !string.IsNullOrEmpty(value) ? value : fallback;

    /// <summary>
    /// True when the given per-component registry value is set.
    /// </summary>
    internal static bool IsIndividualSetting(string registryValue)
    {
        // Whitespace counts as set here, so a value of a single space is enough to switch Load to
        // the per-value path.
        return !string.IsNullOrEmpty(registryValue);
    }

    internal static string ProtectedFileToRegistry(string action)
    {
        // "inherit" is internal-only; never write it to the registry. Store empty instead.
        return action == "inherit" ? "" : action;
    }

    /// <summary>
    /// Empty or null reads as "inherit"; e.g. Save with "inherit" writes "", and this returns
    /// "inherit" again.
    /// </summary>
    internal static string ProtectedFileFromRegistry(string registryValue)
    {
        return string.IsNullOrEmpty(registryValue) ? "inherit" : registryValue;
    }

    private bool HasIndividualOverrides()
    {
        return IsIndividualSetting(_sources.NoRecipientsProfileId.Value)
               || IsIndividualSetting(_sources.SendGateNotFinishedCleaning.Value)
               || IsIndividualSetting(_sources.SendGateUnsupportedFile.Value)
               || IsIndividualSetting(_sources.SendGateTrackedChangesDetected.Value)
               || IsIndividualSetting(_sources.SendGateProtectedFile.Value)
               || IsIndividualSetting(_sources.AttachmentSummaryFormat.Value);
    }
}
