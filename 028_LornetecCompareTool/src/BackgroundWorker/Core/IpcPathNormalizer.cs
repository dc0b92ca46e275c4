using System;
using System.IO;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.CompareTool.BackgroundWorker.Core
{
    /// <summary>
    /// Normalizes a file path received over IPC. It removes one layer of URL escaping,
    /// or two where the value is still escaped, and leaves web URLs as they are.
    /// It turns an escaped <c>%2B</c> back into <c>+</c>. A path whose <c>+</c> characters
    /// stand for spaces is chosen only when that file exists and the literal one doesn't.
    /// </summary>
    internal static class IpcPathNormalizer
    {
        public static string Normalize(string? s, bool probeNetworkPaths = false)
        {
            // Null and empty input come back unchanged, so callers can pass a missing query value
            // straight through and test for null afterwards.
            if (string.IsNullOrEmpty(s))
            {
                return s;
            }

            // After the first unescape, a literal "%2B" is re-escaped to "%252B" so the second
            // unescape leaves it as "%2B" rather than "+"; e.g. "a%252Bb" becomes "a%2Bb", then
            // stays "a%2Bb".
            var raw = Uri.UnescapeDataString(s).Replace("%2B", "%252B", StringComparison.OrdinalIgnoreCase);
            // A second unescape runs only when "%" plus two hex digits remain, which covers values
            // that were escaped twice.
            var ipc = LooksEscaped(raw) ? Uri.UnescapeDataString(raw) : raw;

            // http and https URLs are returned before any "+" or "%2B" handling, so their query
            // text keeps its escaping.
            if (IsWebUrl(ipc))
            {
                return ipc;
            }

            var path = AddOriginalFileName(ipc);

            // Network paths are not probed on disk unless asked to.
            if (!probeNetworkPaths && NetworkPath.IsNetworkPath(path))
            {
                return path;
            }

            // This variant reads every "+" as a space; the two replace steps run in this order so
            // that a restored "%2B" still turns into a "+" and not a space.
            var kept = AddOriginalFileName(ipc.Replace('+', ' '));

            // The space variant wins only when it differs from the literal path, the literal file
            // is missing and the space file exists; in every other case the literal path is kept.
            return kept != path && !File.Exists(path) && File.Exists(kept)
                ? kept
                : path;
        }

        private static string AddOriginalFileName(string a) => a.Replace("%2B", "+", StringComparison.OrdinalIgnoreCase);

        private static bool IsWebUrl(string a) =>
            Uri.TryCreate(a, UriKind.Absolute, out var uri) &&
            (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);

        // True when the string still holds a "%" followed by two hex digits.
        private static bool LooksEscaped(string s)
        {
            // The bound i + 2 < Length means a "%" among the last two characters never counts.
            for (var i = 0; i + 2 < s.Length; i++)
            {
                if (s[i] == '%' && Uri.IsHexDigit(s[i + 1]) && Uri.IsHexDigit(s[i + 2]))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
