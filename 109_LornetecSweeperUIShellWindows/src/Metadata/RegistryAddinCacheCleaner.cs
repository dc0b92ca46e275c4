/*
 * Writes a DWORD value of 1 named ClearInstalledExtensions under the current user's
 * TrustedCatalogs key, creating the key if it is missing. Any registry failure is logged as a
 * warning and swallowed, so callers never see an exception.
 */
using System;
using System.Reflection;
using log4net;
using Lornetec.Sweeper.UI.Shell.Platform;
using Microsoft.Win32;

namespace Lornetec.Sweeper.UI.Shell.Windows.Metadata;

/// <summary>
/// Desktop <see cref="IAddinCacheCleaner"/>: sets ClearInstalledExtensions under the current
/// user's Office TrustedCatalogs registry key.
/// </summary>
[System.Runtime.Versioning.SupportedOSPlatform("windows")]
internal sealed class RegistryAddinCacheCleaner : IAddinCacheCleaner
{
    // ReSharper disable once InconsistentNaming
    private static readonly ILog Log = LogManager.GetLogger(
        MethodBase.GetCurrentMethod()!.DeclaringType!
    );

    public void Clear()
    {
        try
        {
            using var key = Registry.CurrentUser.CreateSubKey(
                @"Software\Microsoft\Office\16.0\WEF\TrustedCatalogs"
            );
            // CreateSubKey can return null, and then nothing is written.
            key?.SetValue("ClearInstalledExtensions", 1, RegistryValueKind.DWord);
        }
        catch (Exception exception)
        {
            Log.Warn("Failed to set ClearInstalledExtensions registry key", exception);
        }
    }
}
