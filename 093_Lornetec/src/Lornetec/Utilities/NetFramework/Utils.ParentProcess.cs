using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;

namespace Lornetec.Utilities.NetFramework
{
    public static partial class Utils
    {
        private const int ProcessBasicInformationClass = 0;
        private const int PROCESS_QUERY_LIMITED_INFORMATION = 0x1000;

        /// <summary>
        /// Id of the process that started <paramref name="processId"/> (for example the Office process that hosts a
        /// sandboxed Protected View child). Throws <see cref="ArgumentException"/> when no such process is running
        /// and <see cref="Win32Exception"/> when it cannot be queried.
        /// </summary>
        public static uint GetParentProcessId(uint processId)
        {
            if (!OperatingSystem.IsWindows())
            {
                // /proc/<pid>/stat: "pid (comm) state ppid ..."; comm may hold spaces, so read after the last ')'.
                string statPath = $"/proc/{processId}/stat";
                if (!File.Exists(statPath))
                {
                    throw new ArgumentException($"Process with an Id of {processId} is not running.", nameof(processId));
                }
                string stat = File.ReadAllText(statPath);
                string[] fields = stat.Substring(stat.LastIndexOf(')') + 1).Split(' ', StringSplitOptions.RemoveEmptyEntries);
                return uint.Parse(fields[1], CultureInfo.InvariantCulture);
            }

            IntPtr handle = OpenProcess(PROCESS_QUERY_LIMITED_INFORMATION, false, processId);
            if (handle == IntPtr.Zero)
            {
                int error = Marshal.GetLastWin32Error();
                // ERROR_INVALID_PARAMETER: no process with that id.
                if (error == 87)
                {
                    throw new ArgumentException($"Process with an Id of {processId} is not running.", nameof(processId));
                }
                throw new Win32Exception(error);
            }
            try
            {
                var information = new ProcessBasicInformation();
                int status = NtQueryInformationProcess(handle, ProcessBasicInformationClass, ref information,
                    Marshal.SizeOf<ProcessBasicInformation>(), out _);
                if (status != 0)
                {
                    throw new Win32Exception($"NtQueryInformationProcess failed with status 0x{status:X8}.");
                }
                return (uint)information.InheritedFromUniqueProcessId.ToInt64();
            }
            finally
            {
                CloseHandle(handle);
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct ProcessBasicInformation
        {
            public IntPtr ExitStatus;
            public IntPtr PebBaseAddress;
            public IntPtr AffinityMask;
            public IntPtr BasePriority;
            public IntPtr UniqueProcessId;
            public IntPtr InheritedFromUniqueProcessId;
        }

        [DllImport("ntdll.dll")]
        private static extern int NtQueryInformationProcess(IntPtr process, int informationClass,
            ref ProcessBasicInformation information, int informationLength, out int returnLength);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr OpenProcess(int access, bool inheritHandle, uint processId);

        [DllImport("kernel32.dll")]
        private static extern bool CloseHandle(IntPtr handle);
    }
}
