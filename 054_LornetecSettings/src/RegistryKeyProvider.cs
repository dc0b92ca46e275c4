using System.Security;
using System.Security.AccessControl;
using Microsoft.Win32;

namespace Lornetec.Settings
{
  /// <summary>
  /// Provides functions for dynamically resolving registry keys according
  /// to the given <see cref="SettingsType"/>.
  ///
  /// For more information on Registry I/O, check:
  /// https://docs.microsoft.com/en-us/dotnet/api/microsoft.win32.registry
  /// </summary>
  public static class RegistryKeyProvider
  {
    /// <summary>
    /// The user's <see cref="Registry.CurrentUser"/> subtree.
    /// This subtree does not require administrator privileges to write.
    /// </summary>
    public static RegistryKey CurrentUser
    {
      // Each read calls CreateSubKey, so reading this property creates HKCU\Software\Lornetec if
      // it is missing and opens the key writable. The caller owns the returned key and should
      // dispose it.
      get { return Registry.CurrentUser?.CreateSubKey("Software")?.CreateSubKey("Lornetec"); }
    }

    /// <summary>
    /// Attempts to resolve the registry hive that contains the given setting
    /// according to the given <see cref="SettingsType"/>s.
    ///
    /// Uses <see cref="Registry.CurrentUser"/> as a fallback hive, which does not
    /// require administrator privileges to write.
    /// </summary>
    public static RegistryKey ResolveKey(string settingNamespace, string settingName, SettingsType[] availableType)
    {
      if (availableType != null)
      {
        foreach (var settingsType in availableType)
        {
          try
          {
            var key = ResolveKeyForType(settingsType);
            // The subkey is opened read-only with ExecuteKey rights, so a policy key the user can
            // read but not write still counts as present.
            var subkey = key?.OpenSubKey(settingNamespace ?? "", RegistryKeyPermissionCheck.ReadSubTree, RegistryRights.ExecuteKey);
            var exists = subkey?.GetValue(settingName) != null;
            // A hive wins only when the namespace subkey exists and holds the named value. The
            // first match in the caller's order is returned, so policy types should be listed
            // before the user type.
            if (key != null && subkey != null && exists)
            {
              return key;
            }
          }
          catch (SecurityException)
          {
            // Continue trying registry subkeys.
          }
        }
      }

      // Fall back to HKCU\Software\Lornetec.
      return CurrentUser;
    }

    /// <summary>
    /// Attempts to resolve the most appropriate <see cref="RegistryKey"/> registry subkey
    /// for reading and writing <see cref="LornetecSetting"/>.
    /// </summary>
    public static RegistryKey ResolveKeyForType(SettingsType type)
    {
      // Policy keys are opened read-only and return null when the path is absent. Only the default
      // case creates keys, through CurrentUser.
      switch (type)
      {
        case SettingsType.USER_POLICY:
          return Registry.CurrentUser?.OpenSubKey("Software")?.OpenSubKey("Policies")?.OpenSubKey("Lornetec");
        case SettingsType.COMPUTER_POLICY:
          return Registry.LocalMachine?.OpenSubKey("Software")?.OpenSubKey("Policies")?.OpenSubKey("Lornetec");
        default:
          return CurrentUser;
      }
    }
  }
}
