/*
 * Keeps one lazily created PageManager per page of a PDFium document, with the slot list and count
 * kept in step with the native page list. Lookups use the page-list read lock and take the write
 * lock only to create a missing manager. Inserts and removals take the library write lock and then
 * the page-list and document write locks. They change the native document first, then adjust the
 * slots and renumber the managers after the point of change. _pageCount and _pageIndicesReady are
 * written with Volatile so that readers outside the locks see current values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Lornetec.PDF.Common.Primitives;
using Lornetec.Utilities.NetStandard.Concurrency;
using Lornetec.Utilities.NetStandard.Disposable;

namespace Lornetec.PDF.PDFium
{
    public partial class PDFiumDocument : LockableDisposableBase
    {
        /// <summary>
        /// The slots, count and index bookkeeping of the page managers; a slot stays null until its
        /// page manager is first needed.
        /// </summary>
        private partial class PageManagerCollection
        {
            private readonly PDFiumDocument _document;
            /// <summary>
            /// One slot per page in page order; a null slot means no manager has been created for
            /// that page yet.
            /// </summary>
            private readonly List<PageManager> _pageManagers;
            /// <summary>
            /// Written only under the page-list write lock, through Volatile.Write.
            /// </summary>
            private int _pageCount;
            private PageCollectionResources _resources;
            /// <summary>
            /// Starts true; Renumber sets it false only while it walks the slots.
            /// </summary>
            private bool _pageIndicesReady = true;

            public PageManagerCollection(PDFiumDocument document)
            {
                _document = document;
                // The initial count comes from the document, and the slot list is filled with that
                // many nulls.
                _pageCount = document.numPages;
                _pageManagers = new List<PageManager>(Enumerable.Repeat((PageManager)null, _pageCount));
            }

            /// <summary>The page-list lock of the document, as a parent for the pages' own locks.</summary>
            public class PageCollectionResources : ResourceManager
            {
                private readonly ConcurrencyResourceSet _documentResources;

                public PageCollectionResources(ConcurrencyResourceSet documentResources)
                    : base(documentResources)
                {
                    // Kept so the page-list lock can be fetched from the document set on each
                    // access.
                    _documentResources = documentResources;
                    Content = RegisterResource();
                }

                /// <summary>Native content of any page of the document; taken for writing while a page flushes its edits.</summary>
                public Resource Content { get; }

                public Resource PageList => _documentResources.GetPageListAccess();
            }

            private PageCollectionResources GetResources()
            {
                // Created on the first call and reused after that.
                return _resources ?? (_resources = new PageCollectionResources(_document.GetPdfiumResources()));
            }

            /// <summary>False while the page indices are being renumbered after an insert or removal.</summary>
            public bool PageIndicesReady() => Volatile.Read(ref _pageIndicesReady);

            /// <summary>
            /// Read without a lock, so the value can change right after it is returned.
            /// </summary>
            public int Count => Volatile.Read(ref _pageCount);

            public PageManager this[int index]
            {
                get
                {
                    using (_document.PreventDispose())
                    {
                        // Fast path: an existing manager is returned under the read lock alone.
                        using (GetResources().PageList.Read.Acquire())
                        {
                            CheckIndex(index);
                            var pageManager = _pageManagers[index];
                            if (pageManager != null)
                            {
                                return pageManager;
                            }
                        }

                        // The read lock is released before the write lock is taken, so index and
                        // slot are checked again; another thread may have removed a page or
                        // created the manager in between.
                        using (GetResources().PageList.Write.Acquire())
                        {
                            CheckIndex(index);
                            // Keeps a manager created by another thread and creates one only if
                            // the slot is still null.
                            return _pageManagers[index] ??
                                   (_pageManagers[index] = new PageManager(this, GetResources(), _document, index));
                        }
                    }
                }
            }

            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

            private void CheckIndex(int index)
            {
                // Valid indices are 0 to count-1; the insert methods check separately and also
                // allow the count itself, which appends.
                if (index < 0 || index >= _pageCount)
                {
                    throw new ArgumentOutOfRangeException(nameof(index), index, $"The document has {_pageCount} pages.");
                }
            }

            /// <summary>The size of a page; rotated unless the raw, unrotated size is asked for.</summary>
            public Size GetPageSize(int index, bool rawUnrotated)
            {
                // rawUnrotated is negated, so the default false asks for the rotation-aware size.
                return this[index].GetCachedSize(rotationAware: !rawUnrotated);
            }

            /// <summary>Inserts every page of <paramref name="insertedDocument"/> at <paramref name="index"/>.</summary>
            public IEnumerable<PageManager> InsertAt(int index, PDFiumDocument insertedDocument)
            {
                return InsertAt(index, insertedDocument, null);
            }

            /// <summary>
            /// Inserts the given pages of <paramref name="insertedDocument"/> (all of them when
            /// <paramref name="sourcePageIndices"/> is null) at <paramref name="index"/>.
            /// </summary>
            public IEnumerable<PageManager> InsertAt(int index, PDFiumDocument insertedDocument, IReadOnlyList<int> sourcePageIndices)
            {
                int insertedCount;
                using (_document.PreventDispose())
                using (insertedDocument.PreventDispose())
                using (ThreadUnsafeLibraries.Instance.Lock.Write.Acquire())
                using (GetResources().PageList.Write.And(_document.GetPdfiumResources().GetDocumentAccess().Write).Acquire())
                {
                    if (index < 0 || index > _pageCount)
                    {
                        throw new ArgumentOutOfRangeException(nameof(index), index, $"The document has {_pageCount} pages.");
                    }
                    // The page count is read before and after the import, so insertedCount comes
                    // from the native result: 5 pages before and 8 after give 3.
                    var countBefore = API.FPDF_GetPageCount(_document.Handle);
                    if (sourcePageIndices == null)
                    {
                        API.FPDF_ImportPages(_document.Handle, insertedDocument.Handle, index);
                    }
                    else
                    {
                        API.FPDF_ImportPages(_document.Handle, insertedDocument.Handle, sourcePageIndices, index);
                    }
                    insertedCount = API.FPDF_GetPageCount(_document.Handle) - countBefore;
                    // New slots are null; managers for them are created afterwards by the indexer.
                    InsertSlots(index, insertedCount);
                }
                // Runs after the locks are released; ToList creates each manager at once, e.g.
                // index 2 with 3 pages gives managers for 2, 3 and 4.
                return Enumerable.Range(index, insertedCount).Select(i => this[i]).ToList();
            }

            /// <summary>Inserts a blank page of the given size at <paramref name="index"/>.</summary>
            public PageManager InsertBlankPageAt(int index, Size size)
            {
                using (_document.PreventDispose())
                using (ThreadUnsafeLibraries.Instance.Lock.Write.Acquire())
                using (GetResources().PageList.Write.And(_document.GetPdfiumResources().GetDocumentAccess().Write).Acquire())
                {
                    if (index < 0 || index > _pageCount)
                    {
                        throw new ArgumentOutOfRangeException(nameof(index), index, $"The document has {_pageCount} pages.");
                    }
                    // The manager gets this native page handle directly.
                    var page = API.FPDFPage_New(_document.Handle, index, size.Width, size.Height);
                    InsertSlots(index, 1);
                    // Fills the null slot that InsertSlots just made at index.
                    return _pageManagers[index] = new PageManager(this, GetResources(), _document, index, page);
                }
            }

            public void RemoveAt(int index)
            {
                PageManager removed;
                using (_document.PreventDispose())
                using (ThreadUnsafeLibraries.Instance.Lock.Write.Acquire())
                using (GetResources().PageList.Write.And(_document.GetPdfiumResources().GetDocumentAccess().Write).Acquire())
                {
                    CheckIndex(index);
                    // Null if the page's manager was never created, which is why disposal below
                    // uses ?.
                    removed = _pageManagers[index];
                    // Native deletion happens first, then the slot, the count and the renumbering;
                    // removing page 1 of 4 moves the managers at 2 and 3 to 1 and 2.
                    API.FPDFPage_Delete(_document.Handle, index);
                    _pageManagers.RemoveAt(index);
                    Volatile.Write(ref _pageCount, _pageCount - 1);
                    Renumber(index);
                }
                // Disposed outside the locks; enumerators skip managers whose disposal started.
                removed?.Dispose();
            }

            private void InsertSlots(int index, int count)
            {
                // The count is raised only after the slots exist.
                _pageManagers.InsertRange(index, Enumerable.Repeat((PageManager)null, count));
                Volatile.Write(ref _pageCount, _pageCount + count);
                // The inserted slots hold no managers, so renumbering starts after them: inserting
                // 2 at index 1 of 4 pages moves the managers from 1–3 to 3–5.
                Renumber(index + count);
            }

            /// <summary>Gives the managers from <paramref name="start"/> on their new positions.</summary>
            private void Renumber(int start)
            {
                // The finally block sets the flag back to true even if SetPageIndex throws.
                Volatile.Write(ref _pageIndicesReady, false);
                try
                {
                    for (var i = start; i < _pageManagers.Count; i++)
                    {
                        _pageManagers[i]?.SetPageIndex(i);
                    }
                }
                finally
                {
                    Volatile.Write(ref _pageIndicesReady, true);
                }
            }
        }
    }
}
