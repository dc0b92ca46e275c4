using System;
using Lornetec.ExceptionHandling;
using log4net;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Security.Principal;

namespace Lornetec.Licensing.Validation;

public class DesktopSystemFingerprintProvider : ISystemFingerprintProvider
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(DesktopSystemFingerprintProvider));

    /// <remarks>
    /// Methodology used from FlexNet Licensing: https://doc.revenera.com/embeddedcodeexplorer/en/Content/Guid/GUID_Identifier_DE_NE_Platforms/GUID_Win32Win64.htm
    /// MSDN: https://learn.microsoft.com/en-us/dotnetframework/wcf/feature-details/how-to-get-a-unique-identification-string-for-a-user-or-device
    /// </remarks>
    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    private static string GetMachineGuid()
    {
        // A missing key or value yields an empty string, which still becomes the first fingerprint
        // element.
        using var parentKey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Cryptography");
        return parentKey?.GetValue("MachineGuid", string.Empty)?.ToString() ?? string.Empty;
    }

    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    private static string GetUserSid() => WindowsIdentity.GetCurrent().User?.Value ?? string.Empty;

    /// <summary>
    /// gethostuuid fills a 16-byte buffer and returns 0 on success; the timespec bounds how long it
    /// may block.
    /// </summary>
    [DllImport("libSystem.dylib", SetLastError = true)]
    private static extern int gethostuuid([Out] byte[] oBuff, ref Timespec wait);

    [System.Runtime.Versioning.SupportedOSPlatform("macos")]
    private static string GetMacOsMachineId()
    {
        // The buffer must be 16 bytes, since the call writes a full UUID into it.
        var macOsMachineId = new byte[16];
        var wait = new Timespec { ts_sec = 5, ts_nsec = 0 };

        var res = gethostuuid(macOsMachineId, ref wait);
        // On failure the id is empty rather than throwing, so GetPath still returns two elements.
        if (res != 0)
        {
            return string.Empty;
        }

        // The UUID bytes are in network order, but the Guid constructor reads its int and shorts
        // little-endian, so the first three groups are reversed. The result is the usual uppercase
        // hyphenated form.
        return new Guid(
            BitConverter.ToInt32([macOsMachineId[3], macOsMachineId[2], macOsMachineId[1], macOsMachineId[0]], 0),
            BitConverter.ToInt16([macOsMachineId[5], macOsMachineId[4]], 0),
            BitConverter.ToInt16([macOsMachineId[7], macOsMachineId[6]], 0),
            macOsMachineId[8],
            macOsMachineId[9],
            macOsMachineId[10],
            macOsMachineId[11],
            macOsMachineId[12],
            macOsMachineId[13],
            macOsMachineId[14],
            macOsMachineId[15])
            .ToString()
            .ToUpperInvariant();
    }

    /// <summary>
    /// The gethostuuid call can hang if there's spotlight indexing in process, we set a
    /// maximum time elapsed to 5 seconds.
    /// See https://opensource.apple.com/source/xnu/xnu-4903.270.47/bsd/kern/kern_mib.c.auto.html
    /// </summary>
    private struct Timespec
    {
        /// <summary>
        /// Both fields are 64-bit to match the native timespec layout on 64-bit macOS.
        /// </summary>
        public long ts_sec;
        public long ts_nsec;
    }

    /// <summary>
    /// This will return two values in windows systems:
    /// <list type="">
    /// <listheader>
    ///  <description>Order</description>
    ///  <description>Value</description>
    /// </listheader>
    /// <item>
    ///  <description>01</description>
    ///  <description>Machine id from the registry</description>
    /// </item>
    /// <item>
    ///  <description>02</description>
    ///  <description>User SID</description>
    /// </item>
    /// </list>
    /// In macOS systems will be return two values:
    ///  <list type="">
    /// <listheader>
    ///  <description>Order</description>
    ///  <description>Value</description>
    /// </listheader>
    /// <item>
    ///  <description>01</description>
    ///  <description>Device UUID</description>
    /// </item>
    /// <item>
    ///  <description>02</description>
    ///  <description>Username</description>
    /// </item>
    /// </list>
    /// On other systems, or if some error happens, we will return an empty array.
    /// </summary>
    /// <returns>
    /// An array with the system fingerprint.
    /// </returns>
    public string[] GetPath()
    {
        try
        {
            // The element order is part of the fingerprint; swapping the machine id and the user
            // value changes the identity.
            if (OperatingSystem.IsWindows())
            {
                return [GetMachineGuid(), GetUserSid()];
            }
            if (OperatingSystem.IsMacOS()) {
                return [GetMacOsMachineId(), Environment.UserName];
            }
        }
        catch (Exception e)
        {
            Log.Error("Not able to get fingerprints.", e);
            ExceptionsPubSub.Instance.RequestHandling(e);
        }

        // Reached on other platforms or after an error; callers must handle an empty fingerprint.
        return [];
    }
}
