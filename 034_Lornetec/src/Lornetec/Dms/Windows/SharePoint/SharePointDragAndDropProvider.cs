/*
 * Adapts SharePoint drop handling to the drag-and-drop provider interface: TryCreate passes the
 * dropped data to SharePointDragAndDropHelper with the service's two resolve methods, so the
 * helper picks the browser format and the service turns URLs or list/item pairs into input files.
 */
using System.Collections.Generic;
using Lornetec.Dms.InputFile;
using Lornetec.Dms.NetFramework;
using Lornetec.Dms.SharePoint;

namespace Lornetec.Dms.Windows.SharePoint
{
    public class SharePointDragAndDropProvider : IDragAndDropProvider
    {
        private readonly ISharePointService sharePointService;

        public SharePointDragAndDropProvider(ISharePointService sharePointService)
        {
            // Rejecting a null service here means the method groups bound in TryCreate always have
            // a target.
            this.sharePointService = sharePointService ?? throw new System.ArgumentNullException(nameof(sharePointService));
        }

        /// <summary>
        /// Dropped SharePoint links become input files; the URL parsing is the helper's, the
        /// resolution the service's.
        /// </summary>
        public bool TryCreate(System.Windows.IDataObject dataObject, out IList<IInputFile>? inputFiles)
        {
            return SharePointDragAndDropHelper.TryCreate(dataObject, out inputFiles,
                this.sharePointService.ResolveSharepointUrl,
                this.sharePointService.ResolveFromListUrlAndItemId);
        }
    }
}
