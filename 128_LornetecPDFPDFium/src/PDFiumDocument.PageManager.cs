/*
 * Manages the page list of a PDFium document: copying pages in from this or other documents,
 * removing a page, and enumerating pages, while keeping the managed slots (_pages, _pageCount) in
 * step with the native document. Every public method pins the documents it touches with
 * PreventDispose and holds the library-wide write lock from ThreadUnsafeLibraries while it takes
 * per-document access locks. The copy methods take write access on the target and its PageList
 * resource and read access on each source document and its PageList. When several documents are
 * involved, their locks are taken in CompareHandles order. The actual copying is delegated to
 * FANeHrq8D3F and p6MeHH73uK7, and RemoveAt updates the managed list and renumbers pages before
 * deleting the page natively.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using Lornetec.Utilities.NetStandard.Concurrency;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Disposable;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.PDF.PDFium;
#nullable enable

public partial class PDFiumDocument
{
    private partial class PageManager : IReadOnlyList<ManagedPage>
    {
        /// <summary>
        /// Holds the concurrency resource that guards this manager's page list, registered on the
        /// document's shared ConcurrencyResourceSet so it can be combined with the document's other
        /// locks.
        /// </summary>
        public class PageCollectionResources : ResourceManager
        {
            /// <summary>
            /// The resource set is passed to the base ResourceManager, which RegisterResource uses
            /// when PageList is first read.
            /// </summary>
            public PageCollectionResources(ConcurrencyResourceSet documentResources) : base(
                documentResources
            )
            {
            }

            /// <summary>
            /// The resource is registered on the first read of PageList and cached in _pageList, so
            /// later reads return the same Resource and its Read and Write locks.
            /// </summary>
            public Resource PageList => _pageList ??= RegisterResource();

            private Resource? _pageList;
        }

        /// <summary>
        /// Copies pages, possibly from several documents, into this document starting at
        /// insertIndex, and returns the new managed pages in input order. A negative insertIndex is
        /// clamped to 0 (for example -3 becomes 0); no upper bound is checked here. An empty input
        /// returns an empty sequence before any lock is taken.
        /// </summary>
        public IEnumerable<ManagedPage> CopyAt(
            int insertIndex,
            IEnumerable<Page> pagesToCopy
        )
        {
            if (insertIndex < 0)
            {
                insertIndex = 0;
            }

            // Each group's Key is the source document of its pages. The same document can be the
            // Key of more than one group, which is why the keys are passed through Distinct below.
            // ToList fixes the grouping before any lock is taken.
            var source_document_page_groups = pagesToCopy.GroupAdjacentBy(page => page.Document)
                                                         .ToList();

            if (source_document_page_groups.Count == 0)
            {
                return Enumerable.Empty<ManagedPage>();
            }

            // Every document involved, including this one, is listed once and sorted by
            // CompareHandles so their access locks are always taken in the same global order; taking
            // them in input order could deadlock two copies running in opposite directions.
            var affected_documents = source_document_page_groups.Select( documentPageGroup => documentPageGroup.Key )
                                                                .Concat( new[] { _document } )
                                                                .Distinct()
                                                                .OrderBy( x => x, Comparer<PDFiumDocument>.Create( ( left, right ) => left.CompareHandles(right) ) )
                                                                .ToList();

            // The library-wide lock is acquired before any per-document lock. The using
            // declarations are disposed in reverse order, so the access locks are released first,
            // then the dispose pins, and then the library lock.
            using var _ = ThreadUnsafeLibraries.Instance.Lock.Write.Acquire();
            using var disposable_locks = new DisposableCollection<LockableDisposableBase.DisposeLock>();
            using var access_locks = new DisposableCollection<ResourceManager.Access.Lock>();

            foreach (var document in affected_documents)
            {
                // Each document is pinned before its access lock is taken, so none of them can be
                // disposed while pages are read from or written to it.
                disposable_locks.Add(document.PreventDispose() );

                if (ReferenceEquals(document, _document))
                {
                    // The target document is written to, so it takes write access on both its
                    // jTjeH7dhR8C resource and its page list.
                    access_locks.Add(
                        _document.GetPdfiumResources()
                                  .jTjeH7dhR8C()
                                  .Write.And(GetResources().PageList.Write)
                                  .Acquire()
                    );
                }
                else
                {
                    // Source documents are only read, so read access on their jTjeH7dhR8C resource
                    // and page list is enough, and other readers can still use them.
                    access_locks.Add(
                        document.GetPdfiumResources()
                                .jTjeH7dhR8C()
                                .Read.And(document.GetPageManager().GetResources().PageList.Read)
                                .Acquire()
                    );
                }
            }

            var newly_constructed_pages = new List<ManagedPage>();

            foreach (var document_page_group in source_document_page_groups)
            {
                // AssertNotNull asserts that the group has a source document before it is used.
                var source_page_document = document_page_group.Key.AssertNotNull();

                // The page indices are collected into a list first, so the complete list of pages
                // to copy from this group is known before any copying starts.
                var newly_constructed_pages_for_source_document = FANeHrq8D3F(
                                                                              insertIndex,
                                                                              source_page_document,
                                                                              document_page_group
                            .Select(page => page.PageIndex)
                            .ToList()
                                                                             )
                       .ToList();

                // Each later group is inserted after the pages just added. For example, a group of
                // 3 pages copied to index 2 fills indices 2 to 4, so the next group starts at
                // index 5.
                insertIndex += newly_constructed_pages_for_source_document.Count;

                newly_constructed_pages.AddRange(
                    newly_constructed_pages_for_source_document
                );
            }

            return newly_constructed_pages;
        }

        /// <summary>
        /// Removes the page at index from both the managed list and the native document. Any
        /// existing managed page is disposed only after every lock has been released. An index
        /// outside [0, Count) throws ArgumentOutOfRangeException once the locks are held.
        /// </summary>
        public void RemoveAt(int index)
        {
            // Pins this document for the whole call, including the final disposal of the removed
            // page.
            using var _ = _document.PreventDispose();

            // The dispose trigger is kept outside the try so that the outer finally can dispose
            // the removed page even when a later step throws.
            LockableDisposableBase.DisposeTrigger? dispose_trigger = null;

            try
            {
                // The library-wide lock is held over both the managed and the native delete so
                // those of one call cannot interleave with those of another. It is released before
                // the page is disposed, since that waits for other threads that use the page.
                using var __ = ThreadUnsafeLibraries.Instance.Lock.Write.Acquire();

                // _pageCount is checked and changed only while this write lock is held, so the
                // bounds check and the removal see the same count.
                using ( _document.GetPdfiumResources()
                                .jTjeH7dhR8C()
                                .Write.And( GetResources().PageList.Write )
                                .Acquire() )
                {
                    if ( index < 0 || index >= _pageCount )
                    {
                        throw new ArgumentOutOfRangeException( nameof(index), index, "`index` must be in the range [0, Count)." );
                    }

                    try
                    {
                        // Only a removal before the last page shifts any entries. Removing the
                        // last page leaves _pageIndicesReady as it is, and GetEnumerator keeps
                        // skipping its per-page lock.
                        if (index < _pageCount - 1)
                        {
                            Volatile.Write(
                                ref _pageIndicesReady,
                                false
                            );
                        }

                        var page_manager = _pages[index];
                        // The slot is cleared before disposal is triggered, so that nothing finds
                        // a page that is being disposed in its old position.
                        _pages[index] = null!;

                        if (page_manager != null)
                        {
                            dispose_trigger = page_manager.TriggerDispose();
                        }

                        // _pageCount is decremented before the comparison below. With 5 pages,
                        // index 4 makes the count 4 and takes the no-shift branch, while index 1
                        // renumbers from position 1.
                        _pageCount--;

                        // Removing the last page shifts nothing; otherwise Renumber renumbers
                        // the pages from index on so their stored indices stay equal to their
                        // positions.
                        if (index == _pageCount)
                        {
                            _pages.RemoveAt(index);
                        }
                        else
                        {
                            _pages.RemoveAt(index);
                            Renumber(
                                index
                            );
                        }
                    }
                    finally
                    {
                        // This runs in a finally block, so the flag is set back to true even if
                        // removal or renumbering throws.
                        Volatile.Write(
                            ref _pageIndicesReady,
                            true
                        );
                    }
                }

                using ( _document.GetPdfiumResources()
                                .jTjeH7dhR8C()
                                .Write.And( _document.GetPdfiumResources()
                                                       .Bl8eHkcu3B2()
                                                       .Write )
                                .Acquire() )
                {
                    // The native delete uses the same index as the managed removal, so both lists
                    // lose the same page.
                    API.FPDFPage_Delete( _document.Handle, index );
                }
            }
            finally { dispose_trigger?.Dispose(); }
        }

        /// <summary>
        /// Yields one managed page for each index in order. An empty slot is filled by the
        /// four-argument FANeHrq8D3F overload for that index. Because this is an iterator, the
        /// locks below are taken on the first MoveNext and held until the enumeration finishes or
        /// the enumerator is disposed.
        /// </summary>
        public IEnumerator<ManagedPage> GetEnumerator()
        {
            using var __1 = _document.PreventDispose();

            using ( ThreadUnsafeLibraries.Instance.Lock.Write.Acquire() )
            using ( _document.GetPdfiumResources()
                            .jTjeH7dhR8C()
                            .Write.And( _document.GetPdfiumResources()
                                                   .Bl8eHkcu3B2()
                                                   .Write )
                            .Acquire() )
            using ( _document.GetPdfiumResources()
                            .jTjeH7dhR8C()
                            .Read.And( _document.GetPdfiumResources()
                                                  .Bl8eHkcu3B2()
                                                  .Read )
                            .Acquire() )
            {
                // Each index pushes exactly one page, which is popped and yielded before the next
                // index is processed, so pages come out in index order.
                var stack = new Stack<ManagedPage>();

                // _pageCount is read again on every pass while the locks are held, so the loop
                // stops at the current count.
                for (var i = 0; i < _pageCount; i++)
                {
                    // The per-page locks are skipped while _pageIndicesReady is true; RemoveAt clears it
                    // while page entries are shifting and sets it again when done.
                    using (_pageIndicesReady
                                   ? default
                                   : _document.GetPdfiumResources()
                                                 .Bl8eHkcu3B2()
                                                 .DjteHnR7gsM()
                                                 .jTjeH7dhR8C()
                                                 .Read.And(
                                                           _document.GetPdfiumResources()
                                                                     .Dc4eHwNajrV()
                                                                     .Read
                                                          )
                                                 .Acquire() )
                    {
                        ManagedPage? managed_page;

                        try
                        {
                            // A null slot means no managed page has been created yet for this
                            // index.
                            managed_page = _pages[i];

                            if (managed_page == null)
                            {
                                managed_page = FANeHrq8D3F(
                                    _document,
                                    _document.GetPdfiumResources().Bl8eHkcu3B2().DjteHnR7gsM(),
                                    _document.GetPdfiumResources()
                                              .Dc4eHwNajrV()
                                              .UL2ebntHGOY()
                                              .fpyeXBS3gp5(),
                                    i
                                );
                            }
                            else
                            {
                                // A page that already exists must store the same index as its
                                // slot; a mismatch would mean renumbering after a removal did not
                                // reach it.
                                Assert.That(
                                            managed_page.GetPageIndex() == i,
                                            $"PDF page manager has stale index `{managed_page.GetPageIndex()}` that should be `{i}`."
                                           );
                            }

                            stack.Push(managed_page);
                        }
                        finally
                        {
                            // This check and the nXZeHDBR5mq call run even when page creation or
                            // the index assertion throws.
                            if ( _document.GetPdfiumResources().Bl8eHkcu3B2().biXeHg5U84n() ==
                                _document.GetPdfiumResources().Dc4eHwNajrV() )
                            {
                                _document.nXZeHDBR5mq();
                            }
                        }
                    }

                    while (stack.Count > 0)
                    {
                        yield return stack.Pop();
                    }
                }
            }
        }

        /// <summary>
        /// The non-generic enumerator returns the generic one, so both take the same locks and
        /// yield in the same order.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Copies every page of sourceDocument into this document starting at insertIndex, clamping
        /// a negative index to 0. When the source is this document, only one access lock is needed
        /// and no lock ordering applies.
        /// </summary>
        public IEnumerable<ManagedPage> CopyAllAt(int insertIndex, PDFiumDocument sourceDocument)
        {
            if (insertIndex < 0)
            {
                insertIndex = 0;
            }

            if ( ReferenceEquals(
                    sourceDocument,
                    _document
                ) )
            {
                using var disposable_lock = _document.PreventDispose();

                using var _ = ThreadUnsafeLibraries.Instance.Lock.Write.Acquire();
                using var access_lock = _document.GetPdfiumResources()
                                                  .jTjeH7dhR8C()
                                                  .Write.And( GetResources().PageList.Write )
                                                  .Acquire();

                // Count is read under the write lock, and ToList fixes the range before any page
                // is added, so a document with 4 pages copies only pages 0 to 3 and not its own
                // new copies.
                return FANeHrq8D3F(
                                    insertIndex,
                                    _document,
                                    Enumerable.Range(
                                                     0,
                                                     Count
                                                    )
                                             .ToList()
                                   );
            }

            // Both documents are pinned before any lock is taken, so neither can be disposed while
            // it waits for a lock.
            using var disposable_lock1 = _document.PreventDispose();
            using var _0 = sourceDocument.PreventDispose();


            // The two access locks are only built here; nothing is acquired until after the
            // library-wide lock below.
            var access_lock_1 = _document.GetPdfiumResources()
                                          .jTjeH7dhR8C()
                                          .Write.And( GetResources().PageList.Write );
            var access_lock_2 = sourceDocument.GetPdfiumResources()
                                .jTjeH7dhR8C()
                                .Read.And(
                                          sourceDocument.GetPageManager()
                                           .GetResources()
                                           .PageList
                                           .Read
                                         );

            var access_lock_a = access_lock_1;
            var access_lock_b = access_lock_2;

            // The two access locks are swapped so they are acquired in the order CompareHandles
            // gives, the same order CopyAt uses for its sorted list; without the swap, copying A
            // into B while B is copied into A could deadlock.
            if (_document.CompareHandles(sourceDocument) < 0)
            {
                (access_lock_a, access_lock_b) = (access_lock_b, access_lock_a);
            }

            using var _1 = ThreadUnsafeLibraries.Instance.Lock.Write.Acquire();

            using var access_lock_1_1 = access_lock_a.Acquire();
            using var access_lock_2_1 = access_lock_b.Acquire();

            // The source's page count is read while its read lock is held, so the range matches
            // the source at the time of the copy.
            return FANeHrq8D3F(
                                insertIndex,
                                sourceDocument,
                                Enumerable.Range(
                                                 0,
                                                 sourceDocument.GetPageManager()
                                                  .Count
                                                )
                                         .ToList()
                               );
        }

        /// <summary>
        /// Appends every page of sourceDocument to this document. It follows the same locking as
        /// CopyAllAt, but uses the current _pageCount, read under the write lock, as the insertion
        /// index.
        /// </summary>
        public IEnumerable<ManagedPage> CopyAllAtEnd(PDFiumDocument sourceDocument)
        {
            if ( ReferenceEquals(
                    sourceDocument,
                    _document
                ) )
            {
                using var disposable_lock = _document.PreventDispose();

                using var _ = ThreadUnsafeLibraries.Instance.Lock.Write.Acquire();
                using var access_lock = _document.GetPdfiumResources()
                                                  .jTjeH7dhR8C()
                                                  .Write.And( GetResources().PageList.Write )
                                                  .Acquire();

                // Inserting at _pageCount appends; the source range is fixed before any page is
                // added.
                return FANeHrq8D3F(
                                    _pageCount,
                                    _document,
                                    Enumerable.Range(
                                                     0,
                                                     Count
                                                    )
                                             .ToList()
                                   );
            }

            // The source is pinned alongside the target, just as in CopyAllAt.
            using var disposable_lock1 = _document.PreventDispose();
            using var _0 = sourceDocument.PreventDispose();

            var access_lock_1 = _document.GetPdfiumResources()
                                          .jTjeH7dhR8C()
                                          .Write.And( GetResources().PageList.Write );
            var access_lock_2 = sourceDocument.GetPdfiumResources()
                                .jTjeH7dhR8C()
                                .Read.And(
                                          sourceDocument.GetPageManager()
                                           .GetResources()
                                           .PageList
                                           .Read
                                         );

            var access_lock_a = access_lock_1;
            var access_lock_b = access_lock_2;

            // This swap puts the two locks in the same CompareHandles order as in CopyAllAt and
            // CopyAt.
            if (_document.CompareHandles(sourceDocument) < 0)
            {
                (access_lock_a, access_lock_b) = (access_lock_b, access_lock_a);
            }

            using var _1 = ThreadUnsafeLibraries.Instance.Lock.Write.Acquire();

            using var access_lock_1_1 = access_lock_a.Acquire();
            using var access_lock_2_1 = access_lock_b.Acquire();

            // _pageCount is read while the write lock on this document is held, so no other
            // insertion can change where the copied pages go.
            return FANeHrq8D3F(
                                _pageCount,
                                sourceDocument,
                                Enumerable.Range(
                                                 0,
                                                 sourceDocument.GetPageManager()
                                                  .Count
                                                )
                                         .ToList()
                               );
        }

        /// <summary>
        /// Appends one page to this document and returns its new managed page, taking the source
        /// index from pageToCopy.PageIndex.
        /// </summary>
        public ManagedPage CopyAtEnd(Page pageToCopy)
        {
            if ( ReferenceEquals(
                    pageToCopy.Document,
                    _document
                ) )
            {
                using var disposable_lock = _document.PreventDispose();

                using var _ = ThreadUnsafeLibraries.Instance.Lock.Write.Acquire();
                using var access_lock = _document.GetPdfiumResources()
                                                  .jTjeH7dhR8C()
                                                  .Write.And( GetResources().PageList.Write )
                                                  .Acquire();

                // When the page comes from this document, only this document's write lock is
                // needed.
                return p6MeHH73uK7(_pageCount, _document, pageToCopy.PageIndex);
            }

            // For a page from another document, that document is pinned and read-locked, and its
            // lock is ordered against this document's lock with CompareHandles.
            var source_page_document = pageToCopy.Document;

            using var disposable_lock1 = _document.PreventDispose();
            using var _1 = source_page_document.PreventDispose();

            var access_lock_1 = _document.GetPdfiumResources()
                                          .jTjeH7dhR8C()
                                          .Write.And( GetResources().PageList.Write );
            var access_lock_2 = source_page_document.GetPdfiumResources()
                                                    .jTjeH7dhR8C()
                                                    .Read.And(
                                                              source_page_document.GetPageManager()
                                                                                 .GetResources()
                                                                                 .PageList
                                                                                 .Read
                                                             );

            var access_lock_a = access_lock_1;
            var access_lock_b = access_lock_2;

            if (_document.CompareHandles(source_page_document) < 0)
            {
                (access_lock_a, access_lock_b) = (access_lock_b, access_lock_a);
            }

            using var _2 = ThreadUnsafeLibraries.Instance.Lock.Write.Acquire();

            using var access_lock_1_1 = access_lock_a.Acquire();
            using var access_lock_2_1 = access_lock_b.Acquire();

            // The insertion index and the source page index are both read while the locks are
            // held.
            return p6MeHH73uK7(
                                _pageCount,
                                source_page_document,
                                pageToCopy.PageIndex
                               );
        }

        /// <summary>
        /// Appends pages, possibly from several documents, to this document and returns the new
        /// managed pages in input order. Empty input returns an empty sequence before any lock is
        /// taken.
        /// </summary>
        [SuppressMessage("ReSharper", "UseCollectionExpression")]
        public IEnumerable<ManagedPage> CopyAtEnd(
            IEnumerable<Page> pagesToCopy
        )
        {
            var source_document_page_groups = pagesToCopy.GroupAdjacentBy(page => page.Document)
                                                         .ToList();

            if (source_document_page_groups.Count == 0)
            {
                return Enumerable.Empty<ManagedPage>();
            }

            // The lock ordering here matches CopyAt: all documents are listed once and sorted by
            // CompareHandles.
            var affected_documents = source_document_page_groups.Select( documentPageGroup => documentPageGroup.Key )
                                                                .Concat( new[] { _document } )
                                                                .Distinct()
                                                                .OrderBy( x => x, Comparer<PDFiumDocument>.Create( ( left, right ) => left.CompareHandles(right) ) )
                                                                .ToList();

            using var _ = ThreadUnsafeLibraries.Instance.Lock.Write.Acquire();
            using var disposable_locks = new DisposableCollection<LockableDisposableBase.DisposeLock>();
            using var access_locks = new DisposableCollection<ResourceManager.Access.Lock>();

            foreach (var document in affected_documents)
            {
                disposable_locks.Add(document.PreventDispose() );

                if (ReferenceEquals(document, _document))
                {
                    access_locks.Add(
                        _document.GetPdfiumResources()
                                  .jTjeH7dhR8C()
                                  .Write.And(GetResources().PageList.Write)
                                  .Acquire()
                    );
                }
                else
                {
                    access_locks.Add(
                        document.GetPdfiumResources()
                                .jTjeH7dhR8C()
                                .Read.And(document.GetPageManager().GetResources().PageList.Read)
                                .Acquire()
                    );
                }
            }

            var newly_constructed_pages = new List<ManagedPage>();

            foreach (var document_page_group in source_document_page_groups)
            {
                var source_page_document = document_page_group.Key.AssertNotNull();

                // _pageCount is read again for each group, rather than kept in a running index as
                // CopyAt does.
                newly_constructed_pages.AddRange(
                    FANeHrq8D3F(
                                _pageCount,
                                source_page_document,
                                document_page_group
                               .Select( page => page.PageIndex )
                               .ToList()
                               )
                );
            }

            return newly_constructed_pages;
        }

        /// <summary>
        /// Asserts that every slot in [0, _pageCount) is either empty or holds a page whose stored
        /// index equals its position. For example, after removing index 1 from 4 pages, the pages
        /// in slots 1 and 2 must report 1 and 2.
        /// </summary>
        private void AssertPageIndicesAreConsistent()
        {
            Assert.That(
                         Enumerable.Range(
                                           0,
                                           _pageCount
                                          )
                                  .All(
                                        pageIndex =>
                                            _pages[pageIndex]
                                         == null
                                         || _pages[pageIndex]!
                                           .GetPageIndex()
                                         == pageIndex
                                       )
            );
        }
    }
}
