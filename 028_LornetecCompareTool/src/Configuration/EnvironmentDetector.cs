namespace Lornetec.CompareTool.Configuration
{
    using System;
    using System.Linq;
    using System.Management;
    using Microsoft.Win32;

    /// <summary>
    /// Detects virtual machine and Citrix environments using a 3-method approach.
    /// VM detection relies primarily on the registry BIOS key, which is reliable
    /// in virtualised and non-virtualised environments. Two additional methods
    /// provide redundancy:
    ///   1. Registry BIOS key (primary) - checks SystemManufacturer, BaseBoardManufacturer,
    ///      and SystemProductName at HKLM\HARDWARE\DESCRIPTION\System\BIOS
    ///   2. WMI Win32_ComputerSystem (secondary) - checks Manufacturer and Model
    ///   3. Environment variable presence (tertiary) - detects any CITRIX* env var or
    ///      Citrix ICA session via the SESSIONNAME/ICA* pattern
    /// </summary>
    public static class EnvironmentDetector
    {
        /// <summary>
        /// Returns <c>true</c> when the process is running inside a virtual machine
        /// as determined by the environment check.
        /// <para>
        /// Detection uses a 3-method approach (registry BIOS key, WMI, environment
        /// variables) with method 1 being the most reliable.
        /// </para>
        /// </summary>
        /// <returns><c>true</c> if a VM environment is detected; otherwise <c>false</c>.</returns>
        public static bool IsVirtualMachine()
        {
            // Method 1 (primary, most reliable): Registry BIOS key
            // HKLM\HARDWARE\DESCRIPTION\System\BIOS
            //   - SystemManufacturer: OEM/hypervisor vendor string
            //   - BaseBoardManufacturer: motherboard manufacturer
            //   - SystemProductName: product/model string (e.g. "VMware Virtual Platform")
            // Known VM strings per vendor:
            //   VMware:     "VMware Virtual Platform"
            //   Hyper-V:    "Virtual Machine" (SystemProductName), "Microsoft Corporation"
            //               (SystemManufacturer for RC/preview builds)
            //   VirtualBox: "VirtualBox"
            //   QEMU/KVM:   "QEMU Virtual Machine"
            //   Parallels:  "Parallels"
            try
            {
                // The key can be missing. biosKey is then null and every value becomes empty, so
                // this method matches nothing.
                using var biosKey = Registry.LocalMachine.OpenSubKey(
                    @"HARDWARE\DESCRIPTION\System\BIOS");

                // The three values are joined so that a single search covers all of them.
                // Lowercasing makes the matches case-insensitive.
                string combined = string.Join(" ",
                    biosKey?.GetValue("SystemManufacturer")?.ToString() ?? "",
                    biosKey?.GetValue("SystemProductName")?.ToString() ?? "",
                    biosKey?.GetValue("BaseBoardManufacturer")?.ToString() ?? "")
                    .ToLowerInvariant();

                // "microsoft corporation" alone means physical Microsoft hardware, so it needs
                // "virtual" alongside it to count as Hyper-V.
                if (combined.Contains("vmware")
                    || combined.Contains("virtualbox")
                    || combined.Contains("hyper-v")
                    || (combined.Contains("microsoft corporation") && combined.Contains("virtual"))
                    || combined.Contains("qemu")
                    || combined.Contains("parallels"))
                {
                    return true;
                }
            }
            catch
            {
                // Registry not available – fall through to other methods
            }

            // Method 2 (secondary): WMI Win32_ComputerSystem
            // Checks Manufacturer and Model fields via WMI query.
            // Useful as a fallback if the BIOS registry key is not populated.
            // NOTE: Wrapped in try-catch since WMI may not be available
            // in constrained environments.
            try
            {
                using var searcher = new ManagementObjectSearcher(
                    "SELECT Manufacturer, Model FROM Win32_ComputerSystem");
                // Any one matching row is enough to report a VM.
                foreach (ManagementBaseObject obj in searcher.Get())
                {
                    string manufacturer = ((obj["Manufacturer"] ?? "").ToString() ?? "").ToLowerInvariant();
                    string model = ((obj["Model"] ?? "").ToString() ?? "").ToLowerInvariant();

                    // Xen is only recognised here, not in the registry check.
                    if ((manufacturer.Contains("microsoft corporation") && model.Contains("virtual"))
                        || manufacturer.Contains("vmware")
                        || model.Contains("virtualbox")
                        || model.Contains("qemu")
                        || model.Contains("parallels")
                        || model.Contains("xen"))
                    {
                        return true;
                    }
                }
            }
            catch
            {
                // WMI not available in this context
            }

            // Method 3 (tertiary): Environment variable presence
            // Citrix environments set SESSIONNAME to "ICA-*" for virtual sessions
            // and any CITRIX* environment variable applies to hosted sessions.
            try
            {
                // Check for any CITRIX* environment variable (Citrix XenDesktop/Virtual Apps)
                if (Environment.GetEnvironmentVariables().Cast<System.Collections.DictionaryEntry>()
                        .Any(e => e.Key.ToString()?.StartsWith("CITRIX", StringComparison.OrdinalIgnoreCase) == true))
                {
                    return true;
                }

                // Also check Citrix ICA session indicator
                if (Environment.GetEnvironmentVariable("SESSIONNAME")?
                        .StartsWith("ICA", StringComparison.OrdinalIgnoreCase) == true)
                {
                    return true;
                }
            }
            catch { }

            // false is also the result when every probe threw, so a failure reads as "not
            // virtual".
            return false;
        }
    }
}
