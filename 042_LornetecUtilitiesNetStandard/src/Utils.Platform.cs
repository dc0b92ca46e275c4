using System.Runtime.InteropServices;

namespace Lornetec.Utilities.NetStandard
{
    public static partial class Utils
    {
        /// <summary>True on Windows.</summary>
        public static bool IsPlatformWindows => RuntimeInformation.IsOSPlatform(OSPlatform.Windows);

        /// <summary>True on Linux, macOS and the other Unix-like systems.</summary>
        public static bool IsPlatformUnix =>
            RuntimeInformation.IsOSPlatform(OSPlatform.Linux)
            || RuntimeInformation.IsOSPlatform(OSPlatform.OSX)
            || RuntimeInformation.IsOSPlatform(OSPlatform.FreeBSD);

        /// <summary>True on .NET Core / .NET 5 and later, false on .NET Framework.</summary>
        public static bool IsNetCore => !RuntimeInformation.FrameworkDescription.StartsWith(".NET Framework");
    }
}
