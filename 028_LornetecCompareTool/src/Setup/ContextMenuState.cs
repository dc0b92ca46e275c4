using System.Diagnostics;
using log4net;
using Microsoft.Win32;
using SSHelpers = Lornetec.CompareTool.Setup.SetupShared;

namespace Lornetec.CompareTool.Setup;

/// <summary>
///     Resolves the current registration state for each shell-extension row (file/folder
///     context menu, Windows 11 Explorer modern entries) so Settings can render them.
/// </summary>
internal static class ContextMenuState
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(ContextMenuState));

    /// <summary>
    ///     Shell-extension ledger: last-registered location per Windows 11 AppX package.
    ///     A ledger entry is trusted only when the recorded location equals this instance's
    ///     location (see <see cref="Win11RegistrationTrusted"/>), so a leftover pointing at a
    ///     different install does not report a false positive.
    ///     https://learn.microsoft.com/en-us/windows/win32/shell/allusersinstalls.
    /// </summary>
    internal const string ShellExtensionLedgerKeyPath = @"Software\Lornetec\ShellExtensions";

    internal const string Win11ComparePackageName = "Lornetec.ShellExtension.CompareTool";

    internal const string Win11OneClickPackageName = "Lornetec.ShellExtension.CompareTool.OneClick";

    internal enum ContextMenuRowState
    {
        NotInstalled,
        InstalledForUser,
        ManagedByMachine,
        BlockedByPolicy,
        Unsupported,
    }

    /// <summary>
    ///     Reports <see cref="ContextMenuRowState.ManagedByMachine"/> for an MSI install whose
    ///     machine-scope entries are in place, <see cref="ContextMenuRowState.InstalledForUser"/>
    ///     when the user-scope entries are in place, and otherwise
    ///     <see cref="ContextMenuRowState.NotInstalled"/>.
    /// </summary>
    internal static ContextMenuRowState ResolveDefaultRowState()
    {
        // Machine scope counts only for MSI installs, and only when both the directory entry and
        // the file entry exist.
        if (AppInstall.AppInstaller == AppInstall.InstallerType.Msi &&
            WindowsShell.VerifyContextMenuDirectoryEntry(SSHelpers.InstallScope.Machine) &&
            WindowsShell.VerifyContextMenuFileEntry(SSHelpers.InstallScope.Machine))
        {
            return ContextMenuRowState.ManagedByMachine;
        }

        // Both user-scope entries are required. Having only one reports NotInstalled.
        if (WindowsShell.VerifyContextMenuDirectoryEntry(SSHelpers.InstallScope.User) &&
            WindowsShell.VerifyContextMenuFileEntry(SSHelpers.InstallScope.User))
        {
            return ContextMenuRowState.InstalledForUser;
        }

        return ContextMenuRowState.NotInstalled;
    }

    internal static ContextMenuRowState ResolveWin11RowState()
    {
        // Checks run in order: an unsupported OS comes first, then the policy block, then package
        // presence, because each state means something different in Settings.
        if (!SSHelpers.IsWindows11())
        {
            return ContextMenuRowState.Unsupported;
        }

        // The DisableWin11ContextMenu policy hard-suppresses the modern entries.
        // Surface that as the dedicated state so Settings can disable the toggle with the right copy.
        if (SSHelpers.DisableWin11ContextMenuPolicySet())
        {
            return ContextMenuRowState.BlockedByPolicy;
        }

        // The packages must be present and the ledger must not point at a different install.
        if (!Win11PackagesPresentForUser() || !Win11LedgerTrustsInstall())
        {
            return ContextMenuRowState.NotInstalled;
        }

        return ContextMenuRowState.InstalledForUser;
    }

    /// <summary>
    ///     True only when the ledger's registration locations equal this running
    ///     instance's location. An empty recorded location is treated as unverifiable
    ///     and trusted, so a missing ledger entry never vetoes the user's own AppX registration.
    /// </summary>
    internal static bool Win11RegistrationTrusted(string? recordedCompare, string? recordedOneClick, string expectedLocation)
    {
        return LedgerEntryTrusted(recordedCompare, expectedLocation)
               && LedgerEntryTrusted(recordedOneClick, expectedLocation);
    }

    private static bool LedgerEntryTrusted(string? recorded, string expectedLocation)
    {
        // Null or empty counts as trusted. Trailing slashes are ignored on both sides, so
        // "C:\App\" matches "c:\app".
        return string.IsNullOrEmpty(recorded)
               || recorded.TrimEnd('\\', '/').Equals(expectedLocation.TrimEnd('\\', '/'), StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    ///     AppX repository key names are <c>Name_Version_Architecture_PublisherId</c>, so the
    ///     packages are detected by name prefix. Repository keys are read directly instead of
    ///     shelling out on every Settings activation; <c>Get-AppxPackage</c> is the fallback.
    ///     https://learn.microsoft.com/en-us/windows/win32/shell/fa-file-explorer-command
    /// </summary>
    internal static bool Win11PackagesPresentForUser()
    {
        try
        {
            return ProbeAppxRepository();
        }
        catch (Exception e)
        {
            // The shell-out is used only when the registry read throws. A missing repository key
            // returns false without falling back.
            Log.Warn("AppX repository probe failed; falling back to Get-AppxPackage shell-out.", e);

            try
            {
                return ProbeViaGetAppxPackage();
            }
            catch (Exception fallbackException)
            {
                Log.Warn("Get-AppxPackage fallback probe failed; treating Win11 packages as absent.", fallbackException);
                return false;
            }
        }
    }

    private static bool Win11LedgerTrustsInstall()
    {
        try
        {
            using var ledger = Registry.CurrentUser.OpenSubKey(ShellExtensionLedgerKeyPath);
            if (ledger == null)
            {
                // If there is no ledger key, the registration is trusted, the same as an empty
                // entry.
                return true;
            }

            return Win11RegistrationTrusted(
                ledger.GetValue(Win11ComparePackageName) as string,
                ledger.GetValue(Win11OneClickPackageName) as string,
                AppContext.BaseDirectory);
        }
        catch (Exception e)
        {
            Log.Warn("Shell-extension ledger probe failed; trusting the Win11 registration.", e);
            return true;
        }
    }

    private static bool ProbeAppxRepository()
    {
        using var repository = Registry.CurrentUser.OpenSubKey(
            @"Software\Classes\Local Settings\Software\Microsoft\Windows\CurrentVersion\AppModel\Repository\Packages");
        if (repository == null)
        {
            return false;
        }

        var compareFound = false;
        var oneClickFound = false;

        foreach (var subKeyName in repository.GetSubKeyNames())
        {
            // The "_" suffix stops the Compare prefix from matching the longer OneClick package
            // name, which starts with the same text.
            if (subKeyName.StartsWith(Win11ComparePackageName + "_", StringComparison.OrdinalIgnoreCase))
            {
                compareFound = true;
            }
            else if (subKeyName.StartsWith(Win11OneClickPackageName + "_", StringComparison.OrdinalIgnoreCase))
            {
                oneClickFound = true;
            }
        }

        // Both packages are needed. Having only one reports the pair as absent.
        return compareFound && oneClickFound;
    }

    private static bool ProbeViaGetAppxPackage()
    {
        var psi = new ProcessStartInfo
        {
            FileName = "powershell.exe",
            Arguments = "-NoProfile -ExecutionPolicy Bypass -Command "
                        + "\"if ((Get-AppxPackage -Name '" + Win11ComparePackageName + "') "
                        + "-and (Get-AppxPackage -Name '" + Win11OneClickPackageName + "'))"
                        + " { 'yes' } else { 'no' }\"",
            UseShellExecute = false,
            RedirectStandardOutput = true,
            CreateNoWindow = true,
        };

        using var process = Process.Start(psi);
        if (process == null)
        {
            return false;
        }

        // Stdout is read before waiting so a full output pipe cannot block the child and turn into
        // a false timeout.
        var stdoutTask = process.StandardOutput.ReadToEndAsync();
        const int timeoutMs = 5_000;
        if (!process.WaitForExit(timeoutMs))
        {
            try
            {
                process.Kill(entireProcessTree: true);
            }
            catch
            {
                // best-effort cleanup; we already have a timeout failure to surface
            }

            // The timeout is thrown so the caller's catch logs it and reports the packages as
            // absent.
            throw new TimeoutException($"Get-AppxPackage probe did not finish within {timeoutMs} ms.");
        }

        // Any stdout containing "yes" counts, ignoring case, so the script prints only 'yes' or
        // 'no'.
        return stdoutTask.GetAwaiter().GetResult().Contains("yes", StringComparison.OrdinalIgnoreCase);
    }
}
