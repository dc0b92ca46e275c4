using System.Linq;
using System.Runtime.Versioning;
using Lornetec.Platform;
using Microsoft.Win32;

namespace Lornetec.Sweeper.UI.Shell.Windows.Telemetry;

/// <summary>
/// Windows-only <see cref="ISystemInfoExtras" />.
///
/// <see cref="IsVirtualMachine" />: reads the DMI <c>SystemManufacturer</c>, <c>SystemProductName</c>,
/// and <c>BaseBoardManufacturer</c> strings from HKLM. Returns <c>false</c> on registry read failure
/// rather than attempting PowerShell; the shell hot path cannot afford a blocking subprocess.
///
/// Kind = <c>"windows"</c> via the interface default.
/// </summary>
[SupportedOSPlatform("windows")]
internal sealed class RegistrySystemInfoExtras : ISystemInfoExtras
{
    /// <inheritdoc />
    public bool IsVirtualMachine
    {
        get
        {
            try
            {
                // A missing key leaves key null; every read then yields null, the join gives
                // spaces only, and the result is false.
                using var key = Registry.LocalMachine
                    .OpenSubKey(@"HARDWARE\DESCRIPTION\System\BIOS");

                var parts = new[]
                {
                    key?.GetValue("SystemManufacturer")?.ToString(),
                    key?.GetValue("SystemProductName")?.ToString(),
                    key?.GetValue("BaseBoardManufacturer")?.ToString()
                };

                // Lower-cased once so all the checks below compare case-insensitively.
                var combined = string.Join(" ", parts.Select(static p => p ?? string.Empty))
                    .ToLowerInvariant();

                return combined.Contains("vmware")
                    || combined.Contains("virtualbox")
                    || combined.Contains("hyper-v")
                    || (combined.Contains("microsoft corporation") && combined.Contains("virtual"))
                    || combined.Contains("qemu")
                    || combined.Contains("parallels")
                    || combined.Contains("citrix");
            }
            catch
            {
                return false;
            }
        }
    }
}
