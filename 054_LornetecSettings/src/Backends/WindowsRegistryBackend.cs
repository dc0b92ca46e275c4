/*
 * Reads and writes settings in the Windows registry. Each read walks an ordered list of tiers
 * chosen by the TierScope and returns the first value of the wanted type, along with the tier it
 * came from. A read opens the tier's Lornetec root through ResolveOrOpenTierHive, then the
 * namespace subkey, and takes the named value. Policy roots under Software\Policies are only
 * opened if present, while the user root is created if missing. Writes always target the user
 * tier, and registry failures other than security denials surface as LornetecRegistryIoException.
 */
using System;
using System.Runtime.Versioning;
using Lornetec.Settings;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Microsoft.Win32;

namespace Lornetec.Settings.Backends;

/// <summary>
/// Settings backing store on the Windows registry.
/// </summary>
[SupportedOSPlatform("windows")]
internal sealed class WindowsRegistryBackend : ISettingsBackend
{
    /// <summary>
    /// Lookup precedence comes from the order inside the tier arrays below, not from these enum
    /// values.
    /// </summary>
    private enum RegistryTier
    {
        HKCU_Policies,
        HKLM_Policies,
        HKCU_Software,
    }

    private static readonly RegistryTier[] UserOnlyTiers = new RegistryTier[1] { RegistryTier.HKCU_Software };

    /// <summary>
    /// Policy tiers come before the user tier, so a policy value wins over a user value for the
    /// same key.
    /// </summary>
    private static readonly RegistryTier[] StandardTiers = new RegistryTier[3]
    {
        RegistryTier.HKCU_Policies,
        RegistryTier.HKLM_Policies,
        RegistryTier.HKCU_Software,
    };

    /// <summary>
    /// Same order as StandardTiers: user policy, machine policy, then user values.
    /// </summary>
    private static readonly RegistryTier[] AdminManagedTiers = new RegistryTier[3]
    {
        RegistryTier.HKCU_Policies,
        RegistryTier.HKLM_Policies,
        RegistryTier.HKCU_Software,
    };

    /// <summary>
    /// Leaves out the machine policy tier, so a value under HKLM policies is not seen with this
    /// scope.
    /// </summary>
    private static readonly RegistryTier[] UserPolicyOnlyTiers = new RegistryTier[2]
    {
        RegistryTier.HKCU_Policies,
        RegistryTier.HKCU_Software,
    };

    /// <inheritdoc />
    public bool TryReadBool(string keyNamespace, string key, TierScope scope, out bool value, out SettingTier settingTier)
    {
        ReadOnlySpan<RegistryTier> tierOrder = GetTierOrder(scope);
        for (int i = 0; i < tierOrder.Length; i++)
        {
            RegistryTier tier = tierOrder[i];
            // A value of the wrong type in a higher tier does not stop the search: a string under
            // HKCU policies yields null from PackAsNullableBool, and the loop moves on to the next
            // tier.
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
    public bool TryReadInt(string keyNamespace, string key, TierScope scope, out int value, out SettingTier settingTier)
    {
        ReadOnlySpan<RegistryTier> tierOrder = GetTierOrder(scope);
        for (int i = 0; i < tierOrder.Length; i++)
        {
            RegistryTier tier = tierOrder[i];
            // Only values that GetValue returns as int (REG_DWORD) match; a REG_QWORD comes back
            // as long and is skipped, as is a string holding digits.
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
    public bool TryReadString(string keyNamespace, string key, TierScope scope, out string value, out SettingTier settingTier)
    {
        ReadOnlySpan<RegistryTier> tierOrder = GetTierOrder(scope);
        for (int i = 0; i < tierOrder.Length; i++)
        {
            RegistryTier tier = tierOrder[i];
            if (TryReadRawValue(tier, keyNamespace, key) is string rawValue)
            {
                value = rawValue;
                settingTier = ToSettingTier(tier);
                return true;
            }
        }

        // A miss leaves an empty string rather than null in the out value, with
        // SettingTier.Default marking that no tier supplied it.
        value = string.Empty;
        settingTier = SettingTier.Default;
        return false;
    }

    /// <inheritdoc />
    /// <summary>
    /// User-settings writes go to HKCU\Software\Lornetec.
    /// </summary>
    public void WriteBool(string keyNamespace, string key, bool value)
    {
        // Stored as DWORD 1 or 0, which PackAsNullableBool reads back as true or false.
        WriteValue(keyNamespace, key, value ? 1 : 0, RegistryValueKind.DWord, "boolean");
    }

    /// <inheritdoc />
    public void WriteInt(string keyNamespace, string key, int value)
    {
        WriteValue(keyNamespace, key, value, RegistryValueKind.DWord, "integer");
    }

    /// <inheritdoc />
    public void WriteString(string keyNamespace, string key, string value)
    {
        WriteValue(keyNamespace, key, value, RegistryValueKind.String, "string");
    }

    /// <inheritdoc />
    public bool HasExplicitValue(string keyNamespace, string key, TierScope scope)
    {
        ReadOnlySpan<RegistryTier> tierOrder = GetTierOrder(scope);
        for (int i = 0; i < tierOrder.Length; i++)
        {
            // Any stored type counts, so this can return true where a typed read returns false,
            // e.g. a string value for a key read with TryReadBool.
            if (TryReadRawValue(tierOrder[i], keyNamespace, key) is not null)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Creates Software\Lornetec under the current user when missing, so even a read of the user
    /// tier can create keys.
    /// </summary>
    private static RegistryKey OpenSoftwareLornetecUserKey()
    {
        using RegistryKey? hkcuSoftware = Registry.CurrentUser.CreateSubKey("Software");
        return hkcuSoftware?.CreateSubKey("Lornetec")!;
    }

    private static RegistryKey? OpenPolicyLornetecKeyBase(RegistryKey hive)
    {
        using RegistryKey? hive2 = hive.OpenSubKey("Software");
        using RegistryKey? policies = hive2?.OpenSubKey("Policies");
        // Returns null when any of Software, Policies or Lornetec is absent; the intermediate keys
        // are disposed on return while the Lornetec key is handed to the caller to dispose.
        return policies?.OpenSubKey("Lornetec");
    }

    private static RegistryKey? ResolveOrOpenTierHive(RegistryTier tier)
    {
        return tier switch
        {
            RegistryTier.HKCU_Policies => OpenPolicyLornetecKeyBase(Registry.CurrentUser),
            RegistryTier.HKLM_Policies => OpenPolicyLornetecKeyBase(Registry.LocalMachine),
            RegistryTier.HKCU_Software => OpenSoftwareLornetecUserKey(),
            _ => null,
        };
    }

    private static ReadOnlySpan<RegistryTier> GetTierOrder(TierScope scope)
    {
        return scope switch
        {
            TierScope.UserOnly => UserOnlyTiers,
            TierScope.Standard => StandardTiers,
            TierScope.AdminManaged => AdminManagedTiers,
            TierScope.UserPolicyOnly => UserPolicyOnlyTiers,
            _ => ReadOnlySpan<RegistryTier>.Empty,
        };
    }

    private static SettingTier ToSettingTier(RegistryTier tier)
    {
        return tier switch
        {
            RegistryTier.HKCU_Policies => SettingTier.UserPolicy,
            RegistryTier.HKLM_Policies => SettingTier.MachinePolicy,
            _ => SettingTier.User,
        };
    }

    private static bool? PackAsNullableBool(object? rawValue)
    {
        if (rawValue is byte[] binaryPatch && binaryPatch.Length > 0)
        {
            // Binary data decides on its first byte only: {0x00, 0x01} reads as false, {0x05} as
            // true; an empty array falls through to null.
            return binaryPatch[0] != 0;
        }

        if (rawValue is int integerPatch)
        {
            // Only exactly 1 is true; 2 or -1 read as false rather than being rejected.
            return integerPatch == 1;
        }

        // Null for strings and other types tells TryReadBool to keep searching lower tiers.
        return default(bool?);
    }

    /// <summary>
    /// Returns the raw stored value or <c>null</c> when the slot is absent.
    /// </summary>
    private static object? TryReadRawValue(RegistryTier tier, string keyNamespace, string key)
    {
        try
        {
            using RegistryKey? prefix = ResolveOrOpenTierHive(tier);
            if (prefix == null)
            {
                return null;
            }

            using RegistryKey? sub = prefix.OpenSubKey(
                keyNamespace,
                RegistryKeyPermissionCheck.ReadSubTree,
                System.Security.AccessControl.RegistryRights.ExecuteKey);
            // The namespace subkey is opened read-only with ExecuteKey rights; a missing subkey or
            // value gives null, which callers treat as absent.
            return sub?.GetValue(key);
        }
        catch (System.Security.SecurityException)
        {
            // Access denied is treated like an absent value, so a locked tier is skipped and the
            // read continues with the next tier.
            return null;
        }
        catch (Exception ex)
        {
            // Other failures are wrapped with the tier name, namespace and key so the failing slot
            // can be identified.
            throw new LornetecRegistryIoException(
                $"Unable to read registry value '{tier}\\{keyNamespace}\\{key}'", ex);
        }
    }

    private static void WriteValue(string keyNamespace, string key, object value, RegistryValueKind kind, string kindLabel)
    {
        try
        {
            using RegistryKey userHive = OpenSoftwareLornetecUserKey();
            Assert.That(userHive != null, "user-setting registry hive != null");
            using RegistryKey slot = userHive.CreateSubKey(keyNamespace)!;
            Assert.That(slot != null, "subKey != null");
            // CreateSubKey above creates the namespace key when it is missing, so the first write
            // to a namespace needs no setup.
            slot.SetValue(key, value, kind);
        }
        catch (Exception ex)
        {
            throw new LornetecRegistryIoException(
                $"Unable to write {kindLabel} to registry value 'HKCU\\Software\\Lornetec\\{keyNamespace}\\{key}'", ex);
        }
    }
}
