/*
 * Helpers for setup code. They map an install scope to its registry root, check whether the
 * current Windows identity holds the Administrator role, detect Windows 11 from the OS build
 * number, and read a machine-wide policy flag.
 */
using System;
using System.Security.Principal;
using Microsoft.Win32;

namespace Lornetec.CompareTool.Setup;

internal static class SetupShared
{
    internal enum InstallScope
    {
        Machine,
        User
    }

    /// <summary>
    /// Machine maps to HKEY_LOCAL_MACHINE and User to HKEY_CURRENT_USER. Any other value cast to
    /// the enum throws.
    /// </summary>
    internal static RegistryKey GetRootRegistryKey(this InstallScope scope)
    {
        return scope switch
        {
            InstallScope.Machine => Registry.LocalMachine,
            InstallScope.User => Registry.CurrentUser,
            _ => throw new ArgumentOutOfRangeException(nameof(scope))
        };
    }

    internal static bool HasAdministratorRole()
    {
        WindowsPrincipal wp = new(WindowsIdentity.GetCurrent());
        return wp.IsInRole(WindowsBuiltInRole.Administrator);
    }

    internal static bool IsWindows11()
    {
        OperatingSystem os = Environment.OSVersion;

        // 22000 is the first build of Windows 11.
        return os.Version.Build >= 22000;
    }

    internal static bool DisableWin11ContextMenuPolicySet()
    {
        // True only when the policy value exists and is the integer 1. A missing key, a missing
        // value or a non-integer value all give false.
        return (Registry.LocalMachine
            .OpenSubKey(name: @"SOFTWARE\Policies\Lornetec")?
            .GetValue("DisableWin11ContextMenu") as int?) == 1;
    }
}
