using Lornetec.Dms.NetFramework;
using Lornetec.Dms.SharePoint;

namespace Lornetec.Dms.Windows.SharePoint
{
    /// <summary>
    /// The service reference is held for this provider; the constructor rejects null.
    /// </summary>
    public class SharePointDragAndDropProvider : IDragAndDropProvider
    {
        private readonly ISharePointService sharePointService;

        public SharePointDragAndDropProvider(ISharePointService sharePointService)
        {
            this.sharePointService = sharePointService ?? throw new System.ArgumentNullException(nameof(sharePointService));
        }
    }
}
