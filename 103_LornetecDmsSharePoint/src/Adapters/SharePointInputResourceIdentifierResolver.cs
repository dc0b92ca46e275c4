/*
 * Turns a resource identifier of the form written by SharePointFileDescriptor.ResourcePath back
 * into a descriptor. The text after the first colon is parsed as a query string, and the file name
 * is required. A locator is built from the drive ids, or else from a URL. A version pin missing
 * from the query is recovered from a _vti_history URL. Parse problems are logged and yield null
 * instead of throwing.
 */
using Lornetec.Dms.InputFile;
using Lornetec.Utilities.NetStandard.Files;
using log4net;
using System;
using System.Reflection;
using System.Web;

namespace Lornetec.Dms.SharePoint.Adapters
{
    public class SharePointInputResourceIdentifierResolver : IInputResourceIdentifierResolver
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public FileSource Source => FileSource.SharePoint;

        public bool CanHandle(string resourceIdentifier)
        {
            // Matches the lower-cased source prefix that ResourcePath writes, "sharepoint:",
            // ignoring case.
            return resourceIdentifier.StartsWith(FileSource.SharePoint.ToString().ToLowerInvariant() + ":", StringComparison.OrdinalIgnoreCase);
        }

        public IInputFile Resolve(string resourceIdentifier)
        {
            if (string.IsNullOrEmpty(resourceIdentifier)) return null;

            try
            {
                // Only the first colon is the separator; any later colons belong to the query
                // text.
                var separatorIndex = resourceIdentifier.IndexOf(':');
                if (separatorIndex < 0) return null;
                var query = HttpUtility.ParseQueryString(resourceIdentifier.Substring(separatorIndex + 1));

                string fileName = query["fileName"];
                // Throwing here lands in the catch below, so a missing name ends as a logged null
                // rather than an exception for the caller.
                if (string.IsNullOrEmpty(fileName)) throw new SharePointServiceException("File Name is missing from SharePoint ResourceIdentifier", null);

                string driveId = query["driveId"];
                string driveItemId = query["driveItemId"];
                string url = query["url"];
                string fileVersionId = query["fileVersionId"];
                string owningHomeAccountId = query["owningHomeAccountId"];

                // A _vti_history/{version}/{file} URL carries the version pin only in its path.
                // Recover it when fileVersionId isn't already explicit on the ResourcePath.
                if (!string.IsNullOrEmpty(url) && string.IsNullOrEmpty(fileVersionId))
                {
                    string recovered = TryExtractVersionFromVtiHistoryUrl(url);
                    if (recovered != null)
                    {
                        fileVersionId = recovered;
                        log.Info("Recovered version pin " + recovered + " from _vti_history URL on round-trip");
                    }
                }

                ISharePointFileLocator locator = null;
                // Drive ids take precedence, so a URL alongside both ids is ignored. A driveId
                // without a driveItemId falls back to the URL.
                if (driveId != null && driveItemId != null)
                {
                    locator = new DriveLocator(driveId, driveItemId);
                }
                if (locator == null && url != null)
                {
                    locator = new UrlLocator(url);
                }
                if (locator == null) throw new SharePointServiceException("Unable to create a valid SharePoint file locator", null);

                // Modified date, modifier and link are not in the resource path, so they stay
                // null. An empty account id becomes null, matching ResourcePath, which omits it
                // when empty.
                return new SharePointFileDescriptor(
                    FileName.Parse(fileName),
                    locator,
                    fileVersionId,
                    null,
                    null,
                    null,
                    string.IsNullOrEmpty(owningHomeAccountId) ? null : owningHomeAccountId);
            }
            catch (Exception e) when (e is SharePointServiceException || e is FormatException || e is ArgumentException)
            {
                // Only the three filtered exception types are turned into null; any other
                // exception propagates to the caller.
                log.Warn("Could not parse SharePoint ResourceIdentifier: " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Thin wrapper over <see cref="Lornetec.Dms.SharePoint.Resolution.VtiHistoryUrl"/>.
        /// </summary>
        internal static string TryExtractVersionFromVtiHistoryUrl(string url)
        {
            return Lornetec.Dms.SharePoint.Resolution.VtiHistoryUrl.TryExtractVersionLabel(url);
        }
    }
}
