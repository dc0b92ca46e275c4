using System;
using System.Diagnostics;
using System.Threading.Tasks;

using log4net;
using Microsoft.Win32;

namespace Lornetec.Sweeper.UI.Setup;

// Computes the state each context-menu row should present.
internal static class ContextMenuState
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(ContextMenuState));

    internal const string Win11CleanPackageName = "Lornetec.ShellExtension.Clean";

    internal const string ShellExtensionLedgerKeyPath = @"Software\Lornetec\ShellExtensions";

    /// <summary>
    /// The state one context-menu row should present.
    /// </summary>
    internal enum ContextMenuRowState
    {
        /// <summary>Not present for this user.</summary>
        NotInstalled,

        /// <summary>Present for this user.</summary>
        InstalledForUser,

        /// <summary>Installed machine-wide through the MSI.</summary>
        ManagedByMachine,

        /// <summary>Blocked by the DisableWin11ContextMenu machine policy.</summary>
        BlockedByPolicy,

        /// <summary>Not supported on this machine.</summary>
        Unsupported,
    }

    private static readonly string MsiRegKeyPath = Environment.Is64BitOperatingSystem
        ? @"Software\WOW6432Node\Lornetec\Lornetec Clean"
        : @"Software\Lornetec\Lornetec Clean";

    /// <summary>
    /// The recommended state for the classic right-click menu row.
    /// </summary>
    internal static ContextMenuRowState ResolveDefaultRowState()
    {
        // Machine scope is reported only when an MSI is registered and its machine-wide entry is
        // really present.
        if (IsMsiInstall() && WindowsShell.VerifyContextMenuFileEntry(SetupShared.InstallScope.Machine))
        {
            return ContextMenuRowState.ManagedByMachine;
        }

        if (WindowsShell.VerifyContextMenuFileEntry(SetupShared.InstallScope.User))
        {
            return ContextMenuRowState.InstalledForUser;
        }

        return ContextMenuRowState.NotInstalled;
    }

    /// <summary>
    /// The recommended state for the Windows 11 right-click menu row.
    /// </summary>
    internal static ContextMenuRowState ResolveWin11RowState()
    {
        if (!SetupShared.IsWindows11())
        {
            return ContextMenuRowState.Unsupported;
        }

        if (SetupShared.DisableWin11ContextMenuPolicySet())
        {
            return ContextMenuRowState.BlockedByPolicy;
        }

        // Installed means the package is registered for this user and the
        // ledger does not record a different install location.
        if (!Win11PackagesPresentForUser() || !Win11LedgerTrustsInstall())
        {
            return ContextMenuRowState.NotInstalled;
        }

        return ContextMenuRowState.InstalledForUser;
    }

    private static bool IsMsiInstall()
    {
        using var key = Registry.LocalMachine.OpenSubKey(MsiRegKeyPath);
        if (key == null)
        {
            return false;
        }

        var location = key.GetValue("InstallLocation") as string;
        // The null check is covered by IsNullOrWhiteSpace as well; an empty or blank location
        // means no MSI install.
        return location != null && !string.IsNullOrWhiteSpace(location);
    }

    // Checks the AppX repository first and falls back to Get-AppxPackage if
    // the registry probe fails.
    internal static bool Win11PackagesPresentForUser()
    {
        // Any failure in both probes yields false, so callers never see an exception from here.
        try
        {
            return ProbeAppxRepository();
        }
        catch (Exception e)
        {
            Log.Warn("AppX repository probe failed; falling back to Get-AppxPackage shell-out.", e);
            try
            {
                return ProbeViaGetAppxPackage();
            }
            catch (Exception e2)
            {
                Log.Warn("Get-AppxPackage fallback probe failed; treating Win11 packages as absent.", e2);
                return false;
            }
        }
    }

    // A missing ledger or value is trusted; only a recorded location that
    // differs from this install's location vetoes.
    private static bool Win11LedgerTrustsInstall()
    {
        try
        {
            using var ledger = Registry.CurrentUser.OpenSubKey(ShellExtensionLedgerKeyPath);
            if (ledger == null)
            {
                // No ledger means nothing recorded, which is trusted.
                return true;
            }

            var recorded = ledger.GetValue(Win11CleanPackageName) as string;
            return Win11RegistrationTrusted(recorded, System.AppContext.BaseDirectory);
        }
        catch (Exception e)
        {
            Log.Warn("Shell-extension ledger probe failed; trusting the Win11 registration.", e);
            return true;
        }
    }

    // Empty records are trusted; otherwise the locations must match,
    // ignoring case and trailing separators.
    internal static bool Win11RegistrationTrusted(string recordedClean, string expectedLocation)
    {
        if (string.IsNullOrEmpty(recordedClean))
        {
            return true;
        }

        // Example: "C:\App\" and "c:\app" match; a null expectedLocation throws here.
        return recordedClean.TrimEnd('\\', '/')
            .Equals(expectedLocation.TrimEnd('\\', '/'), StringComparison.OrdinalIgnoreCase);
    }

    // Each package registered for this user has a sub-key named after its
    // full name under the AppModel repository.
    private static bool ProbeAppxRepository()
    {
        using var packages = Registry.CurrentUser.OpenSubKey(
            @"Software\Classes\Local Settings\Software\Microsoft\Windows\CurrentVersion" +
            @"\AppModel\Repository\Packages");
        if (packages == null)
        {
            return false;
        }

        foreach (string subKey in packages.GetSubKeyNames())
        {
            // The "_" suffix stops a longer package name with the same prefix from matching.
            if (subKey.StartsWith(Win11CleanPackageName + "_", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }

        return false;
    }

    private static bool ProbeViaGetAppxPackage()
    {
        var startInfo = new ProcessStartInfo();
        startInfo.FileName = "powershell.exe";
        startInfo.Arguments = "-NoProfile -ExecutionPolicy Bypass -Command " +
            "\"if (Get-AppxPackage -Name '" + Win11CleanPackageName + "') { 'yes' } else { 'no' }\"";
        startInfo.UseShellExecute = false;
        startInfo.RedirectStandardOutput = true;
        startInfo.CreateNoWindow = true;

        using (var process = Process.Start(startInfo))
        {
            if (process == null)
            {
                return false;
            }

            // Output is read asynchronously before waiting so a full pipe cannot block the child
            // and stall WaitForExit.
            Task<string> output = process.StandardOutput.ReadToEndAsync();
            if (!process.WaitForExit(5000))
            {
                // Kills the whole process tree; a race where it already exited is ignored.
                try { process.Kill(true); } catch { /* already exited */ }
                // The timeout is thrown so the caller treats it like any other probe failure and
                // returns false.
                throw new TimeoutException($"Get-AppxPackage probe did not finish within {5000} ms.");
            }

            // Only the script's own "yes" or "no" is printed, so a substring match is enough.
            return output.GetAwaiter().GetResult().Contains("yes", StringComparison.OrdinalIgnoreCase);
        }
    }
}
