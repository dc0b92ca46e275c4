/*
 * Recognises resource identifiers that start with "renvobex:" and turns them back into file
 * descriptors. This reverses the encoding produced by the descriptor's ResourcePath.
 */
using System;
using Lornetec.Utilities.NetStandard.Text;
using log4net;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.Dms.Renvobex {
    public class RenvobexInputResourceIdentifierResolver : IInputResourceIdentifierResolver {

        const string SourceKeyword = "renvobex";

        private static readonly ILog Log = LogManager.GetLogger(typeof(RenvobexInputResourceIdentifierResolver));

        public FileSource Source => FileSource.Renvobex;

        public bool CanHandle(string resourceIdentifier) {
            // The prefix check includes the colon and ignores case, so "RENVOBEX:..." is accepted
            // but "renvobexfile" is not.
            return resourceIdentifier.StartsWith(
                $"{SourceKeyword}:", StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Parses the form renvobex:fileName:url:siteUrl:version. A colon in the version would change
        /// the part count and cause the identifier to be rejected.
        /// </summary>
        public InputFile.IInputFile Resolve(string resourceIdentifier) {
            string[] parts = resourceIdentifier.Split(':');

            // The descriptor lowercases the source name when writing it, and this comparison
            // ignores case, so either spelling matches.
            if (!parts[0].EqualIgnoringCase(Source.ToString())) {
                return null;
            }

            // renvobex:fileName:url:siteUrl:version
            if (parts.Length != 5) {
                Log.Warn($"Invalid ResourceIdentifier: {LinkRedaction.ForLog(resourceIdentifier)}");
                return null;
            }

            // Parts 1 to 3 are Base64-encoded UTF-8 text. Malformed Base64 makes
            // Convert.FromBase64String throw a FormatException, which is not caught here.
            FileName fileName = FileName.Parse(System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(parts[1])));
            string url = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(parts[2]));
            string siteUrl = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(parts[3]));
            string version = parts[4];

            // Only the fields carried in the identifier are restored, so the comment, modified
            // date and modified-by fields are null on the result.
            return new RenvobexFileDescriptor(url, siteUrl, fileName, version);
        }
    }
}
