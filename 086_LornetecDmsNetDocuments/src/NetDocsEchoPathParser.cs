/*
 * Splits a local file path into the name, NetDocs document id and optional version encoded in its
 * filename. Only the filename part is matched, so the directory does not matter. Any failure
 * returns false and leaves info at default rather than throwing.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using Lornetec.Utilities.NetStandard.Files;
using log4net;

namespace Lornetec.Dms.NetDocuments;

// Parses Echo's NetDocuments filename pattern (filename only, no directory prefix):
// "<name> <ID>[ v.<ver>].<ext>", e.g. "foo 2ABA-F2RX-6TA7 v.1.docx".
internal static class NetDocsEchoPathParser
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(NetDocsEchoPathParser));

    // NetDocs ID format: 4 alphanumerics, hyphen, 4, hyphen, 4. Either case is accepted.
    private static readonly Regex PATTERN = new Regex(
        @"^(?<name>\S.*?)\s+(?<id>[0-9A-Za-z]{4}-[0-9A-Za-z]{4}-[0-9A-Za-z]{4})(?:\s+v\.(?<ver>\d+(?:\.\d+)?))?(?<ext>\.[^.\\/]+)$",
        RegexOptions.Compiled | RegexOptions.CultureInvariant);

    internal static bool TryParse(FilePath localPath, out NetDocsEchoPathInfo info)
    {
        info = default;
        try
        {
            // The cast to string and FileName.Parse below can throw; the catch turns that into a
            // false return.
            string? filename = Path.GetFileName((string)localPath);
            if (string.IsNullOrEmpty(filename)) return false;

            var match = PATTERN.Match(filename);
            if (!match.Success)
            {
                Log.Debug($"Echo path filename did not match expected pattern: {filename}");
                return false;
            }

            // The id and version are removed from the name: for "foo 2ABA-F2RX-6TA7 v.1.docx",
            // name "foo" plus ext ".docx" gives "foo.docx", with id "2ABA-F2RX-6TA7" and version
            // "1".
            string fileNameWithExt = match.Groups["name"].Value + match.Groups["ext"].Value;
            string documentId = match.Groups["id"].Value;
            // Without a " v.N" part the group does not succeed, so the version label is null
            // rather than empty.
            string? versionLabel = match.Groups["ver"].Success ? match.Groups["ver"].Value : null;

            info = new NetDocsEchoPathInfo(
                FileName: FileName.Parse(fileNameWithExt),
                DocumentId: documentId,
                VersionLabel: versionLabel);
            return true;
        }
        catch (Exception e)
        {
            Log.Warn($"Failed to parse NetDocs Echo path {localPath}", e);
            return false;
        }
    }
}
