using System;
using System.Collections.Generic;
using System.Linq;

namespace Lornetec.Utilities.NetStandard.Files
{
    /// <summary>Recognises UNC paths (<c>\\server\share\...</c>) and drive paths (<c>C:\...</c>).</summary>
    public static class NetworkPath
    {
        private static readonly char[] Separators = { '\\', '/' };

        /// <summary>True for <c>\\server\...</c> or <c>//server/...</c> with a non-empty server name.</summary>
        public static bool IsNetworkPath(string path)
        {
            if (path == null || path.Length < 3) { return false; }
            return (path.StartsWith(@"\\", StringComparison.Ordinal) || path.StartsWith("//", StringComparison.Ordinal))
                   && Array.IndexOf(Separators, path[2]) < 0;
        }

        /// <summary>True for a drive-letter path such as <c>C:\dir</c> or <c>d:/file</c>.</summary>
        public static bool IsDrivePath(string path)
        {
            return path != null
                   && path.Length >= 3
                   && char.IsLetter(path[0])
                   && path[1] == ':'
                   && Array.IndexOf(Separators, path[2]) >= 0;
        }

        /// <summary>The server name of a network path ("\\srv\share\a.docx" gives "srv"), or null for other paths.</summary>
        public static string ServerOf(string path)
        {
            if (!IsNetworkPath(path)) { return null; }
            var rest = path.Substring(2);
            var end = rest.IndexOfAny(Separators);
            return end < 0 ? rest : rest.Substring(0, end);
        }

        /// <summary>The distinct servers (case-insensitive, first spelling kept) of the network paths among <paramref name="paths"/>.</summary>
        public static IReadOnlyCollection<string> ServersOf(IEnumerable<string> paths)
        {
            return paths.Where(IsNetworkPath)
                .Select(ServerOf)
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();
        }
    }
}
