using System.Collections.Generic;
using System.Linq;
using Lornetec.PDF.Common.Primitives;
using Lornetec.Utilities.NetStandard.Concurrency;
using Lornetec.Utilities.NetStandard.Disposable;

namespace Lornetec.PDF.PDFium
{
    public partial class PDFiumDocument : LockableDisposableBase
    {
        private PageManagerCollection pageManagerCollection;
        private OutlineAccess outlineManager;

        /// <summary>The page managers of this document, created on first use.</summary>
        private PageManagerCollection PageManagers =>
            pageManagerCollection ?? (pageManagerCollection = new PageManagerCollection(this));

        private OutlineAccess OutlineManager =>
            outlineManager ?? (outlineManager = new OutlineAccess(this));

        /// <summary>
        /// Document-level page operations used by PDFiumDocument itself (blank pages, saving).
        /// </summary>
        private class PdfPagesManager
        {
            private readonly PDFiumDocument document;

            public PdfPagesManager(PDFiumDocument document)
            {
                this.document = document;
            }

            public void InsertBlankPageAtEnd(Size pageSize)
            {
                document.PageManagers.InsertBlankPageAt(document.PageManagers.Count, pageSize);
            }

            /// <summary>Only the pages whose managers have been created; no page gets loaded.</summary>
            public IEnumerable<LoadedPage> GetLoadedPages()
            {
                return document.PageManagers.GetLoadedPageManagers().Select(pageManager => new LoadedPage(pageManager));
            }
        }

        /// <summary>
        /// A page already loaded from the native document: its content lock and the generation of
        /// pending content changes before a save.
        /// </summary>
        private class LoadedPage
        {
            private readonly PageManager pageManager;

            public LoadedPage(PageManager pageManager)
            {
                this.pageManager = pageManager;
            }

            public ResourceManager.Resource Lock => pageManager.GetPublicPageResources().Content;

            public void CommitChanges()
            {
                pageManager.GenerateContent();
            }
        }

        /// <summary>Bookmarks of the document's outline, grouped by page.</summary>
        private class OutlineAccess
        {
            private readonly PDFiumDocument document;
            private PerPageBookmarkAccess bookmarks;

            public OutlineAccess(PDFiumDocument document)
            {
                this.document = document;
            }

            public IReadOnlyList<Bookmark> GetBookmarksForPage(int pageIndex)
            {
                return (bookmarks ?? (bookmarks = new PerPageBookmarkAccess(document.handle, document)))[pageIndex];
            }
        }
    }
}
