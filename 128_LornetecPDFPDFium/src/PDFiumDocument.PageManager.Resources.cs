using Lornetec.Utilities.NetStandard.Concurrency;
using Lornetec.Utilities.NetStandard.Disposable;

namespace Lornetec.PDF.PDFium
{
    public partial class PDFiumDocument : LockableDisposableBase
    {
        /// <summary>
        /// The lock of a page that other code may take: its content, held while a save commits
        /// the page's pending changes.
        /// </summary>
        private class PublicPageResources : ResourceManager
        {
            public PublicPageResources(PageManagerCollection.PageCollectionResources pageCollectionResources)
                : base(pageCollectionResources)
            {
                Content = RegisterResource();
            }

            public Resource Content { get; }
        }

        /// <summary>
        /// The page manager's own locks, one per cached page property, plus the page objects and the
        /// page content.
        /// </summary>
        private class DynamicPageResources : ResourceManager
        {
            public DynamicPageResources(PublicPageResources publicPageResources)
                : base(publicPageResources)
            {
                RotationAccess = RegisterResource();
                MediaBoxAccess = RegisterResource();
                CropBoxAccess = RegisterResource();
                PageObjectsAccess = RegisterResource();
                ContentAccess = publicPageResources.Content;
            }

            public Resource RotationAccess { get; }
            public Resource MediaBoxAccess { get; }
            public Resource CropBoxAccess { get; }
            public Resource PageObjectsAccess { get; }
            public Resource ContentAccess { get; }
        }
    }
}
