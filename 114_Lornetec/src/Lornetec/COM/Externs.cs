/*
 * Declares the kernel32 functions used to load and free a native library and to look up an export
 * in it.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Lornetec.COM;

public static class Externs {
    /// <summary>
    /// Export names are ANSI strings, so the name is marshalled as LPStr; best-fit mapping is off
    /// so unmappable characters are not silently replaced.
    /// </summary>
    [DllImport("kernel32.dll", CharSet = CharSet.Ansi, BestFitMapping = false)]
    internal static extern IntPtr GetProcAddress(IntPtr hModule, [MarshalAs(UnmanagedType.LPStr)] string lpProcName);

    [DllImport("kernel32.dll")]
    internal static extern bool FreeLibrary(IntPtr hModule);

    /// <summary>
    /// CharSet.Auto selects the wide-character LoadLibraryW on current Windows.
    /// </summary>
    [DllImport("kernel32.dll", CharSet = CharSet.Auto, BestFitMapping = false)]
    internal static extern IntPtr LoadLibrary([MarshalAs(UnmanagedType.LPTStr)] string libraryName);

    // ReSharper disable once InconsistentNaming
    [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    internal static extern IntPtr LoadLibraryW(string libraryName);
}
