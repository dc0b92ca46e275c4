using Lornetec.Utilities.NetStandard.Extensions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.TestUtilities
{
    /// <summary>
    /// Replicates the triggering logic from <see cref="Lornetec.FileFormat.BatchProcessor"/> in
    /// RedlinesService.Client.
    /// 
    /// This BatchProcessor creates a temporary file that triggers opening the two compared files in
    /// the side-by-side viewer.
    /// </summary>
    public static class ComparisonLaunchUtilities
    {
        /// <summary>
        /// Writes a small HTML page that redirects to the side-by-side URL and closes itself after
        /// 2000 ms, then returns a file URI to that page. The returned string ends with a newline.
        /// </summary>
        public static string BuildSideBySideLaunchLink(FilePath originalFilePath, FilePath modifiedFilePath, bool launchImmediately = false, bool? hideChanges = false, FilePath scriptPath = null)
        {
            string sideBySideUrl = BuildSideBySideUrlForDocuments(originalFilePath, modifiedFilePath, launchImmediately, hideChanges).ToString();

            if (scriptPath == null)
            {
                // With no script path given, the page takes the modified file's name with the
                // LORNETEC extension, so two calls for the same modified file write to the same
                // temp name.
                scriptPath = TempFileFactory.Default.FromFileName(modifiedFilePath.WithExtension(FileExtension.LORNETEC).Name).FilePath;
            }

            File.WriteAllText(scriptPath, "<html>\r\n" +
                                          "    <script>\r\n" +
                                          "        window.location.href=\"" + sideBySideUrl + "\";\r\n" +
                                          "        setTimeout(window.close, " + TimeSpan.FromSeconds(2).TotalMilliseconds + ");\r\n" +
                                          "    </script>\r\n" +
                                          "</html>");

            // Three slashes plus a POSIX path give an absolute file URI; spaces and other unsafe
            // path characters are percent-encoded so the link stays one token.
            var fileUri = "file:///" + HttpUtility.UrlPathEncode(scriptPath.AsPosix()) + "\n";
            return fileUri;
        }

        /// <summary>
        /// The paths are path-encoded here, and the query string built from them may encode them
        /// again; the viewer side has to undo whatever encoding actually reaches it.
        /// </summary>
        private static Uri BuildSideBySideUrlForDocuments(FilePath fileOldPath, FilePath fileNewPath, bool launchImmediately = false, bool? hideChanges = false)
        {
            var queryParams = new Dictionary<string, string>
            {
                { "run", "lornetec" },
                { "old", HttpUtility.UrlPathEncode(fileOldPath.AsPosix()) },
                { "new", HttpUtility.UrlPathEncode(fileNewPath.AsPosix()) },
                { "launch", launchImmediately.ToString() },
                { "hideChanges", hideChanges.ToString() }
            };
            var builder = new UriBuilder
            {
                Scheme = "lornetec",
                Host = "compare",
                Query = queryParams.ToHttpQueryString()
            };

            return builder.Uri;
        }
    }
}
