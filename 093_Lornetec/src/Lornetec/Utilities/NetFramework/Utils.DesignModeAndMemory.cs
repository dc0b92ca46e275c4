using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Lornetec.Utilities.NetFramework
{
    public static partial class Utils
    {
        private static readonly string[] DesignerProcessNames = { "XDesProc", "WpfSurface", "devenv", "Blend" };

        private static readonly Lazy<bool> InDesignModeValue = new Lazy<bool>(() =>
        {
            if (LicenseManager.UsageMode == LicenseUsageMode.Designtime)
            {
                return true;
            }
            using (var process = Process.GetCurrentProcess())
            {
                return Array.Exists(DesignerProcessNames, name => string.Equals(process.ProcessName, name, StringComparison.OrdinalIgnoreCase));
            }
        });

        /// <summary>
        /// True when the code runs inside a visual designer (Visual Studio's or Blend's XAML designer process)
        /// rather than in the application. Worked out once per process.
        /// </summary>
        public static bool InDesignMode => InDesignModeValue.Value;

        /// <summary>
        /// Bytes of user-mode virtual address space the process has not yet reserved or committed, as
        /// GlobalMemoryStatusEx reports; null where that is not available (not Windows, or the call fails).
        /// </summary>
        public static ulong? GetAvailableVirtualMemory()
        {
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                return null;
            }
            var status = new MemoryStatusEx { dwLength = (uint)Marshal.SizeOf<MemoryStatusEx>() };
            return GlobalMemoryStatusEx(ref status) ? status.ullAvailVirtual : null;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct MemoryStatusEx
        {
            public uint dwLength;
            public uint dwMemoryLoad;
            public ulong ullTotalPhys;
            public ulong ullAvailPhys;
            public ulong ullTotalPageFile;
            public ulong ullAvailPageFile;
            public ulong ullTotalVirtual;
            public ulong ullAvailVirtual;
            public ulong ullAvailExtendedVirtual;
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool GlobalMemoryStatusEx(ref MemoryStatusEx lpBuffer);
    }
}
