using System.Globalization;
using System.Text.RegularExpressions;
using Lornetec.Dms.Imanage.Adapters;
using Lornetec.Metadata.WebHost;
using Lornetec.Sweeper.Types.Transport;

namespace Lornetec.Sweeper.UI.Shell.Dms
{
    /// <summary>
    /// Maps a <see cref="DmsFileOriginDto"/> (the DMS origin attached to a dropped file) into DMS-specific identifiers.
    /// </summary>
    internal static class DmsOriginParser
    {
        /// <summary>Returns an SDK descriptor when <paramref name="origin"/> is an iManage origin with a numeric DocNum + Library; null otherwise.</summary>
        public static ImanageFileDescriptor? TryGetImanageOrigin(DmsFileOriginDto? origin, string fileName)
        {
            if (origin is null || origin.Dms != EFilesSource.Imanage)
            {
                return null;
            }

            if (string.IsNullOrWhiteSpace(origin.Library))
            {
                return null;
            }

            // NumberStyles.None rejects signs, whitespace and separators: "12345" parses, but "
            // 12" and "-1" do not.
            if (!long.TryParse(origin.DocumentNumber, NumberStyles.None, CultureInfo.InvariantCulture, out var docNum))
            {
                return null;
            }

            long? verNum = null;
            // An empty version stays null. A version that is present but not numeric rejects the
            // whole origin rather than being dropped.
            if (!string.IsNullOrEmpty(origin.VersionNumber))
            {
                if (!long.TryParse(origin.VersionNumber, NumberStyles.None, CultureInfo.InvariantCulture, out var parsed))
                {
                    return null;
                }

                verNum = parsed;
            }

            return ImanageFileDescriptor.FromRestDocument(fileName, origin.Library!, docNum, verNum);
        }

        /// <summary>
        /// Returns the version out of a compound iManage document id (<c>library!{docNum}.{version}</c>).
        /// Returns <see langword="null"/> when <paramref name="documentId"/> carries no version.
        /// </summary>
        public static string? TryGetImanageVersion(string? documentId)
        {
            if (documentId is null)
            {
                return null;
            }

            // For example, "LIB!123.4" yields "4", while "LIB!123" has no version and yields null.
            var match = Regex.Match(documentId, @"^.+![0-9]+\.([0-9]+)$");
            return match.Success ? match.Groups[1].Value : null;
        }

        /// <summary>
        /// Returns the NetDocuments document id when <paramref name="origin"/> is a NetDocuments origin with a non-blank id; null otherwise.
        /// </summary>
        public static string? TryGetNetDocsDocumentId(DmsFileOriginDto? origin)
        {
            if (origin is null || origin.Dms != EFilesSource.NetDocuments)
            {
                return null;
            }

            // A blank id is treated the same as a missing one.
            return string.IsNullOrWhiteSpace(origin.DocumentId) ? null : origin.DocumentId;
        }
    }
}
