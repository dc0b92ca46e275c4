/*
 * Reads the command line another process was started with. Outside Windows it reads the
 * NUL-separated arguments from /proc. On Windows it opens the process with limited query rights
 * and calls NtQueryInformationProcess once with no buffer to learn the size it needs. It then
 * allocates that many bytes, calls again, and reads the string out of the result. The handle and
 * the buffer are released in finally blocks, even when a call throws.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace Lornetec.Utilities.NetFramework.Extensions
{
    public static class ProcessExtensions
    {
        private const int ProcessCommandLineInformation = 60;
        private const int PROCESS_QUERY_LIMITED_INFORMATION = 0x1000;
        private const int STATUS_INFO_LENGTH_MISMATCH = unchecked((int)0xC0000004);

        [DllImport("ntdll.dll")]
        private static extern int NtQueryInformationProcess(IntPtr process, int informationClass, IntPtr information, int informationLength, out int returnLength);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr OpenProcess(int access, bool inheritHandle, int processId);

        [DllImport("kernel32.dll")]
        private static extern bool CloseHandle(IntPtr handle);

        /// <summary>
        /// The full command line the process was started with, program path included. Throws
        /// <see cref="Win32Exception"/> when the process cannot be queried (gone, or denied).
        /// </summary>
        public static string GetCommandLine(this Process process)
        {
            if (!OperatingSystem.IsWindows())
            {
                // /proc keeps the arguments separated by NUL characters.
                return File.ReadAllText($"/proc/{process.Id}/cmdline").TrimEnd('\0').Replace('\0', ' ');
            }

            IntPtr handle = OpenProcess(PROCESS_QUERY_LIMITED_INFORMATION, false, process.Id);
            if (handle == IntPtr.Zero)
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }

            try
            {
                // The first call passes no buffer, so the expected reply is a length mismatch,
                // with the needed size written into length. Any other non-zero status is a real
                // failure.
                int status = NtQueryInformationProcess(handle, ProcessCommandLineInformation, IntPtr.Zero, 0, out int length);
                if (status != STATUS_INFO_LENGTH_MISMATCH && status != 0)
                {
                    throw new Win32Exception($"NtQueryInformationProcess failed with status 0x{status:X8}.");
                }

                IntPtr buffer = Marshal.AllocHGlobal(length);
                try
                {
                    status = NtQueryInformationProcess(handle, ProcessCommandLineInformation, buffer, length, out _);
                    if (status != 0)
                    {
                        throw new Win32Exception($"NtQueryInformationProcess failed with status 0x{status:X8}.");
                    }

                    // The buffer starts with a UNICODE_STRING: byte length, capacity, pointer to
                    // the characters (which lie further on in the same buffer).
                    ushort byteLength = (ushort)Marshal.ReadInt16(buffer);
                    // The pointer field follows the two 16-bit length fields, padded to pointer
                    // alignment. It therefore sits at offset IntPtr.Size: 4 in a 32-bit process, 8
                    // in a 64-bit one.
                    IntPtr text = Marshal.ReadIntPtr(buffer, IntPtr.Size);
                    // byteLength counts UTF-16 bytes and excludes any terminator, so it is halved
                    // to get characters: 58 bytes give 29 characters.
                    return Marshal.PtrToStringUni(text, byteLength / 2);
                }
                finally
                {
                    Marshal.FreeHGlobal(buffer);
                }
            }
            finally
            {
                CloseHandle(handle);
            }
        }
    }
}
