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
    private partial class PageManager : IReadOnlyList<TFPsaeeH19vPaG3CUdUC>
    {
        /// <summary>
        /// Registers the page-list resource with the document's resource manager so its lock can be
        /// combined with the other document locks.
        /// </summary>
        public class PageCollectionResources : ResourceManager
        {
            public PageCollectionResources(aLyfUKeHjdDMGegNjUI1 documentResources) : base(
                documentResources
            )
            {
            }

            /// <summary>
            /// Created on first use and then reused, so every caller locks the same resource.
            /// </summary>
            public Resource PageList => _pageList ??= RegisterResource();

            private Resource? _pageList;
        }

        public IEnumerable<TFPsaeeH19vPaG3CUdUC> CopyAt(
            int insertIndex,
            IEnumerable<Page> pagesToCopy
        )
        {
            // A negative index is clamped to 0 and inserts at the front instead of throwing.
            if (insertIndex < 0)
            {
                insertIndex = 0;
            }

            // Only adjacent pages from the same document are grouped, so input A,A,B,A gives three
            // groups and the relative order of all pages is kept.
            var source_document_page_groups = pagesToCopy.GroupAdjacentBy(page => page.Document)
                                                         .ToList();

            // An empty input returns at once without taking any lock.
            if (source_document_page_groups.Count == 0)
            {
                return Enumerable.Empty<TFPsaeeH19vPaG3CUdUC>();
            }

            // Every document involved, including this one, is listed once and sorted by
            // brNeWlO2b1K so their access locks are always taken in the same global order; taking
            // them in input order could deadlock two copies running in opposite directions.
            var affected_documents = source_document_page_groups.Select( documentPageGroup => documentPageGroup.Key )
                                                                .Concat( new[] { oV4eHK69Eqv } )
                                                                .Distinct()
                                                                .OrderBy( x => x, Comparer<PDFiumDocument>.Create( ( left, right ) => left.brNeWlO2b1K(right) ) )
                                                                .ToList();

            // The process-wide lock for the rendering library is taken before any per-document
            // lock, matching the order used by every other method here, so two threads copying
            // between the same documents cannot deadlock.
            using var _ = ThreadUnsafeLibraries.Instance.Lock.Write.Acquire();
            using var disposable_locks = new DisposableCollection<LockableDisposableBase.DisposeLock>();
            using var access_locks = new DisposableCollection<ResourceManager.Access.Lock>();

            foreach (var document in affected_documents)
            {
                disposable_locks.Add(document.PreventDispose() );

                if (ReferenceEquals(document, oV4eHK69Eqv))
                {
                    access_locks.Add(
                        oV4eHK69Eqv.WtNeWwcxSed()
                                  .jTjeH7dhR8C()
                                  .Write.And(hhDeHNciRXI().PageList.Write)
                                  .Acquire()
                    );
                }
                else
                {
                    access_locks.Add(
                        document.WtNeWwcxSed()
                                .jTjeH7dhR8C()
                                .Read.And(document.eQZeWQ2qv49().hhDeHNciRXI().PageList.Read)
                                .Acquire()
                    );
                }
            }

            // Collects the new pages from every group in input order; the list is fully built
            // while the locks are held.
            var newly_constructed_pages = new List<TFPsaeeH19vPaG3CUdUC>();

            foreach (var document_page_group in source_document_page_groups)
            {
                var source_page_document = document_page_group.Key.AssertNotNull();

                var newly_constructed_pages_for_source_document = FANeHrq8D3F(
                                                                              insertIndex,
                                                                              source_page_document,
                                                                              document_page_group
                            .Select(page => page.PageIndex)
                            .ToList()
                                                                             )
                       .ToList();

                // Each group goes in right after the previous one, so the order of the input is
                // kept; for example, 2 pages from A and then 3 from B inserted at index 5 take
                // indices 5–6 and 7–11.
                insertIndex += newly_constructed_pages_for_source_document.Count;

                newly_constructed_pages.AddRange(
                    newly_constructed_pages_for_source_document
                );
            }

            return newly_constructed_pages;
        }

        public void RemoveAt(int index)
        {
            using var _ = oV4eHK69Eqv.PreventDispose();

            LockableDisposableBase.DisposeTrigger? dispose_trigger = null;

            try
            {
                // The library-wide lock is held over both the managed and the native delete so
                // those of one call cannot interleave with those of another. It is released before
                // the page is disposed, since that waits for other threads that use the page.
                using var __ = ThreadUnsafeLibraries.Instance.Lock.Write.Acquire();

                using ( oV4eHK69Eqv.WtNeWwcxSed()
                                .jTjeH7dhR8C()
                                .Write.And( hhDeHNciRXI().PageList.Write )
                                .Acquire() )
                {
                    // Checked under the write lock so the count cannot change between the check
                    // and the removal.
                    if ( index < 0 || index >= bEieHgbXCJ6 )
                    {
                        throw new ArgumentOutOfRangeException( nameof(index), index, "`index` must be in the range [0, Count)." );
                    }

                    try
                    {
                        // The flag is cleared only when a page before the last one is removed,
                        // since only then do later entries move; the finally below always sets it
                        // back.
                        if (index < bEieHgbXCJ6 - 1)
                        {
                            Volatile.Write(
                                ref DABeHfj4giE,
                                false
                            );
                        }

                        var page_manager = zsreHGsR3Py[index];
                        // The slot is cleared before the dispose is triggered, so nothing can
                        // reach a page that is being disposed through the list.
                        zsreHGsR3Py[index] = null!;

                        if (page_manager != null)
                        {
                            // The trigger is kept and disposed only after the page-list lock is
                            // released, so disposing the page does not run while that lock is
                            // held.
                            dispose_trigger = page_manager.TriggerDispose();
                        }

                        bEieHgbXCJ6--;

                        // Removing the last page shifts nothing; otherwise G9neH0iTVvO renumbers
                        // the pages from index on so their stored indices stay equal to their
                        // positions.
                        if (index == bEieHgbXCJ6)
                        {
                            zsreHGsR3Py.RemoveAt(index);
                        }
                        else
                        {
                            zsreHGsR3Py.RemoveAt(index);
                            G9neH0iTVvO(
                                index
                            );
                        }
                    }
                    finally
                    {
                        Volatile.Write(
                            ref DABeHfj4giE,
                            true
                        );
                    }
                }

                // The native page is deleted after the managed list is updated, under the
                // library-wide lock and in the same lock order as GetEnumerator.
                using ( oV4eHK69Eqv.WtNeWwcxSed()
                                .jTjeH7dhR8C()
                                .Write.And( oV4eHK69Eqv.WtNeWwcxSed()
                                                       .Bl8eHkcu3B2()
                                                       .Write )
                                .Acquire() )
                {
                    API.FPDFPage_Delete( oV4eHK69Eqv.E2XeWtpTybe, index );
                }
            }
            finally { dispose_trigger?.Dispose(); }
        }

        public IEnumerator<TFPsaeeH19vPaG3CUdUC> GetEnumerator()
        {
            using var __1 = oV4eHK69Eqv.PreventDispose();

            using ( ThreadUnsafeLibraries.Instance.Lock.Write.Acquire() )
            using ( oV4eHK69Eqv.WtNeWwcxSed()
                            .jTjeH7dhR8C()
                            .Write.And( oV4eHK69Eqv.WtNeWwcxSed()
                                                   .Bl8eHkcu3B2()
                                                   .Write )
                            .Acquire() )
            using ( oV4eHK69Eqv.WtNeWwcxSed()
                            .jTjeH7dhR8C()
                            .Read.And( oV4eHK69Eqv.WtNeWwcxSed()
                                                  .Bl8eHkcu3B2()
                                                  .Read )
                            .Acquire() )
            {
                var stack = new Stack<TFPsaeeH19vPaG3CUdUC>();

                for (var i = 0; i < bEieHgbXCJ6; i++)
                {
                    // The per-page locks are skipped while DABeHfj4giE is true; RemoveAt clears it
                    // while page entries are shifting and sets it again when done.
                    using (DABeHfj4giE
                                   ? default
                                   : oV4eHK69Eqv.WtNeWwcxSed()
                                                 .Bl8eHkcu3B2()
                                                 .DjteHnR7gsM()
                                                 .jTjeH7dhR8C()
                                                 .Read.And(
                                                           oV4eHK69Eqv.WtNeWwcxSed()
                                                                     .Dc4eHwNajrV()
                                                                     .Read
                                                          )
                                                 .Acquire() )
                    {
                        TFPsaeeH19vPaG3CUdUC? managed_page;

                        try
                        {
                            managed_page = zsreHGsR3Py[i];

                            if (managed_page == null)
                            {
                                managed_page = FANeHrq8D3F(
                                    oV4eHK69Eqv,
                                    oV4eHK69Eqv.WtNeWwcxSed().Bl8eHkcu3B2().DjteHnR7gsM(),
                                    oV4eHK69Eqv.WtNeWwcxSed()
                                              .Dc4eHwNajrV()
                                              .UL2ebntHGOY()
                                              .fpyeXBS3gp5(),
                                    i
                                );
                            }
                            else
                            {
                                // An existing entry must already carry its current position; a
                                // mismatch means an earlier removal did not reindex the following
                                // pages.
                                Assert.That(
                                            managed_page.HpLeHDnoKeo() == i,
                                            $"PDF page manager has stale index `{managed_page.HpLeHDnoKeo()}` that should be `{i}`."
                                           );
                            }

                            stack.Push(managed_page);
                        }
                        finally
                        {
                            // Runs even if building the page throws, so the check against
                            // Dc4eHwNajrV happens for every index visited.
                            if ( oV4eHK69Eqv.WtNeWwcxSed().Bl8eHkcu3B2().biXeHg5U84n() ==
                                oV4eHK69Eqv.WtNeWwcxSed().Dc4eHwNajrV() )
                            {
                                oV4eHK69Eqv.nXZeHDBR5mq();
                            }
                        }
                    }

                    // Pages are yielded only after the inner per-page locks are released, so a
                    // consumer working between iterations holds the outer locks but not the
                    // per-page ones.
                    while (stack.Count > 0)
                    {
                        yield return stack.Pop();
                    }
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public IEnumerable<TFPsaeeH19vPaG3CUdUC> CopyAllAt(int insertIndex, PDFiumDocument sourceDocument)
        {
            // A negative index is clamped to 0, as in CopyAt.
            if (insertIndex < 0)
            {
                insertIndex = 0;
            }

            // Copying a document into itself takes only the write lock; taking a read lock on the
            // same document as well would conflict with it.
            if ( ReferenceEquals(
                    sourceDocument,
                    oV4eHK69Eqv
                ) )
            {
                using var disposable_lock = oV4eHK69Eqv.PreventDispose();

                using var _ = ThreadUnsafeLibraries.Instance.Lock.Write.Acquire();
                using var access_lock = oV4eHK69Eqv.WtNeWwcxSed()
                                                  .jTjeH7dhR8C()
                                                  .Write.And( hhDeHNciRXI().PageList.Write )
                                                  .Acquire();

                // The index range is built from Count while the write lock is held, so the copied
                // pages are exactly the pages that existed before the copy began.
                return FANeHrq8D3F(
                                    insertIndex,
                                    oV4eHK69Eqv,
                                    Enumerable.Range(
                                                     0,
                                                     Count
                                                    )
                                             .ToList()
                                   );
            }

            using var disposable_lock1 = oV4eHK69Eqv.PreventDispose();
            using var _0 = sourceDocument.PreventDispose();


            var access_lock_1 = oV4eHK69Eqv.WtNeWwcxSed()
                                          .jTjeH7dhR8C()
                                          .Write.And( hhDeHNciRXI().PageList.Write );
            var access_lock_2 = sourceDocument.WtNeWwcxSed()
                                .jTjeH7dhR8C()
                                .Read.And(
                                          sourceDocument.eQZeWQ2qv49()
                                           .hhDeHNciRXI()
                                           .PageList
                                           .Read
                                         );

            var access_lock_a = access_lock_1;
            var access_lock_b = access_lock_2;

            // The two access locks are swapped so they are acquired in the order brNeWlO2b1K
            // gives, the same order CopyAt uses for its sorted list; without the swap, copying A
            // into B while B is copied into A could deadlock.
            if (oV4eHK69Eqv.brNeWlO2b1K(sourceDocument) < 0)
            {
                (access_lock_a, access_lock_b) = (access_lock_b, access_lock_a);
            }

            using var _1 = ThreadUnsafeLibraries.Instance.Lock.Write.Acquire();

            using var access_lock_1_1 = access_lock_a.Acquire();
            using var access_lock_2_1 = access_lock_b.Acquire();

            return FANeHrq8D3F(
                                insertIndex,
                                sourceDocument,
                                Enumerable.Range(
                                                 0,
                                                 sourceDocument.eQZeWQ2qv49()
                                                  .Count
                                                )
                                         .ToList()
                               );
        }

        public IEnumerable<TFPsaeeH19vPaG3CUdUC> CopyAllAtEnd(PDFiumDocument sourceDocument)
        {
            if ( ReferenceEquals(
                    sourceDocument,
                    oV4eHK69Eqv
                ) )
            {
                using var disposable_lock = oV4eHK69Eqv.PreventDispose();

                using var _ = ThreadUnsafeLibraries.Instance.Lock.Write.Acquire();
                using var access_lock = oV4eHK69Eqv.WtNeWwcxSed()
                                                  .jTjeH7dhR8C()
                                                  .Write.And( hhDeHNciRXI().PageList.Write )
                                                  .Acquire();

                // Inserting at bEieHgbXCJ6 appends; the source range is fixed before any page is
                // added.
                return FANeHrq8D3F(
                                    bEieHgbXCJ6,
                                    oV4eHK69Eqv,
                                    Enumerable.Range(
                                                     0,
                                                     Count
                                                    )
                                             .ToList()
                                   );
            }

            using var disposable_lock1 = oV4eHK69Eqv.PreventDispose();
            using var _0 = sourceDocument.PreventDispose();

            var access_lock_1 = oV4eHK69Eqv.WtNeWwcxSed()
                                          .jTjeH7dhR8C()
                                          .Write.And( hhDeHNciRXI().PageList.Write );
            var access_lock_2 = sourceDocument.WtNeWwcxSed()
                                .jTjeH7dhR8C()
                                .Read.And(
                                          sourceDocument.eQZeWQ2qv49()
                                           .hhDeHNciRXI()
                                           .PageList
                                           .Read
                                         );

            var access_lock_a = access_lock_1;
            var access_lock_b = access_lock_2;

            // Same ordering rule as in CopyAllAt: acquire the lower-ordered document's lock first.
            if (oV4eHK69Eqv.brNeWlO2b1K(sourceDocument) < 0)
            {
                (access_lock_a, access_lock_b) = (access_lock_b, access_lock_a);
            }

            using var _1 = ThreadUnsafeLibraries.Instance.Lock.Write.Acquire();

            using var access_lock_1_1 = access_lock_a.Acquire();
            using var access_lock_2_1 = access_lock_b.Acquire();

            return FANeHrq8D3F(
                                bEieHgbXCJ6,
                                sourceDocument,
                                Enumerable.Range(
                                                 0,
                                                 sourceDocument.eQZeWQ2qv49()
                                                  .Count
                                                )
                                         .ToList()
                               );
        }

        public TFPsaeeH19vPaG3CUdUC CopyAtEnd(Page pageToCopy)
        {
            if ( ReferenceEquals(
                    pageToCopy.Document,
                    oV4eHK69Eqv
                ) )
            {
                using var disposable_lock = oV4eHK69Eqv.PreventDispose();

                using var _ = ThreadUnsafeLibraries.Instance.Lock.Write.Acquire();
                using var access_lock = oV4eHK69Eqv.WtNeWwcxSed()
                                                  .jTjeH7dhR8C()
                                                  .Write.And( hhDeHNciRXI().PageList.Write )
                                                  .Acquire();

                return p6MeHH73uK7(bEieHgbXCJ6, oV4eHK69Eqv, pageToCopy.PageIndex);
            }

            var source_page_document = pageToCopy.Document;

            using var disposable_lock1 = oV4eHK69Eqv.PreventDispose();
            using var _1 = source_page_document.PreventDispose();

            var access_lock_1 = oV4eHK69Eqv.WtNeWwcxSed()
                                          .jTjeH7dhR8C()
                                          .Write.And( hhDeHNciRXI().PageList.Write );
            var access_lock_2 = source_page_document.WtNeWwcxSed()
                                                    .jTjeH7dhR8C()
                                                    .Read.And(
                                                              source_page_document.eQZeWQ2qv49()
                                                                                 .hhDeHNciRXI()
                                                                                 .PageList
                                                                                 .Read
                                                             );

            var access_lock_a = access_lock_1;
            var access_lock_b = access_lock_2;

            // Same ordering rule as in CopyAllAt: acquire the lower-ordered document's lock first.
            if (oV4eHK69Eqv.brNeWlO2b1K(source_page_document) < 0)
            {
                (access_lock_a, access_lock_b) = (access_lock_b, access_lock_a);
            }

            using var _2 = ThreadUnsafeLibraries.Instance.Lock.Write.Acquire();

            using var access_lock_1_1 = access_lock_a.Acquire();
            using var access_lock_2_1 = access_lock_b.Acquire();

            return p6MeHH73uK7(
                                bEieHgbXCJ6,
                                source_page_document,
                                pageToCopy.PageIndex
                               );
        }

        [SuppressMessage("ReSharper", "UseCollectionExpression")]
        public IEnumerable<TFPsaeeH19vPaG3CUdUC> CopyAtEnd(
            IEnumerable<Page> pagesToCopy
        )
        {
            var source_document_page_groups = pagesToCopy.GroupAdjacentBy(page => page.Document)
                                                         .ToList();

            if (source_document_page_groups.Count == 0)
            {
                return Enumerable.Empty<TFPsaeeH19vPaG3CUdUC>();
            }

            var affected_documents = source_document_page_groups.Select( documentPageGroup => documentPageGroup.Key )
                                                                .Concat( new[] { oV4eHK69Eqv } )
                                                                .Distinct()
                                                                .OrderBy( x => x, Comparer<PDFiumDocument>.Create( ( left, right ) => left.brNeWlO2b1K(right) ) )
                                                                .ToList();

            using var _ = ThreadUnsafeLibraries.Instance.Lock.Write.Acquire();
            using var disposable_locks = new DisposableCollection<LockableDisposableBase.DisposeLock>();
            using var access_locks = new DisposableCollection<ResourceManager.Access.Lock>();

            foreach (var document in affected_documents)
            {
                disposable_locks.Add(document.PreventDispose() );

                if (ReferenceEquals(document, oV4eHK69Eqv))
                {
                    access_locks.Add(
                        oV4eHK69Eqv.WtNeWwcxSed()
                                  .jTjeH7dhR8C()
                                  .Write.And(hhDeHNciRXI().PageList.Write)
                                  .Acquire()
                    );
                }
                else
                {
                    access_locks.Add(
                        document.WtNeWwcxSed()
                                .jTjeH7dhR8C()
                                .Read.And(document.eQZeWQ2qv49().hhDeHNciRXI().PageList.Read)
                                .Acquire()
                    );
                }
            }

            var newly_constructed_pages = new List<TFPsaeeH19vPaG3CUdUC>();

            foreach (var document_page_group in source_document_page_groups)
            {
                var source_page_document = document_page_group.Key.AssertNotNull();

                // Each group is appended at the current end, which grows after every group, so the
                // input order is kept.
                newly_constructed_pages.AddRange(
                    FANeHrq8D3F(
                                bEieHgbXCJ6,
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
        /// Checks that each materialized page stores its own position; unmaterialized (null) slots
        /// are skipped.
        /// </summary>
        private void AssertPageIndicesAreConsistent()
        {
            Assert.That(
                         Enumerable.Range(
                                           0,
                                           bEieHgbXCJ6
                                          )
                                  .All(
                                        pageIndex =>
                                            zsreHGsR3Py[pageIndex]
                                         == null
                                         || zsreHGsR3Py[pageIndex]!
                                           .HpLeHDnoKeo()
                                         == pageIndex
                                       )
            );
        }
    }
}
