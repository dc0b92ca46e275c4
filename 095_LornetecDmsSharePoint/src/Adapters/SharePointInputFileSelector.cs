/*
 * Lets the user pick input documents from SharePoint and returns the chosen file descriptors.
 * SelectFiles blocks on its async work through AsyncHelpers.RunSync, so it first runs the shared
 * SharePoint sign-in gate and then opens the file manager in select mode with SharePoint as its
 * only provider. A cancelled sign-in gives an empty result and a failed one throws. When every
 * pick belongs to the same document, the picks come back ordered by version; otherwise the file
 * manager's order is kept.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Culture;
using Lornetec.Dms;
using Lornetec.FileManager;
using Lornetec.Utilities.NetStandard;
using Lornetec.Dms.SharePoint;

namespace Lornetec.Dms.SharePoint.Adapters
{
    public class SharePointInputFileSelector : IInputFileSelector<SharePointFileDescriptor>
    {
        private readonly IFileManagerWindowLauncher _launcher;
        private readonly IFileManagerFileProvider _spfileProvider;
        private readonly IFileManagerConfigProvider _configProvider;
        private readonly ISharePointService _sharePointService;

        public SharePointInputFileSelector(
            IFileManagerWindowLauncher launcher,
            IFileManagerFileProvider spfileProvider,
            IFileManagerConfigProvider configProvider,
            ISharePointService sharePointService)
        {
            _launcher = launcher;
            _spfileProvider = spfileProvider;
            _configProvider = configProvider;
            _sharePointService = sharePointService;
        }

        public IEnumerable<SharePointFileDescriptor> SelectFiles()
        {
            return AsyncHelpers.RunSync(async () =>
            {
                // Passing false runs the sign-in as an interactive, non-background request.
                var preAuth = await SharePointPreAuth
                    .EnsureAuthenticatedAsync(_sharePointService, false)
                    .ConfigureAwait(false);

                // A cancelled sign-in is not an error. The caller simply receives no files.
                if (preAuth.Status == SharePointPreAuthStatus.Cancelled)
                    return Enumerable.Empty<SharePointFileDescriptor>();

                if (preAuth.Status == SharePointPreAuthStatus.Failed)
                    throw new InvalidOperationException(
                        "SharePoint sign-in failed: " + (preAuth.ErrorMessage ?? "unknown error"));

                // The window opens at the provider's last location and accepts only the extensions
                // the config provider lists as supported inputs.
                var config = new FileManagerConfig
                {
                    DefaultProviderId = "sharepoint",
                    DefaultLocation = _spfileProvider.GetLastLocation(),
                    Providers = new List<IProviderDetails>
                    {
                        new ProviderDetails("sharepoint", Export.Exporter_SharePoint_Label, "")
                    },
                    Mode = EFileManagerMode.Select,
                    AcceptedExtensions = _configProvider.SupportedInputExtensions.ToList(),
                    HideMinorVersionsByDefault = _configProvider.HideMinorVersionsByDefault,
                    Locale = _configProvider.Locale
                };

                var result = await _launcher.LaunchAsync(config, true);

                // File manager returns SharePoint-specific file descriptors from the provider
                var selected = result.OfType<SharePointFileDescriptor>().ToList();

                // Only sort versions when one document is selected; otherwise the file manager's
                // selection order is preserved.
                var distinctDocumentCount = selected.Select(d => d.DocumentId).Distinct().Count();
                // If two versions of one document are picked, the count is 1 and they are ordered
                // by VersionComparer. If nothing is picked, the count is 0 and the empty list is
                // returned as is.
                if (distinctDocumentCount == 1)
                {
                    // OrderBy is deferred, so the sort runs only when the caller enumerates the
                    // result.
                    return selected
                        .OrderBy(d => d.Version, SharePointFileVersionsProvider.VersionComparer);
                }

                return selected;
            });
        }
    }
}
