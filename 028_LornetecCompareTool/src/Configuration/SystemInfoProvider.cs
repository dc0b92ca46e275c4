/*
 * Gathers diagnostic facts about the process, operating system, Office installation, .NET
 * Framework, memory, license and build into a label/value table, and renders that table as text
 * lines. SystemInformation builds the text once and caches it. ExtendedSystemInformation adds the
 * assembly path and every environment variable, with sensitive ones redacted, each time it is
 * read. Lookups that can fail on permissions or Win32 errors fall back to placeholder values, so
 * one failure does not lose the rest of the report.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Security;
using System.Text;
using Lornetec.ExceptionHandling;
using Lornetec.Licensing.Validation;
using Lornetec.Office.InstallationInfo;
using Lornetec.Settings;
using Lornetec.Utilities.NetStandard.Diagnostics;
using static Lornetec.CompareTool.Setup.AppInstall;
using Microsoft.VisualBasic.Devices;
using Microsoft.Win32;

namespace Lornetec.CompareTool.Configuration;

public class SystemInfoProvider(IOfflineLicenseValidator licenseValidator, IOfficeInstallationFinder officeFinder) : ISystemInfoProvider
{
    private readonly IOfficeInstallationFinder _officeFinder = officeFinder;
    private readonly IOfflineLicenseValidator _licenseValidator = licenseValidator;
    /// <summary>
    /// Stays null until SystemInformation is first read and is assigned nowhere else, so later
    /// license or version changes do not show in that text.
    /// </summary>
    private string _systemInfo;

    /// <summary>
    /// Gets the system information.
    /// </summary>
    public string SystemInformation
    {
        get
        {
            return _systemInfo ??= GenerateSystemInformation();
        }
    }

    public string ExtendedSystemInformation
    {
        get
        {
            // Starts from the cached text, so the extended form always begins with the same lines;
            // only the additions below are recomputed per call.
            StringBuilder result = new(SystemInformation);

            Assembly thisAssembly = Assembly.GetExecutingAssembly();
            result.AppendLine(CultureInfo.InvariantCulture, $"AssemblyLocation: {thisAssembly.Location}");

            result.Append("Environment.Paths: ");
            // The variables come out as a single line of "key = value;" pairs with no trailing
            // newline.
            result.Append(GetMaskedEnvironmentVariables());

            return result.ToString();
        }
    }

    /// <summary>
    /// Values whose names SettingsRedactor flags as sensitive become "&lt;redacted&gt;", and null
    /// keys or values become empty strings. If enumeration throws OutOfMemoryException or
    /// SecurityException, the pairs appended before the failure are still returned.
    /// </summary>
    private static string GetMaskedEnvironmentVariables()
    {
        var sb = new StringBuilder();
        try
        {
            foreach (System.Collections.DictionaryEntry de in Environment.GetEnvironmentVariables())
            {
                string key = de.Key?.ToString() ?? "";
                string val = SettingsRedactor.IsSensitiveEnvVarName(key)
                    ? "<redacted>"
                    : de.Value?.ToString() ?? "";
                sb.Append(CultureInfo.InvariantCulture, $"{key} = {val};");
            }
        }
        catch (Exception ex) when (ex is OutOfMemoryException or SecurityException)
        {
        }

        return sb.ToString();
    }

    /// <summary>
    /// Returns an 18-row, 2-column array with the label in column 0 and the value in column 1; row
    /// order sets line order in GenerateSystemInformation.
    /// </summary>
    public string[,] GetSystemInformationPropertyList()
    {
        OperatingSystem osInfo = Environment.OSVersion;

        string officeInformation = _officeFinder.GetInstallationInfo().ToString() ?? "";
        string netFrameworkVersion = GetNetFrameworkVersion();

        FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);

        // These placeholders remain if ComputerInfo throws Win32Exception; otherwise each total is
        // a raw byte count written in invariant digits.
        string totalVirtualMemory = "(unavailable)";
        string totalPhysicalMemory = "(unavailable)";

        try
        {
            ComputerInfo computerInfo = new();
            totalVirtualMemory = computerInfo.TotalVirtualMemory.ToString(CultureInfo.InvariantCulture);
            totalPhysicalMemory = computerInfo.TotalPhysicalMemory.ToString(CultureInfo.InvariantCulture);
        }
        catch (Win32Exception)
        {
            // Ignore win32 exceptions so that we don't lose other system information.
        }

        // Validation runs on every call, but only the product name and trial flag are reported,
        // with "unknown" when the product is null.
        var license = _licenseValidator.Validate();

        return
            new[,]
            {
                { "Application.Bitness", Environment.Is64BitProcess ? "x64" : "x86" },
                { "Environment.OSVersion.Platform", osInfo.Platform.ToString() },
                { "Environment.OSVersion.ServicePack", osInfo.ServicePack ?? "" },
                { "Environment.OSVersion.Version", osInfo.Version.ToString() },
                { "Environment.OSVersion.Bitness", Environment.Is64BitOperatingSystem ? "x64" : "x86" },
                { "Environment.NETFramework", netFrameworkVersion },
                { "Office Version",  officeInformation },
                { "ComputerInfo.TotalVirtualMemory", totalVirtualMemory },
                { "ComputerInfo.TotalPhysicalMemory", totalPhysicalMemory },
                { "ProductName", versionInfo.ProductName ?? "" },
                { "FileVersion", versionInfo.FileVersion ?? "" },
                { "ProductVersion", VersionProvider.CurrentVersion.ToNormalizedString() },
                { "License.ProductName", license.Product ?? "unknown" },
                { "IsTrial", license.IsTrial.ToString() },
                { "Debug", ExecutionFlags.Instance.RunDebugMethods.ToString() },
                { "ReleaseChannel", VersionProvider.CurrentReleaseChannel.ToString() },
                { "InstallationType", AppInstaller.ToString() },
                { "IsVirtual", EnvironmentDetector.IsVirtualMachine().ToString() }
            };
    }

    /// <summary>
    /// Reads the Release value under the v4 Full setup key in the default registry view. A missing
    /// key or value, or a read denied by SecurityException or UnauthorizedAccessException, gives
    /// "Unknown".
    /// </summary>
    private static string GetNetFrameworkVersion()
    {
        try
        {
            using RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default);
            using RegistryKey ndpKey = baseKey.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full");
            object release = ndpKey?.GetValue("Release");
            if (release != null)
            {
                return GetFrameworkNameFromRelease((int)release);
            }
        }
        catch (Exception ex) when (ex is SecurityException or UnauthorizedAccessException)
        {
        }

        return "Unknown";
    }

    /// <summary>
    /// Thresholds are tested from highest to lowest, so the first match names the newest version
    /// reached. For example, 528049 fails 533320 but passes 528040 and yields "4.8". Anything below
    /// the last threshold reports that no 4.5-or-later version was found.
    /// </summary>
    private static string GetFrameworkNameFromRelease(int release)
    {
        if (release >= 533320)
        {
            return "4.8.1 or later";
        }

        if (release >= 528040)
        {
            return "4.8";
        }

        if (release >= 461808)
        {
            return "4.7.2";
        }

        if (release >= 461308)
        {
            return "4.7.1";
        }

        if (release >= 460798)
        {
            return "4.7";
        }

        if (release >= 394802)
        {
            return "4.6.2";
        }

        if (release >= 394254)
        {
            return "4.6.1";
        }

        if (release >= 393295)
        {
            return "4.6";
        }

        if (release >= 379893)
        {
            return "4.5.2";
        }

        if (release >= 378675)
        {
            return "4.5.1";
        }

        if (release >= 378389)
        {
            return "4.5";
        }

        return "No 4.5 or later version detected";
    }

    private string GenerateSystemInformation()
    {
        var info = GetSystemInformationPropertyList();
        // GetUpperBound(0) + 1 is the number of rows in the table, 18 here, and each row becomes
        // one "label: value" line.
        int numColumns = info.GetUpperBound(0) + 1;

        StringBuilder systemInfo = new();
        for (int i = 0; i < numColumns; i++)
        {
            systemInfo.AppendLine(CultureInfo.InvariantCulture, $"{info[i, 0]}: {info[i, 1]}");
        }

        // With debug methods enabled, the user name is added after the table lines and then stays
        // in the cached text.
        if (ExecutionFlags.Instance.RunDebugMethods)
        {
            systemInfo.AppendLine(CultureInfo.InvariantCulture, $"Developer: {Environment.UserName}");
        }

        return systemInfo.ToString();
    }
}
