/*
 * Lets the user pick SharePoint documents to open. It first checks that a Graph client can be
 * obtained and authorizes if not, then opens the file manager in open-file mode on the single
 * SharePoint provider at the last used location. It returns the chosen descriptors, sorted by
 * version when they all belong to one document. The async work is run synchronously, so callers
 * receive a plain sequence.
 */
using System.Collections.Generic;
using System.Linq;
using ElraVan.WebHost;
using ElraVan.WebHost.FileManager;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Comparers;
using Lornetec.Utilities.NetStandard.Extensions;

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
            // RunSync blocks the caller until the whole async lambda finishes, so SelectFiles
            // stays a synchronous method.
            return AsyncHelpers.RunSync(async () =>
            {
                // Ensure authentication before opening file manager
                using var graphClient = await _sharePointService.GetGraphClient(false, false);
                // A null client means no usable session. Authorize is then called with false, the
                // same flag the exporter passes for a non-background job, and a failed result
                // returns an empty sequence without opening any window.
                if (graphClient == null)
                {
                    var authResult = await _sharePointService.Authorize(false);
                    if (!authResult.Succeeded)
                        return Enumerable.Empty<SharePointFileDescriptor>();
                }

                // Only document extensions from the shared supported list can be picked, and the
                // minor-version filter follows the configured default.
                var fileManagerConfig = new FileManagerConfig(showLeadLogo: true)
                {
                    DefaultProviderId = "sharepoint",
                    DefaultLocation = _spfileProvider.GetLastLocation(),
                    Providers = new List<IProviderDetails>
                    {
                        new ProviderDetails("sharepoint",
                            "SharePoint",
                            "")
                    },
                    Mode = EFileManagerMode.openFile,
                    AcceptedExtensions = FileExtensions.SupportedDocumentExtensions.ToList(),
                    HideMinorVersionsByDefault = _configProvider.HideMinorVersionsByDefault
                };

                var result = await _launcher.LaunchAsync(fileManagerConfig, true);
                // Cast is lazy, so an item that is not a SharePointFileDescriptor throws
                // InvalidCastException only when the sequence is enumerated below or by the
                // caller.
                var retVal = result.Cast<SharePointFileDescriptor>();

                // When several picked items share one DocumentId, such as three versions of the
                // same document, they are ordered by Version. An empty selection gives a distinct
                // count of 0, and mixed documents give more than 1; both are returned in launcher
                // order.
                if (retVal.Select(d => d.DocumentId).Distinct().Count() == 1)
                    return retVal.OrderBy(d => d.Version, new SemiNumericComparer());

                return retVal;
            });
        }
    }
}
