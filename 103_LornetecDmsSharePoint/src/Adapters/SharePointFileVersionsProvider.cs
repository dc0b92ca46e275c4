/*
 * Fetches a SharePoint file's version list and returns it newest-first. The asynchronous service
 * call is waited on synchronously, and its outcome is mapped three ways. Thrown errors and failure
 * responses both become InputFileException. A success holding descriptors is sorted by
 * FileVersionId with VersionComparer. Any other response type raises InvalidOperationException.
 */
using Lornetec.Dms.InputFile;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lornetec.Dms.SharePoint.Adapters
{
    /// <summary>
    /// SharePoint versions provider backed by the SharePoint service's version query.
    /// </summary>
    public class SharePointFileVersionsProvider : IDmsInputFileVersionsProvider<SharePointFileDescriptor>
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(SharePointFileVersionsProvider));

        // Sorts dotted version IDs issued by SharePoint.
        public static readonly DottedVersionComparer VersionComparer = new DottedVersionComparer();

        private readonly ISharePointService _sharePointService;

        public SharePointFileVersionsProvider(ISharePointService sharePointService)
        {
            _sharePointService = sharePointService;
        }

        #region IDmsInputFileVersionsProvider<SharePointFileDescriptor> Members
        public IEnumerable<SharePointFileDescriptor> GetVersionsDescending(SharePointFileDescriptor inputFile)
        {
            ISharePointResponse response;
            try
            {
                response = _sharePointService.GetVersionInfo(inputFile).ConfigureAwait(false).GetAwaiter().GetResult();
            }
            catch (Exception e)
            {
                // The full exception is logged, but the rethrown InputFileException carries only
                // its message text, with the original kept as the inner exception.
                log.Warn($"Failed to get SharePoint versions for {inputFile}: {e.Message}", e);
                throw new InputFileException("Failed to get SharePoint versions: " + e.Message, e);
            }

            if (response is SharePointFailure failure)
            {
                log.Warn($"SharePoint versions request failed for {inputFile}: {failure.ErrorMessage}");
                throw new InputFileException(failure.ErrorMessage);
            }
            if (response is SharePointSuccess<IEnumerable<SharePointFileDescriptor>> success)
            {
                // ToList runs the sort once here, so callers that enumerate the result more than
                // once do not repeat it. A descriptor whose FileVersionId is null reaches the
                // comparer as a null key.
                return success.Result.OrderByDescending(v => v.FileVersionId, VersionComparer).ToList();
            }
            // The message names the unexpected response's type, or says "null" when the service
            // returned no response at all.
            throw new InvalidOperationException("Unexpected SharePoint response type: " + (response?.GetType().FullName ?? "null"));
        }
        #endregion
    }
}
