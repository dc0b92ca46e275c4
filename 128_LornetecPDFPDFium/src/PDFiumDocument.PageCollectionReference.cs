/*
 * Implements a document's public page list on top of its page managers: count and indexing wrap
 * the manager at each position, every Add appends by inserting at Count, and inserts go through
 * the page-manager collection, which creates a blank page or copies pages from a source document
 * by index. PDFium failures become UnknownErrorException for blank pages and
 * ContentUnreadableException for copies.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.PDF.Common.Primitives;
using Lornetec.Utilities.NetStandard.Disposable;

namespace Lornetec.PDF.PDFium
{
    public partial class PDFiumDocument : LockableDisposableBase
    {
        /// <summary>
        /// The public page list of a document, over its page managers. Pages taken from other
        /// documents are imported; a page of this document is copied through a saved copy of it.
        /// </summary>
        private partial class PageCollectionReference
        {
            private readonly PDFiumDocument document;

            public PageCollectionReference(PDFiumDocument document)
            {
                this.document = document;
            }

            public override int Count => document.PageManagers.Count;

            /// <summary>
            /// Each read builds a new PageImpl, so two reads of one index return different wrappers
            /// over the same manager.
            /// </summary>
            public override Page this[int pageIndex] => new PageImpl(document.PageManagers[pageIndex]);

            public override AddedPageInformation Add(Size newPageSize) => InsertAt(Count, newPageSize);

            public override AddedPageInformation Add(Page pageToCopy) => InsertAt(Count, pageToCopy);

            public override IEnumerable<AddedPageInformation> Add(IEnumerable<Page> pagesToCopy) => InsertAt(Count, pagesToCopy);

            public override IEnumerable<AddedPageInformation> Add(PDFiumDocument documentToCopy) => InsertAt(Count, documentToCopy);

            public override AddedPageInformation InsertAt(int pageIndex, Size newPageSize)
            {
                try
                {
                    return new AddedPageInformationImpl(document.PageManagers.InsertBlankPageAt(pageIndex, newPageSize));
                }
                catch (PDFiumMethodFailedException ex)
                {
                    throw new UnknownErrorException(ex);
                }
            }

            public override AddedPageInformation InsertAt(int pageIndex, Page pageToCopy)
            {
                // Single throws unless the list overload yields exactly one entry for the one
                // page.
                return InsertAt(pageIndex, new[] { pageToCopy }).Single();
            }

            public override IEnumerable<AddedPageInformation> InsertAt(int pageIndex, IEnumerable<Page> pagesToCopy)
            {
                var added = new List<AddedPageInformation>();
                // The sequence is materialised once before any page is inserted.
                foreach (var page in pagesToCopy.ToList())
                {
                    // Pending edits of the source page go into the copy.
                    page.Flush();
                    try
                    {
                        // Offsetting by added.Count keeps input order: three pages inserted at 2
                        // land at 2, 3 and 4.
                        added.AddRange(document.PageManagers
                            .InsertAt(pageIndex + added.Count, page.Document, new[] { page.PageIndex })
                            .Select(pageManager => (AddedPageInformation)new AddedPageInformationImpl(pageManager)));
                    }
                    catch (PDFiumMethodFailedException ex)
                    {
                        // The loop stops at the failing page; pages already inserted stay in the
                        // document.
                        throw new ContentUnreadableException(ex);
                    }
                }
                return added;
            }
        }
    }
}
