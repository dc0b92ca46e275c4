/*
 * Keeps per-page state for a PDFium-backed document: a collection that creates page managers
 * lazily while enumerating them, and a page manager that loads its native page handle on demand
 * and caches the page's size, label, rotation, media box and crop box. Enumeration reads each slot
 * under the document's page-list read lock and takes the write lock only to create a missing
 * manager; it holds no lock while yielding. Page manager calls into PDFium under the
 * ThreadUnsafeLibraries write lock, then the page-list, document and per-page resource locks.
 * Setters mark the content for regeneration, which runs on GenerateContent or when the last
 * registered reference is released.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using Lornetec.PDF.Common;
using Lornetec.PDF.Common.Primitives;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Caching;
using Lornetec.Utilities.NetStandard.Concurrency;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Disposable;

namespace Lornetec.PDF.PDFium
{
    public partial class PDFiumDocument : LockableDisposableBase
    {
        /// <summary>
        /// The collection of page managers of a document. Enumeration creates missing page managers on demand and
        /// skips page managers whose disposal has started.
        /// </summary>
        private partial class PageManagerCollection : IReadOnlyList<PageManager>
        {
            /// <summary>
            /// Walks pages one index at a time without holding a lock across yields. Each step
            /// reads the next slot under the page-list read lock. Only when that slot is null does
            /// it take the write lock, recheck the slot and create the PageManager, so each index
            /// gets at most one manager. The caller may therefore change the page list between
            /// items.
            /// </summary>
            public IEnumerator<PageManager> GetEnumerator()
            {
                // Carried across separate lock scopes, because each iterator step releases its
                // locks before yielding.
                PageManager nextPage;
                // PreventDispose keeps the document from being disposed while the page-list lock
                // is held and the slots are read.
                using (_document.PreventDispose())
                {
                    // ReSharper disable once UnusedVariable
                    using (GetResources().PageList.Read.Acquire())
                    {
                        // An empty document yields nothing.
                        if (_pageCount == 0)
                        {
                            yield break;
                        }
                        nextPage = _pageManagers[0];
                    }
                }

                // Slot 0 has no manager yet. The write lock is taken and the count and slot are
                // checked again, because the list may have changed after the read lock was
                // released.
                if (nextPage == null)
                {
                    using (_document.PreventDispose())
                    {
                        // ReSharper disable once UnusedVariable
                        using (GetResources().PageList.Write.Acquire())
                        {
                            if (_pageCount == 0)
                            {
                                yield break;
                            }
                            nextPage = _pageManagers[0];
                            if (nextPage == null)
                            {
                                // Stored back into the slot so that later enumerations reuse this
                                // manager instead of creating another for index 0.
                                _pageManagers[0] = nextPage = new PageManager(this, GetResources(), _document, 0);
                            }
                        }
                    }
                }

                // Holds every manager yielded so far. If the current page starts disposal (is
                // removed) while the caller holds it, its index can no longer be used, and the
                // walk resumes after the most recent yielded page that still survives.
                var stack = new Stack<PageManager>();
                while (nextPage != null)
                {
                    // Yielded outside all locks, so the caller's work on the page never runs under
                    // the page-list lock.
                    yield return nextPage;

                    stack.Push(nextPage);
                    PageManager followingPage;
                    using (_document.PreventDispose())
                    {
                        // ReSharper disable once UnusedVariable
                        using (GetResources().PageList.Read.Acquire())
                        {
                            // Pops disposed pages until a live one is on top. Example: after
                            // yielding pages 0, 1 and 2, page 2 is deleted; 2 is popped, 1 is
                            // peeked and stays on the stack, and the next index becomes page 1's
                            // current index + 1. If every yielded page was disposed, nextPage
                            // becomes null.
                            while (nextPage != null && nextPage.DisposalStarted)
                            {
                                stack.Pop();
                                nextPage = stack.Count == 0 ? null : stack.Peek();
                            }

                            int nextIndex;
                            if (nextPage == null)
                            {
                                // With no surviving yielded page, the walk resumes at index 0.
                                nextIndex = 0;
                            }
                            else
                            {
                                // Uses the page's current index, which may have shifted since it
                                // was yielded, so the walk follows the list's present order.
                                nextIndex = nextPage.GetPageIndex() + 1;
                            }

                            // Stops once the next index is past the current page count, which can
                            // shrink during enumeration.
                            if (nextIndex >= _pageCount)
                            {
                                yield break;
                            }

                            followingPage = _pageManagers[nextIndex];
                        }
                    }

                    // The slot was empty. Under the write lock, the disposal walk and the index
                    // calculation are repeated, because the list may have changed after the read
                    // lock was released.
                    if (followingPage == null)
                    {
                        using (_document.PreventDispose())
                        {
                            // ReSharper disable once UnusedVariable
                            using (GetResources().PageList.Write.Acquire())
                            {
                                while (nextPage != null && nextPage.DisposalStarted)
                                {
                                    stack.Pop();
                                    nextPage = stack.Count == 0 ? null : stack.Peek();
                                }

                                int nextIndex;
                                if (nextPage == null)
                                {
                                    nextIndex = 0;
                                }
                                else
                                {
                                    nextIndex = nextPage.GetPageIndex() + 1;
                                }

                                if (nextIndex >= _pageCount)
                                {
                                    yield break;
                                }

                                followingPage = _pageManagers[nextIndex];
                                if (followingPage == null)
                                {
                                    // Creates and stores the manager for this index so that
                                    // concurrent and later enumerations share it.
                                    _pageManagers[nextIndex] =
                                        followingPage = new PageManager(this, GetResources(), _document, nextIndex);
                                }
                            }
                        }
                    }

                    // The new or existing manager becomes the next page to yield, and its index
                    // anchors the following step.
                    nextPage = followingPage;
                }
            }

            /// <summary>
            /// Enumerates only the page managers that have already been created, skipping those whose disposal has
            /// started.
            /// </summary>
            public IEnumerable<PageManager> GetLoadedPageManagers()
            {
                // Finds the first slot that already holds a manager; null slots are skipped and
                // nothing is created.
                PageManager nextPage = null;
                using (_document.PreventDispose())
                {
                    // ReSharper disable once UnusedVariable
                    using (GetResources().PageList.Read.Acquire())
                    {
                        // The loop stops at the first non-null slot or at the end of the list.
                        for (var index = 0; index < _pageCount && nextPage == null; index++)
                        {
                            nextPage = _pageManagers[index];
                        }
                    }
                }

                // No manager has been created yet, so the sequence is empty.
                if (nextPage == null)
                {
                    yield break;
                }

                // Same recovery scheme as GetEnumerator: if a yielded page was disposed, the walk
                // continues after the latest yielded page that survives, or from 0 if none does.
                var stack = new Stack<PageManager>();
                while (nextPage != null)
                {
                    yield return nextPage;

                    stack.Push(nextPage);
                    PageManager followingPage = null;
                    using (_document.PreventDispose())
                    {
                        // ReSharper disable once UnusedVariable
                        using (GetResources().PageList.Read.Acquire())
                        {
                            while (nextPage != null && nextPage.DisposalStarted)
                            {
                                stack.Pop();
                                nextPage = stack.Count == 0 ? null : stack.Peek();
                            }

                            int startIndex;
                            if (nextPage == null)
                            {
                                startIndex = 0;
                            }
                            else
                            {
                                startIndex = nextPage.GetPageIndex() + 1;
                            }

                            // Scans forward past null slots. Example: slots [m0, null, m2]; after
                            // m0 the scan starts at 1, finds null, then returns m2 at index 2.
                            for (var index = startIndex; index < _pageCount && followingPage == null; index++)
                            {
                                followingPage = _pageManagers[index];
                            }
                        }
                    }

                    // A null result means no loaded manager remains after the anchor, which ends
                    // the loop.
                    nextPage = followingPage;
                }
            }
        }

        /// <summary>
        /// Manages a single page of a PDFium document (see <see cref="PDFiumDocument"/>): loads it on demand and
        /// caches its size, label, rotation, media box and crop box.
        /// </summary>
        private partial class PageManager : LockableDisposableBase
        {
            /// <summary>
            /// Created on first use by GetPublicPageResources.
            /// </summary>
            private PublicPageResources _lazyPublicPageResources;
            /// <summary>
            /// Created on first use by GetDynamicPageResources, on top of the public resources; it
            /// supplies the rotation, media box, crop box, content and page-object locks.
            /// </summary>
            private DynamicPageResources _lazyDynamicPageResources;
            private readonly PageManagerCollection _pageManagerCollection;
            private readonly PageManagerCollection.PageCollectionResources _resources;
            private readonly PDFiumDocument _owningDocument;
            /// <summary>
            /// The page's position in the document. It changes through SetPageIndex when pages
            /// move, and LoadPage, GetCachedSize and LoadPageLabel pass it to PDFium.
            /// </summary>
            private int _pageIndex;
            /// <summary>
            /// Guards the lazy load of _hfpdfPage and the check-then-regenerate step in
            /// GenerateContent.
            /// </summary>
            private readonly object _hfpdfPageLock = new object();
            /// <summary>
            /// Native page handle. It stays null until first needed, unless a preloaded handle was
            /// passed to the constructor.
            /// </summary>
            private API.HFPDFPage _hfpdfPage;
            /// <summary>
            /// Set by the rotation, media box and crop box setters. Cleared only after
            /// FPDFPage_GenerateContent has run.
            /// </summary>
            private bool _generateContentToBePerformed;
            /// <summary>
            /// Number of RegisterReference calls not yet matched by ReleaseReference. While it is
            /// above zero, the character list is strongly cached.
            /// </summary>
            private int _handleCacheReferenceCount;
            private readonly object _cachedInitialPageSizeLock = new object();
            /// <summary>
            /// Null until the size is first read. SetRotation resets it so that the next read
            /// queries PDFium again.
            /// </summary>
            private Size _cachedInitialPageSize;
            private string _pageLabel;
            /// <summary>
            /// Null until the rotation is read from the page or set.
            /// </summary>
            private PageRotation? _desiredRotation;
            /// <summary>
            /// Separate flags record whether the media and crop boxes have been computed, so the
            /// cached Rectangle fields are trusted only when their flag is set.
            /// </summary>
            private bool _mediaBoxCached;
            private Rectangle _cachedMediaBox;
            private bool _cropBoxCached;
            private Rectangle _cachedCropBox;
            /// <summary>
            /// Character list held in a WeakCache. RegisterReference and ReleaseReference switch it
            /// to strong caching while references exist.
            /// </summary>
            private readonly WeakCache<ReadOnlyCollection<TextCharacter>> _characterList = new WeakCache<ReadOnlyCollection<TextCharacter>>();
            private readonly object _characterListLock = new object();
            private PageObjectsCollection _pageObjects;
            private int? _cachedPageObjectCount;

            public PublicPageResources GetPublicPageResources()
            {
                // Built from the collection's resources on first call, then reused.
                return _lazyPublicPageResources ?? (_lazyPublicPageResources = new PublicPageResources(_resources));
            }

            private DynamicPageResources GetDynamicPageResources()
            {
                return _lazyDynamicPageResources ?? (_lazyDynamicPageResources = new DynamicPageResources(GetPublicPageResources()));
            }

            public PDFiumDocument GetOwningDocument()
            {
                return _owningDocument;
            }

            /// <summary>
            /// A preloaded handle lets a page that is already open be adopted without loading it
            /// again.
            /// </summary>
            public PageManager(PageManagerCollection pageManagerCollection, PageManagerCollection.PageCollectionResources resources, PDFiumDocument document, int position, API.HFPDFPage preloadedHFPDFPage = null) : base(document)
            {
                _hfpdfPage = preloadedHFPDFPage;
                if (_hfpdfPage != null)
                {
                    // Suppresses the handle's finalizer, so the handle is not finalized on its
                    // own. GetHfpdfPage does the same for handles it loads.
                    GC.SuppressFinalize(_hfpdfPage);
                }
                _pageManagerCollection = pageManagerCollection;
                _resources = resources;
                _owningDocument = document;
                _pageIndex = position;
            }

            /// <summary>
            /// The index of this page in the parent document.
            /// </summary>
            public int GetPageIndex()
            {
                // While the collection reports page indices as not ready, the index is read under
                // the page-list read lock, so it is taken only when no writer holds that lock.
                // Once indices are ready, a plain read is used.
                if (!_pageManagerCollection.PageIndicesReady())
                {
                    // ReSharper disable once UnusedVariable
                    using (GetOwningDocument().GetPdfiumResources().GetPageListAccess().Read.Acquire())
                    {
                        return Volatile.Read(ref _pageIndex);
                    }
                }
                else
                {
                    return _pageIndex;
                }
            }

            public void SetPageIndex(int value)
            {
                // A volatile write, which pairs with the volatile read in GetPageIndex.
                Volatile.Write(ref _pageIndex, value);
            }

            /// <summary>
            /// Reads the index with no lock and no volatile read.
            /// </summary>
            public int GetPageIndexUnsynchronized()
            {
                return _pageIndex;
            }

            private void KeepPageAlive()
            {
                // Calling GetHfpdfPage forces the page to load. KeepAlive keeps the returned
                // handle reachable until this point.
                GC.KeepAlive(GetHfpdfPage());
            }

            /// <summary>
            /// Lock order is the ThreadUnsafeLibraries write lock, then page-list read together
            /// with document write. Holding the page-list read lock keeps _pageIndex from changing
            /// while the page is loaded at that index.
            /// </summary>
            private API.HFPDFPage LoadPage()
            {
                using (PreventDispose())
                {
                    using (ThreadUnsafeLibraries.Instance.Lock.Write.Acquire())
                    {
                        // ReSharper disable once UnusedVariable
                        using (GetOwningDocument().GetPdfiumResources().GetPageListAccess().Read.And(GetOwningDocument().GetPdfiumResources().GetDocumentAccess().Write).Acquire())
                        {
                            return API.FPDF_LoadPage(GetOwningDocument().Handle, _pageIndex);
                        }
                    }
                }
            }

            /// <summary>
            /// Double-checked lazy load: an unlocked fast path, then a recheck under
            /// _hfpdfPageLock, so concurrent callers load the page only once.
            /// </summary>
            private API.HFPDFPage GetHfpdfPage()
            {
                if (_hfpdfPage != null)
                {
                    return _hfpdfPage;
                }
                lock (_hfpdfPageLock)
                {
                    if (_hfpdfPage != null)
                    {
                        return _hfpdfPage;
                    }
                    _hfpdfPage = LoadPage();
                    GC.SuppressFinalize(_hfpdfPage);
                    return _hfpdfPage;
                }
            }

            private void MarkContentToBeGenerated()
            {
                // Checks first so that a flag already set is not written again.
                if (!_generateContentToBePerformed)
                {
                    Volatile.Write(ref _generateContentToBePerformed, true);
                }
            }

            private void GenerateContentIfNeeded(API.HFPDFPage page)
            {
                // Regenerates only when a setter has marked changes. It takes page-list write,
                // document write, page-objects read and content write locks, so no page-list,
                // document or content writers or page-object writers can hold them while content
                // is rebuilt.
                if (_generateContentToBePerformed)
                {
                    using (ThreadUnsafeLibraries.Instance.Lock.Write.Acquire())
                    {
                        // ReSharper disable once UnusedVariable
                        using (GetOwningDocument().GetPdfiumResources().GetPageListAccess().Write.And(GetOwningDocument().GetPdfiumResources().GetDocumentAccess().Write, GetDynamicPageResources().PageObjectsAccess.Read, GetDynamicPageResources().ContentAccess.Write).Acquire())
                        {
                            API.FPDFPage_GenerateContent(page);
                            // Cleared inside the locks, after generation succeeds. If
                            // FPDFPage_GenerateContent throws, the flag stays set.
                            _generateContentToBePerformed = false;
                        }
                    }
                }
            }

            /// <summary>
            /// Refuses new references once disposal has started. Otherwise it increments the count,
            /// enables strong caching of the character list, and loads the page, so the handle
            /// exists when the last reference is released.
            /// </summary>
            public void RegisterReference()
            {
                if (DisposalStarted)
                {
                    throw new InvalidOperationException("Unable to register a reference in this PageManager, as its disposal already started");
                }
                Interlocked.Increment(ref _handleCacheReferenceCount);
                _characterList.StronglyCache = true;
                // Makes the count and StronglyCache writes visible to other threads before the
                // page is loaded.
                Thread.MemoryBarrier();
                KeepPageAlive();
            }

            public void ReleaseReference()
            {
                // Only the release that brings the count to zero does cleanup.
                if (Interlocked.Decrement(ref _handleCacheReferenceCount) == 0)
                {
                    _characterList.StronglyCache = false;

                    // Another thread may have registered between the decrement and the
                    // StronglyCache write. Example: A takes the count from 1 to 0, B registers (0
                    // to 1) and sets true, then A sets false; A's recheck sees 1 and restores
                    // strong caching.
                    if (Volatile.Read(ref _handleCacheReferenceCount) > 0)
                    {
                        _characterList.StronglyCache = true;
                        return;
                    }
                    // A manager that is being disposed does not regenerate its content.
                    if (DisposalStarted)
                    {
                        return;
                    }
                    // The document may have been disposed, this is just best-effort cleanup.
                    try
                    {
                        using (PreventDispose())
                        {
                            // Flushes pending rotation or box changes to the page content once
                            // nobody holds a reference. If the document was already disposed,
                            // PreventDispose throws and the catch below ignores it.
                            GenerateContentIfNeeded(_hfpdfPage);
                        }
                    }
                    catch (ObjectDisposedException)
                    {
                        // Do nothing
                    }
                }
            }

            /// <summary>
            /// Regenerates the page content if the page is loaded and changes are pending.
            /// </summary>
            public void GenerateContent()
            {
                // Unlocked fast path, repeated under _hfpdfPageLock. This never loads the page: an
                // unloaded page cannot have pending changes from the setters, since they all load
                // it.
                if (_hfpdfPage == null || !_generateContentToBePerformed)
                {
                    return;
                }
                lock (_hfpdfPageLock)
                {
                    if (_hfpdfPage == null || !_generateContentToBePerformed)
                    {
                        return;
                    }
                    using (PreventDispose())
                    {
                        GenerateContentIfNeeded(_hfpdfPage);
                    }
                }
            }

            // Initial page size is also known as normal, unrotated size
            public Size GetInitialPageSize()
            {
                // Double-checked under _cachedInitialPageSizeLock. The first call loads the page
                // and reads its width and height from PDFium.
                if (_cachedInitialPageSize != null)
                {
                    return _cachedInitialPageSize;
                }
                API.HFPDFPage page;
                Size result;
                lock (_cachedInitialPageSizeLock)
                {
                    if (_cachedInitialPageSize != null)
                    {
                        return _cachedInitialPageSize;
                    }
                    using (PreventDispose())
                    {
                        page = GetHfpdfPage();
                        _cachedInitialPageSize =
                            result = new Size(API.FPDF_GetPageWidth(page), API.FPDF_GetPageHeight(page));
                        return result;
                    }
                }
            }

            /// <summary>
            /// 90 and 270 degree rotations, or any value other than none or 180, swap width and
            /// height. Example: 612 x 792 rotated 90 degrees gives 792 x 612.
            /// </summary>
            private static Size MakeSizeRotationAware(Size size, PageRotation pageRotation)
            {
                switch (pageRotation)
                {
                    case PageRotation.NoRotation:
                    case PageRotation.Clockwise180Degrees:
                        return size;
                }
                return new Size(size.Height, size.Width);
            }

            /// <summary>
            /// The size of the page, with width and height swapped when the page is rotated by 90 degrees.
            /// </summary>
            public Size GetPageSize()
            {
                // Combines the cached or loaded initial size with the cached or loaded rotation.
                return MakeSizeRotationAware(GetInitialPageSize(), GetRotation());
            }

            /// <summary>
            /// Returns the page size, using cached values where possible and otherwise reading the size without
            /// loading the page.
            /// </summary>
            /// <param name="rotationAware">If provided and true, returns the page size with consideration to the
            /// page's rotation.</param>
            public Size GetCachedSize(bool rotationAware = false)
            {
                // Fallback order: first the cached size (rotated only if the rotation is already
                // cached), then the loaded page, then GetPageSize when rotation is wanted, and
                // last PDFium's by-index size query, which does not load the page.
                var value = _cachedInitialPageSize;
                if (value != null)
                {
                    if (!rotationAware)
                    {
                        return value;
                    }
                    // With no cached rotation, a rotation-aware request falls through to paths
                    // that can read it.
                    var rotation = _desiredRotation;
                    if (rotation != null)
                    {
                        return MakeSizeRotationAware(value, rotation.Value);
                    }
                }
                if (_hfpdfPage != null)
                {
                    // Takes _hfpdfPageLock and rechecks the handle. If the page is loaded, the
                    // normal getters cost no extra load.
                    lock (_hfpdfPageLock)
                    {
                        if (_hfpdfPage != null)
                        {
                            return rotationAware ? GetPageSize() : GetInitialPageSize();
                        }
                    }
                }
                if (rotationAware)
                {
                    // Rotation needs the page handle, so this path loads the page.
                    return GetPageSize();
                }
                using (PreventDispose())
                {
                    using (ThreadUnsafeLibraries.Instance.Lock.Write.Acquire())
                    {
                        // ReSharper disable once UnusedVariable
                        using (GetOwningDocument().GetPdfiumResources().GetPageListAccess().Read.And(GetOwningDocument().GetPdfiumResources().GetDocumentAccess().Write).Acquire())
                        {
                            // An index at or past the current count means this page was removed
                            // from the document.
                            if (_pageIndex >= _pageManagerCollection.Count)
                            {
                                throw new ObjectDisposedException("PageManager", "The page has been deleted.");
                            }
                            // The by-index size is cached, so later GetInitialPageSize calls
                            // return it without loading the page.
                            return _cachedInitialPageSize = API.FPDF_GetPageSizeByIndex(GetOwningDocument().Handle, _pageIndex).ToSize();
                        }
                    }
                }
            }

            /// <summary>
            /// The label applied to this page.
            /// </summary>
            public string PageLabel
            {
                get
                {
                    // Loaded from PDFium on first read, then cached.
                    return _pageLabel ?? (_pageLabel = LoadPageLabel());
                }
            }

            private string LoadPageLabel()
            {
                using (PreventDispose())
                {
                    using (ThreadUnsafeLibraries.Instance.Lock.Write.Acquire())
                    {
                        // ReSharper disable once UnusedVariable
                        using (GetOwningDocument().GetPdfiumResources().GetPageListAccess().Read.And(GetOwningDocument().GetPdfiumResources().GetDocumentAccess().Read).Acquire())
                        {
                            // _pageIndex must be current for PDFium to return the label of the
                            // right page.
                            Assert.That(_pageManagerCollection.PageIndicesReady(), "_pageManagerCollection.PageIndicesReady");
                            return API.FPDF_GetPageLabel(GetOwningDocument().Handle, _pageIndex);
                        }
                    }
                }
            }

            /// <summary>
            /// The rotation applied to this page.
            /// </summary>
            public PageRotation GetRotation()
            {
                // After the first read or SetRotation, the cached value is returned with no
                // locking.
                if (_desiredRotation != null)
                {
                    return _desiredRotation.Value;
                }

                using (this.PreventDispose())
                {
                    // The page is loaded before the library lock is taken, because LoadPage
                    // acquires that lock itself.
                    var page = GetHfpdfPage();
                    using (ThreadUnsafeLibraries.Instance.Lock.Write.Acquire())
                    {
                        // ReSharper disable once UnusedVariable
                        using (GetDynamicPageResources().RotationAccess.Read.Acquire())
                        {
                            // PDFium's rotation value is converted to PageRotation and cached.
                            _desiredRotation = PDFiumDocument.FromApiPageRotation(API.FPDFPage_GetRotation(page));
                            return _desiredRotation.Value;
                        }
                    }
                }
            }

            /// <summary>
            /// Sets the rotation of this page and marks its content to be regenerated.
            /// </summary>
            public void SetRotation(PageRotation value)
            {
                // Setting the current rotation is a no-op. The check is repeated under the
                // RotationAccess write lock.
                if (_desiredRotation.HasValue && _desiredRotation.Value == value)
                {
                    return;
                }
                using (PreventDispose())
                {
                    var page = GetHfpdfPage();
                    using (ThreadUnsafeLibraries.Instance.Lock.Write.Acquire())
                    {
                        // ReSharper disable once UnusedVariable
                        using (GetDynamicPageResources().RotationAccess.Write.Acquire())
                        {
                            if (_desiredRotation.HasValue && _desiredRotation.Value == value)
                            {
                                return;
                            }
                            _desiredRotation = value;
                            // Clears the cached size so that the next size read queries PDFium
                            // again.
                            _cachedInitialPageSize = null;
                            API.FPDFPage_SetRotation(page, PDFiumDocument.ToApiPageRotation(value));
                            // PDFium only changes the page object, so the content is marked for
                            // regeneration on GenerateContent or the last ReleaseReference.
                            MarkContentToBeGenerated();
                        }
                    }
                }
            }

            /// <summary>
            /// Reads the media box in raw page-data coordinates. When PDFium returns none, it
            /// asserts and falls back to the edges 0, 612, 792, 0.
            /// </summary>
            private Rectangle GetRawMediaBox()
            {
                API.FPDF_RECTF rect;
                rect = API.FPDFPage_GetMediaBox(GetHfpdfPage());
                Assert.That(rect != null, "Malformed PDF: provides no MediaBox");
                if (rect != null)
                {
                    return Rectangle.FromEdges(rect.Left, rect.Right, rect.Top, rect.Bottom, true);
                }
                else
                {
                    return Rectangle.FromEdges(0, 612, 792, 0, true);
                }
            }

            /// <summary>
            /// Returns the raw media box multiplied by the GetPageTransform matrix and caches it.
            /// The raw read and the matrix are obtained before the library lock is taken.
            /// </summary>
            public Rectangle GetMediaBox()
            {
                if (_mediaBoxCached)
                {
                    return _cachedMediaBox;
                }
                using (this.PreventDispose())
                {
                    var pageDataRect = GetRawMediaBox();
                    var pageMatrix = GetPageTransform();
                    using (ThreadUnsafeLibraries.Instance.Lock.Write.Acquire())
                    {
                        // ReSharper disable once UnusedVariable
                        using (GetDynamicPageResources().MediaBoxAccess.Read.Acquire())
                        {
                            // Another thread may have filled the cache while this one waited for
                            // the locks.
                            if (_mediaBoxCached)
                            {
                                return _cachedMediaBox;
                            }
                            _cachedMediaBox = pageMatrix * pageDataRect;
                            _mediaBoxCached = true;
                            return _cachedMediaBox;
                        }
                    }
                }
            }

            public void SetMediaBox(Rectangle value)
            {
                // Null is rejected, and a box equal to the current one changes nothing.
                if (value == null)
                {
                    throw new ArgumentNullException(nameof(value), "MediaBox cannot be set to null.");
                }
                if (GetMediaBox() == value)
                {
                    return;
                }
                using (PreventDispose())
                {
                    var page = GetHfpdfPage();
                    // The inverse transform maps the given box back to raw page-data coordinates
                    // for PDFium.
                    var invertPageMatrix = GetInversePageTransform();
                    using (ThreadUnsafeLibraries.Instance.Lock.Write.Acquire())
                    {
                        // ReSharper disable once UnusedVariable
                        using (GetDynamicPageResources().MediaBoxAccess.Write.Acquire())
                        {
                            if (_cachedMediaBox == value)
                            {
                                return;
                            }
                            var rect = API.FPDF_RECTF.FromRectangle(value, invertPageMatrix);
                            API.FPDFPage_SetMediaBox(page, rect);
                            // The cache keeps the value as given, so GetMediaBox returns it
                            // exactly rather than a transformed round trip.
                            _cachedMediaBox = value;
                            _mediaBoxCached = true;
                            // The new box is written into the page and the content is marked for
                            // regeneration, like SetRotation.
                            MarkContentToBeGenerated();
                        }
                    }
                }
            }

            /// <summary>
            /// Uses the raw media box when the page defines no crop box.
            /// </summary>
            private Rectangle GetRawCropBox()
            {
                var rect = API.FPDFPage_GetCropBox(GetHfpdfPage());
                if (rect != null)
                {
                    return Rectangle.FromEdges(rect.Left, rect.Right, rect.Top, rect.Bottom, true);
                }
                else
                {
                    return GetRawMediaBox();
                }
            }

            /// <summary>
            /// Same caching and locking pattern as GetMediaBox, but under CropBoxAccess, with the
            /// raw crop box transformed by the page matrix.
            /// </summary>
            public Rectangle GetCropBox()
            {
                if (_cropBoxCached)
                {
                    return _cachedCropBox;
                }

                using (this.PreventDispose())
                {
                    var pageDataCropRect = this.GetRawCropBox();
                    var pageMatrix = GetPageTransform();
                    using (ThreadUnsafeLibraries.Instance.Lock.Write.Acquire())
                    {
                        // ReSharper disable once UnusedVariable
                        using (GetDynamicPageResources().CropBoxAccess.Read.Acquire())
                        {
                            if (_cropBoxCached)
                            {
                                return _cachedCropBox;
                            }
                            _cachedCropBox = pageMatrix * pageDataCropRect;
                            _cropBoxCached = true;
                            return _cachedCropBox;
                        }
                    }
                }
            }

            /// <summary>
            /// Mirrors SetMediaBox. A null box is rejected, an equal box is ignored, and the value
            /// is written through the inverse transform, cached exactly as given, and marked for
            /// content regeneration.
            /// </summary>
            public void SetCropBox(Rectangle value)
            {
                if (value == null)
                {
                    throw new ArgumentNullException(nameof(value), "CropBox cannot be set to null.");
                }
                if (GetCropBox() == value)
                {
                    return;
                }
                using (PreventDispose())
                {
                    var page = GetHfpdfPage();
                    var invertPageMatrix = GetInversePageTransform();
                    using (ThreadUnsafeLibraries.Instance.Lock.Write.Acquire())
                    {
                        // ReSharper disable once UnusedVariable
                        using (GetDynamicPageResources().CropBoxAccess.Write.Acquire())
                        {
                            if (_cachedCropBox == value)
                            {
                                return;
                            }
                            var rect = API.FPDF_RECTF.FromRectangle(value, invertPageMatrix);
                            API.FPDFPage_SetCropBox(page, rect);
                            _cachedCropBox = value;
                            _cropBoxCached = true;
                            MarkContentToBeGenerated();
                        }
                    }
                }
            }
        }
    }
}
