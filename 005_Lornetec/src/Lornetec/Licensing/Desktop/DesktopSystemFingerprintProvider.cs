/*
 * Builds a two-part fingerprint of the running machine and user. On Windows this is the registry
 * machine GUID and the current user's SID; on macOS it is the host UUID and the user name. Any
 * other platform, or any exception while reading, yields an empty array after the failure is
 * logged and published. Missing values become empty strings inside the array rather than failing.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Security.Principal;
using Lornetec.ExceptionHandling;
using log4net;

namespace Lornetec.Licensing.Desktop
{
    public class DesktopSystemFingerprintProvider : ISystemFingerprintProvider
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(DesktopSystemFingerprintProvider));

        /// <inheritdoc />
        public string[] GetPath()
        {
            try
            {
                if (OperatingSystem.IsWindows())
                {
                    return new[] { GetWindowsMachineIdentifier(), GetCurrentWindowsUserSid() };
                }

                if (OperatingSystem.IsMacOS())
                {
                    return new[] { GetMacMachineIdentifier(), Environment.UserName };
                }
            }
            catch (Exception e)
            {
                Log.Error("Not able to get fingerprints.", e);
                ExceptionsPubSub.Instance.RequestHandling(e);
            }
            return Array.Empty<string>();
        }

        [SupportedOSPlatform("windows")]
        private static string GetWindowsMachineIdentifier()
        {
            // Returns an empty string when the Cryptography key or its MachineGuid value is
            // absent.
            using var platformKey = Microsoft.Win32.Registry.LocalMachine?
                .OpenSubKey(@"Software\Microsoft\Cryptography");
            return platformKey?.GetValue("MachineGuid", string.Empty)?.ToString()
                   ?? string.Empty;
        }

        [SupportedOSPlatform("windows")]
        private static string GetCurrentWindowsUserSid()
        {
            var identity = WindowsIdentity.GetCurrent();
            return identity.User?.Value ?? string.Empty;
        }

        [SupportedOSPlatform("macos")]
        private static string GetMacMachineIdentifier()
        {
            var guid = new byte[16];
            var timeout = new TimeSpec { Seconds = 5, Nanoseconds = 0 };

            // gethostuuid fills the 16-byte buffer and waits up to five seconds; any non-zero
            // result yields an empty identifier.
            int result = GetHostUuid(guid, ref timeout);
            if (result != 0)
            {
                return string.Empty;
            }

            // The first three UUID fields arrive in big-endian order. Reversing their bytes lets
            // BitConverter on a little-endian host rebuild the Guid fields, so ToString prints the
            // bytes in their original order, then uppercased.
            return new Guid(
                        BitConverter.ToInt32(new[] { guid[3], guid[2], guid[1], guid[0] }),
                        BitConverter.ToInt16(new[] { guid[5], guid[4] }),
                        BitConverter.ToInt16(new[] { guid[7], guid[6] }),
                        guid[8], guid[9], guid[10], guid[11], guid[12], guid[13], guid[14], guid[15]
                    ).ToString().ToUpperInvariant();
        }

        [DllImport("libSystem.dylib", EntryPoint = "gethostuuid", SetLastError = true)]
        private static extern int GetHostUuid(byte[] uuid, ref TimeSpec timeout);

        /// <summary>
        /// Sequential layout with two 64-bit fields matches the timespec that is passed to
        /// gethostuuid by reference.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct TimeSpec
        {
            public long Seconds;
            public long Nanoseconds;
        }
    }
}
