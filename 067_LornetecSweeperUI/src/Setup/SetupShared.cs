/*
 * Maps an install scope to its registry hive, checks the current user's administrator rights, and
 * reads whether Windows 11 is present and whether machine policy blocks its package-backed context
 * menu.
 */
using System;

using Microsoft.Win32;

using static System.Security.Principal.WindowsBuiltInRole;
using static System.Security.Principal.WindowsIdentity;

namespace Lornetec.Sweeper.UI.Setup;

internal static class SetupShared
{
    internal enum InstallScope
    {
        Machine,
        User
    }

    internal static RegistryKey GetRootRegistryKey(InstallScope scope) => scope switch
    {
        InstallScope.Machine => Registry.LocalMachine,
        InstallScope.User    => Registry.CurrentUser,
        _                    => throw new ArgumentOutOfRangeException(nameof(scope))
    };

    internal static bool HasAdministratorRole()
    {
        var p = new System.Security.Principal.WindowsPrincipal(GetCurrent());
        return p.IsInRole(Administrator);
    }

    /// <summary>
    /// Administrators get Machine scope and all other users get User scope.
    /// </summary>
    internal static InstallScope ResolveInstallScope()
    {
        var hasAdmin = HasAdministratorRole();

        if (!hasAdmin)
        {
            return InstallScope.User;
        }

        return InstallScope.Machine;
    }

    // Win11 floor for the package-backed menus is build 22000 (21H2).
    internal static bool IsWindows11()
    {
        // Windows 10 builds such as 19045 return false.
        return Environment.OSVersion.Version.Build >= 22000;
    }

    // Machine-policy veto for package-backed Win11 registration.
    internal static bool DisableWin11ContextMenuPolicySet()
    {
        // Only an integer value of 1 counts. A missing key or value, or a value of another type,
        // reads as not set.
        return (Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Policies\Lornetec")
            ?.GetValue("DisableWin11ContextMenu") as int?).GetValueOrDefault() == 1;
    }
}
