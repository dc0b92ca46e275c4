using System.Runtime.Versioning;
using Lornetec.Settings.Preferences;

namespace Lornetec.Settings.Backends;

/// <summary>
/// Settings backing store on the macOS CFPreferences of the product's domain, where a structured
/// settings namespace and key share one flat preference name.
/// </summary>
[SupportedOSPlatform("macos")]
public sealed class CFPreferencesBackend : ISettingsBackend
{
    private enum PreferenceTier
    {
        /// <summary>
        /// Forced by an administrator (a managed profile), machine-wide: the analogue of
        /// HKLM\Software\Policies.
        /// </summary>
        Managed,

        /// <summary>
        /// The app value when nothing forces it.
        /// </summary>
        User,
    }

    private static readonly PreferenceTier[] UserOnlyTiers = new PreferenceTier[1] { PreferenceTier.User };

    /// <summary>
    /// The order sets precedence: a forced value overrides the user's own value.
    /// </summary>
    private static readonly PreferenceTier[] StandardTiers = new PreferenceTier[2]
    {
        PreferenceTier.Managed,
        PreferenceTier.User,
    };

    private static readonly PreferenceTier[] AdminManagedTiers = new PreferenceTier[2]
    {
        PreferenceTier.Managed,
        PreferenceTier.User,
    };

    /// <summary>
    /// Skips machine policy; macOS has no per-user policy tier, so only the user's value is read.
    /// </summary>
    private static readonly PreferenceTier[] UserPolicyOnlyTiers = new PreferenceTier[1] { PreferenceTier.User };

    /// <summary>
    /// Stands for a stored value of a type no typed read takes (real, date, data, array,
    /// dictionary); it still counts for <see cref="HasExplicitValue"/>.
    /// </summary>
    private static readonly object OtherValue = new();

    internal CFPreferencesBackend()
    {
    }

    /// <summary>
    /// <c>Antares\Archive</c> + <c>AllowArchiveOverride</c> → <c>Antares.Archive.AllowArchiveOverride</c>.
    /// </summary>
    public static string FlattenKey(string keyNamespace, string key) => ManagedPreferences.Flatten(keyNamespace, key);

    /// <inheritdoc />
    bool ISettingsBackend.TryReadBool(string keyNamespace, string key, TierScope scope, out bool value, out SettingTier settingTier)
    {
        ReadOnlySpan<PreferenceTier> tierOrder = GetTierOrder(scope);
        for (int i = 0; i < tierOrder.Length; i++)
        {
            PreferenceTier tier = tierOrder[i];
            // A value of the wrong type does not stop the search; a lower tier holding a
            // convertible value can still supply the result.
            if (TryReadRawValue(tier, keyNamespace, key) is { } rawValue)
            {
                bool? maybeBool = PackAsNullableBool(rawValue);
                if (maybeBool is { } boolValue)
                {
                    value = boolValue;
                    settingTier = ToSettingTier(tier);
                    return true;
                }
            }
        }

        value = false;
        settingTier = SettingTier.Default;
        return false;
    }

    /// <inheritdoc />
    bool ISettingsBackend.TryReadInt(string keyNamespace, string key, TierScope scope, out int value, out SettingTier settingTier)
    {
        ReadOnlySpan<PreferenceTier> tierOrder = GetTierOrder(scope);
        for (int i = 0; i < tierOrder.Length; i++)
        {
            PreferenceTier tier = tierOrder[i];
            // Only a number that converts to 32 bits without loss matches; a boolean or a string
            // holding digits is ignored for this tier.
            if (TryReadRawValue(tier, keyNamespace, key) is int rawValue)
            {
                value = rawValue;
                settingTier = ToSettingTier(tier);
                return true;
            }
        }

        value = 0;
        settingTier = SettingTier.Default;
        return false;
    }

    /// <inheritdoc />
    bool ISettingsBackend.TryReadString(string keyNamespace, string key, TierScope scope, out string value, out SettingTier settingTier)
    {
        ReadOnlySpan<PreferenceTier> tierOrder = GetTierOrder(scope);
        for (int i = 0; i < tierOrder.Length; i++)
        {
            PreferenceTier tier = tierOrder[i];
            if (TryReadRawValue(tier, keyNamespace, key) is string rawValue)
            {
                value = rawValue;
                settingTier = ToSettingTier(tier);
                return true;
            }
        }

        value = string.Empty;
        settingTier = SettingTier.Default;
        return false;
    }

    /// <inheritdoc />
    /// <summary>
    /// User-settings writes go to the current user's preferences of the product's domain.
    /// </summary>
    void ISettingsBackend.WriteBool(string keyNamespace, string key, bool value)
    {
        WriteValue(keyNamespace, key, value, "boolean");
    }

    /// <inheritdoc />
    void ISettingsBackend.WriteInt(string keyNamespace, string key, int value)
    {
        WriteValue(keyNamespace, key, value, "integer");
    }

    /// <inheritdoc />
    void ISettingsBackend.WriteString(string keyNamespace, string key, string value)
    {
        WriteValue(keyNamespace, key, value, "string");
    }

    /// <inheritdoc />
    bool ISettingsBackend.HasExplicitValue(string keyNamespace, string key, TierScope scope)
    {
        // Any stored value counts here, whatever its type, so this can return true while a typed
        // read of the same key returns false.
        ReadOnlySpan<PreferenceTier> tierOrder = GetTierOrder(scope);
        for (int i = 0; i < tierOrder.Length; i++)
        {
            if (TryReadRawValue(tierOrder[i], keyNamespace, key) is not null)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Unknown scope values yield an empty order, so every read reports not found and
    /// HasExplicitValue returns false.
    /// </summary>
    private static ReadOnlySpan<PreferenceTier> GetTierOrder(TierScope scope)
    {
        return scope switch
        {
            TierScope.UserOnly => UserOnlyTiers,
            TierScope.Standard => StandardTiers,
            TierScope.AdminManaged => AdminManagedTiers,
            TierScope.UserPolicyOnly => UserPolicyOnlyTiers,
            _ => ReadOnlySpan<PreferenceTier>.Empty,
        };
    }

    private static SettingTier ToSettingTier(PreferenceTier tier)
    {
        return tier switch
        {
            PreferenceTier.Managed => SettingTier.ManagedPreference,
            _ => SettingTier.User,
        };
    }

    /// <summary>
    /// A CFBoolean converts as it is; a number converts as a registry DWORD does (only exactly 1
    /// reads as true); anything else gives null, and the caller then tries the next tier.
    /// </summary>
    private static bool? PackAsNullableBool(object rawValue)
    {
        if (rawValue is bool boolean)
        {
            return boolean;
        }

        if (rawValue is int integerPatch)
        {
            return integerPatch == 1;
        }

        return default(bool?);
    }

    /// <summary>
    /// Returns the stored value as a string, bool or int (or <see cref="OtherValue"/>), or
    /// <c>null</c> when the tier holds none. The app-value search finds a forced value before the
    /// user's own, so under a forced key the user tier holds nothing readable.
    /// </summary>
    private static object? TryReadRawValue(PreferenceTier tier, string keyNamespace, string key)
    {
        // A product that declares no domain has no preferences to read.
        if (!CFPreferencesDomain.TryResolve(out var domain))
        {
            return null;
        }

        try
        {
            using var preferenceKey = CoreFoundation.CFString(FlattenKey(keyNamespace, key));
            using var application = CoreFoundation.CFString(domain);
            using var value = CoreFoundation.CopyAppValue(preferenceKey, application);
            if (value.IsNull || CoreFoundation.IsForced(preferenceKey, application) != (tier == PreferenceTier.Managed))
            {
                return null;
            }

            if (CoreFoundation.TryGetString(value, out var text))
            {
                return text;
            }

            if (CoreFoundation.TryGetBool(value, out var flag))
            {
                return flag;
            }

            return CoreFoundation.TryGetInt(value, out var number) ? number : OtherValue;
        }
        catch (Exception ex) when (ex is not CFPreferencesIoException)
        {
            throw new CFPreferencesIoException(
                $"Unable to read preference '{domain}:{FlattenKey(keyNamespace, key)}' ({tier})", ex);
        }
    }

    /// <summary>
    /// Writes always go to the user tier; a forced value for the same key still wins on a later
    /// read that includes the managed tier.
    /// </summary>
    private static void WriteValue(string keyNamespace, string key, object value, string kindLabel)
    {
        var flatKey = FlattenKey(keyNamespace, key);
        if (!CFPreferencesDomain.TryResolve(out var domain))
        {
            throw new CFPreferencesIoException(
                $"Unable to write {kindLabel} to preference '{flatKey}': the product declares no CFPreferences domain");
        }

        try
        {
            using var preferenceKey = CoreFoundation.CFString(flatKey);
            using var application = CoreFoundation.CFString(domain);
            // Booleans are the shared CFBoolean constants, which are borrowed, not owned.
            using CoreFoundation.CFRef? owned = value switch
            {
                int integer => CoreFoundation.CFNumber(integer),
                string text => CoreFoundation.CFString(text),
                _ => null,
            };
            nint preferenceValue = value is bool boolean ? CoreFoundation.CFBoolean(boolean) : owned!;
            CoreFoundation.SetAppValue(preferenceKey, preferenceValue, application);
            if (!CoreFoundation.AppSynchronize(application))
            {
                throw new CFPreferencesIoException(
                    $"Unable to synchronize preferences of '{domain}' after writing {kindLabel} to '{flatKey}'");
            }
        }
        catch (Exception ex) when (ex is not CFPreferencesIoException)
        {
            throw new CFPreferencesIoException(
                $"Unable to write {kindLabel} to preference '{domain}:{flatKey}'", ex);
        }
    }
}
