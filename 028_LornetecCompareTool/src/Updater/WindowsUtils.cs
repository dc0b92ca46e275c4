/*
 * Reads and writes per-user Windows registry settings. It checks whether the current user may
 * write to a key, turns on or off a Run entry that starts the program at sign-in, and sets or
 * reads values under the iManage ADFS key. Apart from HasWritePermissionOnRegistryKey, which takes
 * its root key as an argument, all work goes through HKEY_CURRENT_USER. The methods catch and log
 * exceptions around their registry work, so callers learn of failure only through false or null
 * returns, or not at all for the void setters.
 */
using System;
using System.Security.AccessControl;
using System.Security.Principal;
using log4net;
using Microsoft.Win32;
using Lornetec.Utilities.NetFramework.Extensions;

namespace Lornetec.CompareTool.Updater;

public static class WindowsUtils
{
    private static readonly ILog log = LogManager.GetLogger(typeof(WindowsUtils));

    /// <summary>
    /// Opens the subkey read-only, then walks its explicit and inherited access rules resolved to
    /// NT account names. It returns true at the first Allow rule that carries any WriteKey bit and
    /// names an account the current user belongs to, such as a group the user is a member of; a
    /// missing key, no matching rule or any exception gives false.
    /// </summary>
    internal static bool HasWritePermissionOnRegistryKey(string registryKeyPath, RegistryKey mainRegKey)
    {
        try
        {
            using var regKey = mainRegKey.OpenSubKey(registryKeyPath);

            if (regKey is null)
            {
                log.Warn($"RegKey {registryKeyPath} does not exist.");
                return false;
            }

            AuthorizationRuleCollection rules = regKey.GetAccessControl().GetAccessRules(true, true, typeof(NTAccount));

            WindowsPrincipal principal = new(WindowsIdentity.GetCurrent());

            foreach (RegistryAccessRule rule in rules)
            {
                if ((rule.RegistryRights & RegistryRights.WriteKey) > 0 && rule.AccessControlType == AccessControlType.Allow)
                {
                    if (rule.IdentityReference is NTAccount ntAccount && principal.IsInRole(ntAccount.Value))
                    {
                        return true;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            log.Error($"Unable to test write permission to {registryKeyPath}", ex);
        }

        return false;
    }

    /// <summary>
    /// Software\Classes\* under HKCU holds per-user shell context-menu entries that apply to all
    /// file types.
    /// </summary>
    internal static bool CanRegisterContextMenuAction()
    {
        // Test write permissions to HKCU\Software\Classes
        return HasWritePermissionOnRegistryKey(@"Software\Classes\*", Registry.CurrentUser);
    }

    /// <summary>
    /// Adds or removes the ElraVan value under the current user's Run key. When enabling, it writes
    /// the quoted exe path followed by --startup-windows if the value is absent or differs from
    /// exePath; when disabling, it deletes the value only if it is present. Write failures are
    /// logged, and the key is disposed at the end in either branch.
    /// </summary>
    internal static void RegisterStartupApp(bool isEnabled, string exePath)
    {
        log.Info("Registering as a startup application ...");

        if (!Registry.CurrentUser.TryOpenOrCreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run", out RegistryKey startUpKey))
        {
            return;
        }

        bool containsValue = startUpKey.TryGetStringValue("ElraVan", out string exePathValueInTheRegistry);

        if (isEnabled)
        {
            if (!containsValue || exePathValueInTheRegistry != exePath)
            {
                try
                {
                    startUpKey.SetValue("ElraVan", $"\"{exePath}\" --startup-windows");
                }
                catch (Exception ex)
                {
                    log.Error("Exception registering as a startup application.", ex);
                }
            }
        }
        else
        {
            if (containsValue)
            {
                try
                {
                    startUpKey.DeleteValue("ElraVan");
                }
                catch (Exception ex)
                {
                    log.Error("Exception removing startup application registration.", ex);
                }
            }
        }

        startUpKey.Dispose();
    }

    /// <summary>
    /// Creates the iManage ADFS key if needed and sets TokenCaching as a DWORD. Returns false if
    /// the key cannot be opened or the write throws, and the finally block disposes the key in both
    /// outcomes.
    /// </summary>
    internal static bool EnableIManageSessionTokenCaching()
    {
        log.Info("Enabling iManage session token caching ...");

        if (!Registry.CurrentUser.TryOpenOrCreateSubKey("Software\\iManage\\Work\\10.0\\ADFS", out RegistryKey workKey))
        {
            return false;
        }

        try
        {
            workKey.SetValue("TokenCaching", true, RegistryValueKind.DWord);
        }
        catch (Exception ex)
        {
            log.Error("Exception enabling iManage session token caching.", ex);
            return false;
        }
        finally
        {
            workKey.Dispose();
        }

        return true;
    }

    /// <summary>
    /// Writes DebugLog as DWORD 1 or 0; if the key cannot be opened it is skipped without a log
    /// entry, and exceptions are logged.
    /// </summary>
    internal static void SetImanageLogging(bool value)
    {
        try
        {
            Registry.CurrentUser.TryOpenOrCreateSubKey("Software\\iManage\\Work\\10.0\\ADFS", out RegistryKey subkey);
            if (subkey is not null)
            {
                subkey.SetValue("DebugLog", value ? 1 : 0, RegistryValueKind.DWord);
                subkey.Dispose();
            }
        }
        catch (Exception ex)
        {
            log.Error("Unable to set Imanage Logging flag", ex);
        }
    }

    /// <summary>
    /// Returns null when the key is missing, the value is missing or has another type, or reading
    /// throws.
    /// </summary>
    internal static bool? GetImanageLogging()
    {
        try
        {
            using RegistryKey subkey = Registry.CurrentUser.OpenSubKey("Software\\iManage\\Work\\10.0\\ADFS");

            if (subkey is not null)
            {
                var val = subkey.GetValue("DebugLog");

                // A DWORD counts as true only when it equals 1, so 0 or 2 give false; a string
                // value counts when bool.TryParse accepts it, such as "True".
                return val switch
                {
                    int intValue => intValue == 1,
                    string stringValue when bool.TryParse(stringValue, out bool boolValue) => boolValue,
                    _ => null,
                };
            }
        }
        catch (Exception ex)
        {
            log.Error("Unable to set Imanage Logging flag", ex);
        }

        return null;
    }
}
