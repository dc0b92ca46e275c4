using System;

namespace Lornetec.Utilities.NetFramework
{
    public static partial class Utils
    {
        private const string LongPathPrefix = @"\\?\";
        private const string LongUncPathPrefix = @"\\?\UNC\";

        /// <summary>
        /// Removes the Windows long-path prefix: <c>\\?\C:\dir</c> gives <c>C:\dir</c> and <c>\\?\UNC\server\share</c>
        /// gives <c>\\server\share</c>. Paths without the prefix are returned unchanged.
        /// </summary>
        public static string StripWindowsLongPathPrefix(string path)
        {
            if (path.StartsWith(LongUncPathPrefix, StringComparison.OrdinalIgnoreCase))
            {
                return @"\\" + path.Substring(LongUncPathPrefix.Length);
            }

            return path.StartsWith(LongPathPrefix, StringComparison.Ordinal)
                ? path.Substring(LongPathPrefix.Length)
                : path;
        }
    }
}
