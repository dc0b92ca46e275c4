/*
 * Loads a PDF through PDFium, exposes its pages as bindable Page objects, and keeps bitmaps at the
 * viewer's width for a window of pages around the visible ones. Setting the width, scroll offset
 * or viewport fraction runs Render on the caller's thread. Render finds the visible pages, places
 * a caching range of _capacity pages around them, swaps in small cached bitmaps, drops bitmaps
 * that fall outside the range, then publishes the range under _bitmapSourcesLock and starts a
 * background thread if none is running. That thread takes each published range, clears bitmaps
 * outside it, renders the missing pages nearest the visible ones first, then adds a small bitmap
 * per page to _bitmapSources in page order, and exits after about 15 seconds with no new range.
 * Dispose cancels the thread, waits briefly for it, then disposes the document and clears all
 * bitmaps.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Media.Imaging;
using Lornetec.ExceptionHandling;
using Lornetec.PDF.Common;
using Lornetec.PDF.Common.Primitives;
using Lornetec.PDF.PDFium;
using Lornetec.PDF.PDFium.Dtos;
using Lornetec.Utilities.NetStandard.Algorithms;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Disposable;
using Lornetec.Utilities.NetStandard.Extensions;
using Size = Lornetec.PDF.Common.Primitives.Size;
using PixelFormats = System.Windows.Media.PixelFormats;
using NetFrameworkUtils = Lornetec.Utilities.NetFramework.Utils;
using NetStandardUtils = Lornetec.Utilities.NetStandard.Utils;
using static Lornetec.PDF.PDFium.PDFiumDocument;

namespace Lornetec.PDF.UI;

/// <summary>Renders a PDF as a number of <em>pages</em>, which can be data-bound in XAML.</summary>
/// <remarks>
/// <para>To make sure you don't leave behind unmanaged memory, this type should be
/// <see cref="IDisposable.Dispose">disposed</see> as soon as it is no longer relevant.</para>
/// <para>The rendering algorithm optimizes for display in a scrolling viewer, and pages
/// far away from the <see cref="PDFRenderer.ViewerScrollOffsetFraction">current scroll position</see>
/// won't <em>initially</em> have bitmaps rendered for them, to keep memory usage under control.</para>
/// </remarks>
public class PDFRenderer : DisposableBase, INotifyPropertyChanged
{
    #region Fields

    /// <summary>
    /// Passed as DPI to the full-size BitmapSource.Create calls, so one bitmap pixel lays out as
    /// one WPF device-independent unit.
    /// </summary>
    private const double RenderingDpi = 96;

    private readonly PDFiumDocument _pdf;
    /// <summary>
    /// The same RenderedPage instances as _readOnlyPages, kept with their concrete type so the
    /// renderer can call SetBitmap, ClearBitmap and SetRenderWidth.
    /// </summary>
    private readonly ReadOnlyCollection<RenderedPage> _pages;
    private readonly ReadOnlyObservableCollection<Page> _readOnlyPages;
    /// <summary>
    /// Taken by both Render and the background thread around changes to page bitmaps and additions
    /// to _bitmapSources.
    /// </summary>
    private readonly object _lockScopeForBitmaps;
    /// <summary>
    /// Widest page in points; each page's render width is the viewer width scaled by its own width
    /// over this, so the widest page fills the viewer.
    /// </summary>
    private readonly double _maxWidth;
    /// <summary>
    /// Average of the height-to-width ratios picked by OrderStatistics.UpperOctile; Render uses it
    /// to estimate the pixel count of one page at the current width.
    /// </summary>
    private readonly double _averageAspect;
    private readonly double _totalHeight;
    /// <summary>
    /// Running sum of page heights, so entry i is the bottom edge of page i in points from the top
    /// of the document; heights 800 and 600 give 800 and 1400.
    /// </summary>
    private readonly List<double> _bottomOfPagesPoints;
    /// <summary>
    /// Small per-page bitmaps indexed by page index and appended in page order by the background
    /// thread; Render copies one onto a visible page that has no bitmap or a much narrower one.
    /// </summary>
    private readonly List<BitmapSource> _bitmapSources;

    private readonly long _totalMegapixelBudget;
    /// <summary>
    /// Running total of 4 × width × height for bitmaps attached to pages, changed with Interlocked
    /// from both the UI side and the background thread.
    /// </summary>
    private long _usedMegapixels;
    /// <summary>
    /// Two thirds of the total budget; Render divides it by the estimated cost of one page to get
    /// _capacity.
    /// </summary>
    private readonly long _maxMegapixelsPerFrame;
    /// <summary>
    /// Per-page share of the spare budget, rounded up: a budget of 300 with 7 pages gives spare 100
    /// and (100 + 6) / 7 = 15.
    /// </summary>
    private readonly long _thumbnailMegapixelsPerPage;

    /// <summary>
    /// Width used until the view reports its real size.
    /// </summary>
    private int _viewerWidthPixels = 500;
    private double _viewerScrollOffsetFraction;
    private double _viewerViewportSizeFraction = 0.1;

    /// <summary>
    /// Cancelled on dispose so the background thread's ThrowIfCancellationRequested calls end its
    /// loop.
    /// </summary>
    private readonly CancellationTokenSource _cancellationTokenSource = new();

    private readonly object _threadStateLock = new();
    /// <summary>
    /// True while a background thread is considered running; set by ToggleThread and cleared by the
    /// thread itself before it exits, both under _threadStateLock.
    /// </summary>
    private bool _threadState;
    private Thread? _thread;

    /// <summary>
    /// Visible page range, both ends inclusive, recomputed by Render from the scroll position.
    /// </summary>
    private int _firstPageIndex;
    private int _lastPageIndex;
    /// <summary>
    /// Number of pages allowed to hold full-width bitmaps at the same time.
    /// </summary>
    private int _capacity;
    private readonly object _bitmapSourcesLock = new();
    /// <summary>
    /// Caching range is [_firstValidPageChachingIndex, _lastValidPageChachingIndex); Render sets
    /// _cachingRangeValid after publishing a new range, the thread resets it when it takes the
    /// range, and the thread's loops stop early once it turns true again.
    /// </summary>
    private int _firstValidPageChachingIndex;
    private int _lastValidPageChachingIndex;
    private bool _cachingRangeValid = true;

    /// <summary>
    /// Shared across all instances, so forced collections count renders from every renderer.
    /// </summary>
    private static int _blockingCollectCounter;

    /// <summary>
    /// Page renders hold the read lock; dispose takes the upgradeable and then the write lock, so
    /// it waits for a render in progress to finish.
    /// </summary>
    private readonly ReaderWriterLockSlim _isDisposedLock = new(LockRecursionPolicy.SupportsRecursion);
    private bool _isDisposed;
    #endregion

    /// <summary>Construct from PDF data and optional full path to the corresponding file.</summary>
    public PDFRenderer(PDFContentSource contentSource)
    {
        _bitmapSources = new();
        _lockScopeForBitmaps = new();

        _pdf = LoadPdfDocument(contentSource);
        var renderPages =
            _pdf.PageSizes.Select((pageSize, index) =>
                new RenderedPage(index, pageSize.Width, pageSize.Height)).ToList();
        _pages = renderPages.AsReadOnly();
        // Bindings see the pages only through the abstract Page type.
        _readOnlyPages = renderPages.Cast<Page>().ToReadOnlyObservableCollection();

        // The document needs at least one page: Max on an empty list throws.
        _maxWidth = renderPages.Max(page => page.WidthPoints);
        _totalHeight = renderPages.Sum(page => page.HeightPoints);
        _bottomOfPagesPoints = renderPages.SelectAggregate(0.0, (point, page) => point + page.HeightPoints).ToList();

        _averageAspect = OrderStatistics.UpperOctile(_pages.Select(page => page.HeightPoints / page.WidthPoints)).Average();

        _totalMegapixelBudget = GetTotalMegapixelBudget();
        _usedMegapixels = 0;
        // Documents with fewer than 100 pages keep a third of the budget for small bitmaps; larger
        // ones keep half.
        var spareMegapixelBudget = (_readOnlyPages.Count < 100 ? _totalMegapixelBudget / 3 : _totalMegapixelBudget / 2);
        _maxMegapixelsPerFrame = _totalMegapixelBudget * 2 / 3;
        // Ceiling division, so the shares over all pages add up to at least the spare budget.
        _thumbnailMegapixelsPerPage = (spareMegapixelBudget + _readOnlyPages.Count - 1) / _readOnlyPages.Count;
    }

    /// <summary>Pages in the loaded PDF</summary>
    public ReadOnlyObservableCollection<Page> Pages => _readOnlyPages;

    /// <summary>Horizontal size available for rendering, in pixels.</summary>
    /// <remarks>Set this property dynamically when the size of the display changes!</remarks>
    public int ViewerWidthPixels
    {
        get => _viewerWidthPixels;

        set
        {
            // Repeated values do nothing, which keeps layout passes that report the same width
            // from re-rendering.
            if (_viewerWidthPixels == value) return;

            _viewerWidthPixels = value;
            OnPropertyChanged(nameof(ViewerWidthPixels));

            // A zero or negative width is stored and announced but triggers no rendering, since
            // the capacity formula divides by a pixel estimate based on it.
            if (_viewerWidthPixels > 0) Render(updateCapacity: true, renderPages: true);
        }
    }

    /// <summary>Scroll offset for a scroll viewer containing the data-bound rendered results, as a fraction of the total height.</summary>
    /// <remarks>Set this property dynamically as the user scrolls (or whatever other gestures) are performed!</remarks>
    public double ViewerScrollOffsetFraction
    {
        get => _viewerScrollOffsetFraction;

        set
        {
            // Values outside 0 to 1, NaN and infinities are dropped silently, without a change
            // notification.
            if (_viewerScrollOffsetFraction == value || double.IsNaN(value) || double.IsInfinity(value) || value < 0 || value > 1)
                return;

            _viewerScrollOffsetFraction = value;
            OnPropertyChanged(nameof(ViewerScrollOffsetFraction));

            // Scrolling changes only the visible and caching ranges; render widths and capacity
            // stay the same.
            Render(updateCapacity: false, renderPages: true);
        }
    }

    /// <summary>Height of scroll viewer containing the data-bound rendered results, as a fraction of the total height.</summary>
    /// <remarks>Set this property dynamically as the size of the scroll viewer changes!</remarks>
    public double ViewerViewportSizeFraction
    {
        get => _viewerViewportSizeFraction;

        set
        {
            // The viewport fraction must lie in (0, 1]; zero is rejected as well.
            if (_viewerViewportSizeFraction == value || double.IsNaN(value) || double.IsInfinity(value) || value > 1 || value <= 0)
                return;

            _viewerViewportSizeFraction = value;
            OnPropertyChanged(nameof(ViewerViewportSizeFraction));

            Render(updateCapacity: false, renderPages: true);
        }
    }

    /// <summary>Update the conceptual rendering window based on the scroll offset (optionally) and viewer width (optionally).</summary>
    private void Render(bool updateCapacity, bool renderPages)
    {
        // Bitmap size changes are summed here and applied to _usedMegapixels once at the end with
        // Interlocked.
        long usedMegapixelsChange = 0;
        var changed = false;
        if (renderPages)
        {
            // The scroll offset is turned into points and looked up among the page bottoms; a null
            // result falls back to page 0.
            var firstPageIndex = _bottomOfPagesPoints.BinarySearchForInfimum(ViewerScrollOffsetFraction * _totalHeight) ?? 0;
            // The bottom of the viewport is looked up the same way and one is subtracted to make
            // the index inclusive; a null result means the last page.
            var lastPageIndex = (_bottomOfPagesPoints.BinarySearchForSupremum((ViewerScrollOffsetFraction + ViewerViewportSizeFraction) * _totalHeight) ?? _pages.Count) - 1;
            if (firstPageIndex != _firstPageIndex || lastPageIndex != _lastPageIndex)
            {
                _firstPageIndex = firstPageIndex;
                _lastPageIndex = lastPageIndex;
                changed = true;
            }
        }

        if (updateCapacity)
        {
            var newWidth = _viewerWidthPixels;
            // Estimated pixels of one page at this width: width 1000 and ratio 1.3 give 1,300,000.
            var aggregatedMegapixelsPerFrame = (long)(newWidth * newWidth * _averageAspect); // Width * Width * HeightOverWidth = Width * Height
            // Pages that fit in the frame budget at 4 units per pixel: a frame budget of
            // 400,000,000 gives 400,000,000 / 1,300,000 = 307, then / 4 = 76.
            var pagesPerFrame = (int)(_maxMegapixelsPerFrame / aggregatedMegapixelsPerFrame / 4);
            var newCapacity = Math.Min(_pages.Count, pagesPerFrame);
            if (newCapacity != _capacity)
            {
                _capacity = newCapacity;
                changed = true;
            }
        }

        // A width change always rebuilds the caching range, even when capacity and visible pages
        // are unchanged, because every render width changes.
        if (changed || updateCapacity)
        {
            lock(_lockScopeForBitmaps)
            {
                // Walks the visible pages from first to last inclusive.
                foreach (var pageIndex in Enumerable.Range(_firstPageIndex, _lastPageIndex + 1 - _firstPageIndex)
                                          .Select(index => _pages[index]))
                {
                    var bitmapSource = _bitmapSources.Count > pageIndex.PageIndex ? _bitmapSources[pageIndex.PageIndex] : null;
                    // Uses the cached small bitmap when the page has none, or when the page's
                    // bitmap is more than 50 pixels narrower than the viewer and the cached one is
                    // more than 100 pixels wider; with viewer 800, page bitmap 600 and cached 720,
                    // both tests hold.
                    if (bitmapSource is not null
                        && (pageIndex.BitmapSource == null
                            || ((pageIndex.BitmapWidthPixels < ViewerWidthPixels - 50)
                                && bitmapSource.PixelWidth > pageIndex.BitmapWidthPixels + 100)))
                    {
                        usedMegapixelsChange += 4L * bitmapSource.PixelWidth * bitmapSource.PixelHeight;
                        pageIndex.SetBitmap(bitmapSource, bitmapSource.PixelWidth, bitmapSource.PixelHeight);
                    }
                }
            }

            // Start of the new caching range for the current visible pages and capacity.
            var newFirstValidPageChachingIndex = GetFirstValidPageChachingIndex(_firstPageIndex, _lastPageIndex, _capacity, _pages.Count);
            if (updateCapacity || newFirstValidPageChachingIndex != _firstValidPageChachingIndex)
            {
                var width = _viewerWidthPixels;
                lock(_lockScopeForBitmaps)
                {
                    // Pages in the old range but not in the new one lose their bitmaps: old [10,
                    // 20) and new start 14 with capacity 10 clear pages 10 to 13.
                    foreach (var pageIndex in Enumerable.Range(_firstValidPageChachingIndex, _lastValidPageChachingIndex - _firstValidPageChachingIndex).Except(Enumerable.Range(newFirstValidPageChachingIndex, _capacity)))
                    {
                        var page = _pages[pageIndex];
                        if (page.BitmapSource is not null)
                        {
                            usedMegapixelsChange -= 4L * page.BitmapWidthPixels * page.BitmapHeightPixels;
                            page.ClearBitmap();
                        }
                    }
                }

                // Width 800, a 300-point page and a 600-point widest page give a render width of
                // 400.
                foreach (var pageIndex in _pages)
                    pageIndex.SetRenderWidth((int)Math.Round(width * pageIndex.WidthPoints / _maxWidth));

                // Publishing start, end and flag together under this lock lets the thread read a
                // consistent range on its next poll.
                lock (_bitmapSourcesLock)
                {
                    _firstValidPageChachingIndex = newFirstValidPageChachingIndex;
                    _lastValidPageChachingIndex = _firstValidPageChachingIndex + _capacity;
                    _cachingRangeValid = true;
                }

                // Runs after publishing, so a thread that has just exited for lack of work is
                // replaced and sees the new range.
                ToggleThread();
            }
        }

        Interlocked.Add(ref _usedMegapixels, usedMegapixelsChange);
    }

    /// <summary>
    /// Places capacity pages around the visible range, leaning forward. Capacity 20 of 100 pages
    /// with pages 40 to 44 visible: range 5, extra (15 × 0.30000000000000004 + 0.8) truncated to 5,
    /// start 35, so 5 pages before and 10 after. With page 95 first visible, 95 − 5 + 20 reaches
    /// 100, so the start moves back to 80.
    /// </summary>
    private static int GetFirstValidPageChachingIndex(int firstPageRenderingIndex, int lastPageRenderingIndex, int capacity, int pageCount)
    {
        if (capacity >= pageCount)
            return 0;
        var renderingRange = lastPageRenderingIndex + 1 - firstPageRenderingIndex;
        // When more pages are visible than capacity allows, the range starts at the first visible
        // page and covers only part of them.
        if (renderingRange > capacity)
            return firstPageRenderingIndex;
        var extraEitherSide = (int)((capacity - renderingRange) * 0.30000000000000004 + 0.8);
        if (firstPageRenderingIndex - extraEitherSide + capacity >= pageCount)
            return pageCount - capacity;
        return Math.Max(firstPageRenderingIndex - extraEitherSide, 0);
    }

    #region Thread

    /// <summary>
    /// Only starts a thread; a running thread is left alone and picks up new ranges by polling.
    /// </summary>
    private void ToggleThread()
    {
        lock (_threadStateLock)
        {
            if (!_threadState)
            {
                _threadState = true;
                // The new thread runs the parameterless Run, which tracks _threadState on failure.
                _thread = SafetyUtils.StartThreadWithExceptionCatching("PDF Redraw Thread", Run);
            }
        }
    }

    /// <summary>
    /// Clears _threadState on any exception so the next Render can start a fresh thread;
    /// cancellation from dispose is swallowed, other exceptions are rethrown.
    /// </summary>
    private void Run()
    {
        try
        {
            Run(_cancellationTokenSource.Token);
        }
        catch (Exception ex)
        {
            _threadState = false;
            if (ex is not OperationCanceledException)
                throw;
        }
    }

    /// <summary>
    /// Polls every 15 ms for a newly published caching range and hands it out once, resetting the
    /// flag. After about 15,000 ms of polling with nothing new it clears _threadState and returns
    /// false. That clearing happens while _bitmapSourcesLock is held, so Render either publishes
    /// before the check and the thread takes the range, or publishes afterwards and ToggleThread
    /// sees _threadState false and starts a new thread.
    /// </summary>
    private bool GetCachingRangeThreadSafe(CancellationToken cancellationToken, out int cachingStartIndex, out int cachingEndIndex)
    {
        var threadDidWaitForMoreThan50Ms = 0;
        while (true)
        {
            cancellationToken.ThrowIfCancellationRequested();

            lock (_bitmapSourcesLock)
            {
                if (_cachingRangeValid)
                {
                    _cachingRangeValid = false;
                    cachingStartIndex = _firstValidPageChachingIndex;
                    cachingEndIndex = _lastValidPageChachingIndex;
                    return true; // Keep thread alive
                }

                if (threadDidWaitForMoreThan50Ms > 15_000) // ~ 15 sec
                {
                    lock (_threadStateLock)
                    {
                        _threadState = false;
                        cachingStartIndex = 0;
                        cachingEndIndex = 0;
                        return false; // Kill thread
                    }
                }
            }

            Thread.Sleep(15);
            threadDidWaitForMoreThan50Ms += 15;
        }
    }

    private void Run(CancellationToken cancellationToken)
    {
        // Each pass handles one published range; the loop ends when polling times out or
        // cancellation throws.
        while (GetCachingRangeThreadSafe(cancellationToken, out var cachingStartIndex, out var cachingEndIndex))
        {
            // Small bitmaps are wanted for every page, not only the caching range.
            var cachingCount = _pages.Count;
            var cachingRange = cachingEndIndex - cachingStartIndex;

            // Pages before the caching range and from its end onward lose their full-size bitmaps.
            foreach (var pageIndex in Enumerable.Range(0, _firstValidPageChachingIndex).Concat(Enumerable.Range(_lastValidPageChachingIndex, _pages.Count - _lastValidPageChachingIndex)))
            {
                var page = _pages[pageIndex];

                // A newer published range makes this pass stale, so it is abandoned.
                if (_cachingRangeValid) break;

                lock (_lockScopeForBitmaps)
                {
                    if (page.BitmapSource != null)
                    {
                        Interlocked.Add(ref _usedMegapixels, -(4L * page.BitmapWidthPixels * page.BitmapHeightPixels));
                        page.ClearBitmap();
                    }
                }
            }

            if (!_cachingRangeValid)
            {
                cancellationToken.ThrowIfCancellationRequested();

                // Pages in the range whose bitmap differs from their render size, skipping those
                // whose cached small bitmap is close enough to the request.
                var pixelsToRender = Enumerable.Range(cachingStartIndex, cachingRange)
                                    .Select(index => _pages[index])
                                    .Where(page => page.BitmapWidthPixels != page.RenderWidthPixels || page.BitmapHeightPixels != page.RenderHeightPixels)
                                    .Where(page => _bitmapSources.Count <= page.PageIndex || !(_bitmapSources[page.PageIndex] is { } bs && IsNearlyAsRequested(bs.PixelWidth, page.RenderWidthPixels)))
                                    .Select(p => new RenderRequest(p.PageIndex, p.RenderWidthPixels, p.RenderHeightPixels))
                                    .ToList();

                while (!_cachingRangeValid && pixelsToRender.Any())
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    var firstPageInRange = _firstPageIndex;
                    var lastPageInRange = Math.Max(firstPageInRange, _lastPageIndex);
                    // Picks the request with the lowest GetSurrounding score, so visible pages go
                    // first, middle outward, each time reading the current visible range.
                    var index = Enumerable.Range(0, pixelsToRender.Count).ArgMin(i => GetSurrounding(pixelsToRender[i], firstPageInRange, lastPageInRange));

                    // Swap with the last element and remove it, avoiding a shift of the list.
                    pixelsToRender.Swap(index, pixelsToRender.Count - 1);
                    var pixel = pixelsToRender[^1];
                    pixelsToRender.RemoveAt(pixelsToRender.Count - 1);

                    RenderPixelAtIndex(pixel);
                }

                // Adds small bitmaps one page at a time in page order until every page has one or
                // a new range arrives.
                while (!_cachingRangeValid && _bitmapSources.Count < cachingCount)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    RenderNextPageInFullResolution();
                }
            }
        }
    }

    /// <summary>
    /// A cached bitmap counts as enough only when the request is under 300 pixels and under its
    /// width: cached 400 wide covers a request of 250, not one of 350.
    /// </summary>
    private static bool IsNearlyAsRequested(int actual, int requested) =>
        requested < Math.Min(300, actual);


    /// <summary>
    /// Scores a request for render order, lower first. Visible pages score their distance from the
    /// middle minus 1e6, so any visible page beats any outside one. Pages above cost 1.7 per page
    /// of distance and pages below 1.1: with pages 10 to 14 visible, page 17 scores 3.3 and page 8
    /// scores 3.4, so 17 renders first.
    /// </summary>
    private static double GetSurrounding(RenderRequest pixel, int firstPageInRange, int lastPageInRange)
    {
        var pageIndex = pixel.pageIndex;
        var middle = (firstPageInRange + lastPageInRange) / 2.0;
        if (pageIndex >= firstPageInRange && pageIndex <= lastPageInRange)
        {
            // The page is within the valid region
            return Math.Abs(pageIndex - middle) - 1e6;
        }

        if (pageIndex < firstPageInRange)
        {
            // The page is outside the region
            return 1.7 * Math.Abs(pageIndex - firstPageInRange);
        }
        else
        {
            return 1.1 * Math.Abs(pageIndex - lastPageInRange);
        }
    }

    private void RenderPixelAtIndex(RenderRequest pixel)
    {
        // Held for the whole render so dispose cannot release the document mid-render.
        _isDisposedLock.EnterReadLock();
        try
        {
            if (_isDisposed) return;

            var rendererPage = _pages[pixel.pageIndex];
            Assert.That(rendererPage is not null, "rendererPage != null");
            // Skips a page whose bitmap already matches the requested size.
            if (rendererPage.BitmapWidthPixels == pixel.widthPixels && rendererPage.BitmapHeightPixels == pixel.heightPixels)
                return;

            // A zero-sized request only clears the page's bitmap and returns its pixels to the
            // total.
            if (pixel.widthPixels == 0 && pixel.heightPixels == 0)
            {
                lock (_lockScopeForBitmaps)
                {
                    Interlocked.Add(ref _usedMegapixels, -(4L * rendererPage.BitmapWidthPixels * rendererPage.BitmapHeightPixels));
                    rendererPage.ClearBitmap();
                }
            }
            else
            {
                // Rasterizes outside _lockScopeForBitmaps so Render on the UI side is not blocked
                // while a page renders.
                var bitmapSource = RenderFrame(_pdf, rendererPage.PageIndex, pixel.widthPixels, pixel.heightPixels);
                lock (_lockScopeForBitmaps)
                {
                    // Adds the new bitmap's cost and removes the old one's in one step.
                    Interlocked.Add(ref _usedMegapixels, 4L * pixel.widthPixels * pixel.heightPixels - 4L * rendererPage.BitmapWidthPixels * rendererPage.BitmapHeightPixels);
                    rendererPage.SetBitmap(bitmapSource, pixel.widthPixels, pixel.heightPixels);
                }
            }
        }
        finally
        {
            _isDisposedLock.ExitReadLock();
        }
    }

    /// <summary>
    /// Renders the small bitmap for the next page without one, its index being the current count.
    /// The scale makes width × height about a quarter of _thumbnailMegapixelsPerPage, so its
    /// 4-per-pixel cost matches that share: a share of 1,000,000 and a 600 × 800-point page give
    /// scale 0.72 and about 433 × 577 pixels. Width is capped at 800 pixels.
    /// </summary>
    private void RenderNextPageInFullResolution()
    {
        var thumbnailPageIndex = _bitmapSources.Count;
        var thumbnailRendererPage = _pages[thumbnailPageIndex];
        var scaleFactor = Math.Sqrt(_thumbnailMegapixelsPerPage * 0.25 / thumbnailRendererPage.WidthPoints / thumbnailRendererPage.HeightPoints);
        scaleFactor = Math.Min(scaleFactor, 800 / thumbnailRendererPage.WidthPoints);

        var bitmapSource = RenderFrame(_pdf, thumbnailPageIndex, thumbnailRendererPage.WidthPoints, thumbnailRendererPage.HeightPoints, scaleFactor);
        lock (_lockScopeForBitmaps)
        {
            // A null result is still appended so list indices stay equal to page indices; Render
            // skips null entries.
            _bitmapSources.Add(bitmapSource);
        }
    }

    private static void TryBlockingCollect()
    {
        // Every 20th full-size render across all instances forces a garbage collection.
        if (Interlocked.Increment(ref _blockingCollectCounter) % 20 == 0)
            GC.Collect();
    }

    /// <summary>
    /// Copies the bitmap's 32-bit ARGB pixels into a frozen WPF BitmapSource, which the UI thread
    /// can read; on failure it logs and returns a placeholder of the same size.
    /// </summary>
    private static BitmapSource? MakeBitmapSource(Bitmap bitmap)
    {
        var width = bitmap.Width;
        var height = bitmap.Height;
        try
        {
            var bitmapData = bitmap.LockBits(new System.Drawing.Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            Assert.That(bitmapData is not null, "bitmapData != null");
            try
            {
                // GDI+ stores Format32bppArgb pixels in memory as blue, green, red, alpha, which
                // is the layout of Bgra32; the buffer length uses the absolute stride times the
                // height.
                var bitmapSource = BitmapSource.Create(width, height, RenderingDpi, RenderingDpi, PixelFormats.Bgra32, BitmapPalettes.WebPalette, bitmapData.Scan0, Math.Abs(bitmapData.Stride) * bitmapData.Height, bitmapData.Stride);
                bitmapSource.Freeze();
                return bitmapSource;
            }
            finally
            {
                bitmap.UnlockBits(bitmapData);
            }
        }
        catch (Exception ex)
        {
            ExceptionsPubSub.Instance.RequestHandling(ex, LogLevel.Minor);
            return MakeEmptyBitmapSource(bitmap.Width, bitmap.Height);
        }
    }

    /// <summary>
    /// Scales the bitmap to the target size with bicubic interpolation; the caller owns and
    /// disposes the result, and it is disposed here if drawing fails.
    /// </summary>
    private static Bitmap MakeLowerResolutionBitmap(Bitmap highResolutionBitmap, int widthPixels, int heightPixels)
    {
        var downSampledResultBitmap = new Bitmap(widthPixels, heightPixels);
        try
        {
            using var graphics = Graphics.FromImage(downSampledResultBitmap);
            graphics.SmoothingMode = SmoothingMode.HighQuality;
            graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
            graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
            graphics.DrawImage(highResolutionBitmap, 0, 0, widthPixels, heightPixels);
            return downSampledResultBitmap;
        }
        catch
        {
            downSampledResultBitmap.Dispose();
            throw;
        }
    }

    /// <summary>
    /// A 1 × 1 frozen bitmap whose DPI is set to 96 divided by the requested size, so it lays out
    /// at widthPoints × heightPoints units.
    /// </summary>
    private static BitmapSource MakeEmptyBitmapSource(double widthPoints, double heightPoints)
    {
        var bitmapSource = BitmapSource.Create(1, 1, RenderingDpi / widthPoints, RenderingDpi / heightPoints, PixelFormats.Bgra32, BitmapPalettes.WebPalette, new byte[] { 255, 255, 255, 255 }, 4);
        bitmapSource.Freeze();
        return bitmapSource;
    }

    /// <summary>
    /// Full-size render used for pages in the caching range; any failure is logged and replaced
    /// with a placeholder of the requested size.
    /// </summary>
    private static BitmapSource RenderFrame(PDFiumDocument pdf, int pageIndex, int widthPixels, int heightPixels)
    {
        TryBlockingCollect();
        try
        {
            return RenderFromPdf(pdf, pageIndex, widthPixels, heightPixels);
        }
        catch (Exception ex)
        {
            ExceptionsPubSub.Instance.RequestHandling(ex, LogLevel.Minor);
            return MakeEmptyBitmapSource(widthPixels, heightPixels);
        }
    }


    /// <summary>
    /// Small-bitmap render: returns null when either side would be under 5 pixels or when rendering
    /// fails. It renders at twice the target size and scales down, so 433 × 577 pixels are drawn at
    /// 866 × 1154 first.
    /// </summary>
    private static BitmapSource? RenderFrame(PDFiumDocument pdf, int pageIndex, double widthPoints, double heightPoints, double scaleFactor)
    {
        try
        {
            if (scaleFactor * widthPoints < 5 || scaleFactor * heightPoints < 5)
                return null;
            var widthPixels = (int)Math.Ceiling(widthPoints * scaleFactor);
            var heightPixels = (int)Math.Ceiling(heightPoints * scaleFactor);
            var doubleWidthPixels = 2 * widthPixels;
            var doubleHeightPixels = 2 * heightPixels;
            using var bitmap = RenderToBitmap(pdf, pageIndex, doubleWidthPixels, doubleHeightPixels);
            using var smallerBitmap = MakeLowerResolutionBitmap(bitmap, widthPixels, heightPixels);
            return MakeBitmapSource(smallerBitmap);
        }
        catch (Exception ex)
        {
            ExceptionsPubSub.Instance.RequestHandling(ex, LogLevel.Minor);
            return null;
        }
    }

    /// <summary>
    /// The page object is disposed when this method returns, after RenderPage has copied its pixels
    /// into a frozen BitmapSource.
    /// </summary>
    private static BitmapSource RenderFromPdf(PDFiumDocument pdf, int pageIndex, int widthPixels, int heightPixels)
    {
        using var page = pdf.Pages[pageIndex];
        using var preventDispose = page.PreventDispose();

        return RenderPage(page, widthPixels, heightPixels);
    }

    /// <summary>
    /// The flags are fixed to annotations only, so isGrayLCD is false and the Bgra32 branch is the
    /// one used.
    /// </summary>
    private static BitmapSource RenderPage(PDFiumDocument.Page page, int widthPixels, int heightPixels)
    {
        const RenderingFlags flags = RenderingFlags.RenderAnnotations;

        var isGray = flags.HasFlag(RenderingFlags.Grayscale);
        var isLCD = flags.HasFlag(RenderingFlags.OptimizeTextForLCDDisplay);
        var isGrayLCD = isGray && !isLCD;

        using var renderingData = page.GetBitmapSourceRenderingData(widthPixels, heightPixels, RenderingFlags.RenderAnnotations, PageRotation.NoRotation);
        // Copies the rendering buffer into the BitmapSource before renderingData is disposed at
        // the end of the method.
        var bitmapSource = BitmapSource.Create(widthPixels, heightPixels, RenderingDpi, RenderingDpi, isGrayLCD ? PixelFormats.Gray8 : PixelFormats.Bgra32, isGrayLCD ? BitmapPalettes.Gray256 : BitmapPalettes.WebPaletteTransparent, renderingData.Buffer, renderingData.Height * renderingData.Stride, renderingData.Stride);
        bitmapSource.Freeze();
        return bitmapSource;
    }

    /// <summary>
    /// Renders a page into the locked pixel buffer of a new GDI+ bitmap sized as requested. The
    /// caller owns the returned bitmap; it is disposed here if locking or rendering fails.
    /// </summary>
    public static Bitmap RenderToBitmap(PDFiumDocument document, int pageIndex, int widthPixels,
        int heightPixels)
    {
        using var page = document.Pages[pageIndex];
        const RenderingFlags flags = RenderingFlags.RenderAnnotations;
        using var preventDispose = page.PreventDispose();

        var isGrayLCD = IsGrayLCD(flags);
        var bitmap = CreateBitmap(isGrayLCD, widthPixels, heightPixels);
        try
        {
            var data = bitmap.LockBits(new(0, 0, widthPixels, heightPixels), ImageLockMode.ReadWrite,
                bitmap.PixelFormat).AssertNotNull();
            try
            {
                var scan0 = data.Scan0;
                var stride = data.Stride;
                page.RenderToBitmap(new(widthPixels, heightPixels, isGrayLCD, scan0, stride, flags));
            }
            finally
            {
                bitmap.UnlockBits(data);
            }
        }
        catch
        {
            bitmap.Dispose();
            throw;
        }

        return bitmap;
    }

    /// <summary>
    /// True only for grayscale without LCD text optimization.
    /// </summary>
    private static bool IsGrayLCD(RenderingFlags flags)
    {
        var isGray = (flags & RenderingFlags.Grayscale) != 0;
        var isLCD = (flags & RenderingFlags.OptimizeTextForLCDDisplay) != 0;
        return isGray && !isLCD;
    }

    /// <summary>
    /// Grayscale uses an 8-bit indexed format, anything else 32-bit ARGB.
    /// </summary>
    private static Bitmap CreateBitmap(bool isGray, int widthPixels, int heightPixels)
    {
        var pixelFormat = isGray
            ? PixelFormat.Format8bppIndexed
            : PixelFormat.Format32bppArgb;
        return new(widthPixels, heightPixels, pixelFormat);
    }

    #endregion

    #region Implement IDisposable

    /// <summary>
    /// The finalizer path only asserts, outside design mode, and releases nothing. The disposing
    /// path sets _isDisposed under the write lock, then cancels the thread, waits up to 4 seconds
    /// for it and ignores errors from that, disposes the document and clears every bitmap. Any
    /// other exception is logged rather than thrown.
    /// </summary>
    protected override void PerformDispose(bool disposing)
    {
        try
        {
            if (!disposing)
            {
                if (!NetFrameworkUtils.InDesignMode)
                    Assert.That(false, "We shouldn't be disposing a PDFRenderer from the finalizer. Resources should be cleared earlier, or we risk a lot of memory bloat.");
                return;
            }

            // Only one thread can hold the upgradeable lock, so concurrent Dispose calls run one
            // after another and the later ones see the flag and return.
            _isDisposedLock.EnterUpgradeableReadLock();
            if (_isDisposed)
            {
                _isDisposedLock.ExitUpgradeableReadLock();
                return;
            }

            // Waits until no page render holds the read lock.
            _isDisposedLock.EnterWriteLock();
            _isDisposed = true;
            _isDisposedLock.ExitWriteLock();

            _isDisposedLock.ExitUpgradeableReadLock();

            try
            {
                // Cancellation is raised before the wait so a polling or rendering thread can
                // stop.
                _cancellationTokenSource.Cancel();
                _thread?.Join(TimeSpan.FromSeconds(4));
            }
            catch {}

            // Disposed only after the attempt to stop the thread.
            _pdf.Dispose();

            foreach (var page in _pages)
            {
                Assert.That(page is not null, "page != null");
                page.ClearBitmap();
            }
            _bitmapSources.Clear();
        }
        catch (Exception ex)
        {
            ExceptionsPubSub.Instance.RequestHandling(ex, LogLevel.Minor);
        }
    }

    #endregion

    #region Implement INotifyPropertyChanged

    public event PropertyChangedEventHandler? PropertyChanged;

    private void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new(propertyName));
    }
    #endregion

    #region Render Page

    /// <summary>Data source for rendering pages</summary>
    public abstract class Page : INotifyPropertyChanged
    {
        /// <summary>Zero-based index of this page in the PDF</summary>
        public abstract int PageIndex { get; }

        /// <summary>Page width in unscaled points.</summary>
        public abstract double WidthPoints { get; }

        /// <summary>Page height in unscaled points.</summary>
        public abstract double HeightPoints { get; }

        /// <summary>Rendering width of page in pixels</summary>
        public abstract int RenderWidthPixels { get; }

        /// <summary>Rendering height of page in pixels</summary>
        public abstract int RenderHeightPixels { get; }

        /// <summary>Bitmap data that will be device-independent on UI thread.</summary>
        public abstract BitmapSource? BitmapSource { get; }

        #region Implement INotifyPropertyChanged

        public event PropertyChangedEventHandler? PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new(propertyName));
        }

        #endregion
    }

    /// <summary>
    /// Page implementation whose size and bitmap are set only by the renderer; every change raises
    /// property notifications for bindings.
    /// </summary>
    private sealed class RenderedPage : Page
    {
        private int _renderWidthPixels;
        private BitmapSource? _bitmapSource;
        private readonly int _pageIndex;
        private readonly double _widthPoints;
        private readonly double _heightPoints;

        public RenderedPage(int pageIndex, double widthPoints, double heightPoints)
        {
            _pageIndex = pageIndex;
            _widthPoints = widthPoints;
            _heightPoints = heightPoints;
        }

        /// <summary>
        /// Also announces RenderHeightPixels, since the height is derived from the width.
        /// </summary>
        public void SetRenderWidth(int value)
        {
            if (_renderWidthPixels == value) return;

            _renderWidthPixels = value;
            OnPropertyChanged(nameof(RenderWidthPixels));
            OnPropertyChanged(nameof(RenderHeightPixels));
        }

        /// <summary>
        /// Setting the same instance again is ignored, raising no notifications.
        /// </summary>
        public void SetBitmap(BitmapSource value, int widthPixels, int heightPixels)
        {
            if (_bitmapSource == value) return;

            _bitmapSource = value;
            BitmapWidthPixels = widthPixels;
            BitmapHeightPixels = heightPixels;
            OnPropertyChanged(nameof(BitmapSource));
            OnPropertyChanged(nameof(BitmapWidthPixels));
            OnPropertyChanged(nameof(BitmapHeightPixels));
        }

        /// <summary>
        /// A page without a bitmap is left unchanged and raises nothing.
        /// </summary>
        public void ClearBitmap()
        {
            if (_bitmapSource is null) return;

            _bitmapSource = null;
            BitmapWidthPixels = 0;
            BitmapHeightPixels = 0;
            OnPropertyChanged(nameof(BitmapSource));
            OnPropertyChanged(nameof(BitmapWidthPixels));
            OnPropertyChanged(nameof(BitmapHeightPixels));
        }

        public override int PageIndex => _pageIndex;

        public override double WidthPoints => _widthPoints;

        public override double HeightPoints => _heightPoints;

        public override int RenderWidthPixels => _renderWidthPixels;

        /// <summary>
        /// Height follows from width and page aspect, truncated: width 400 on a 612 × 792-point
        /// page gives 517.
        /// </summary>
        public override int RenderHeightPixels => (int)(RenderWidthPixels * HeightPoints / WidthPoints);

        public override BitmapSource? BitmapSource => _bitmapSource;

        public int BitmapWidthPixels { get; private set; }

        public int BitmapHeightPixels { get; private set; }
    }
    #endregion

    #region Helpers

    /// <summary>
    /// Page index and target size captured when the render list is built; RenderPixelAtIndex
    /// compares them with the page's bitmap.
    /// </summary>
    private struct RenderRequest
    {
        public readonly int pageIndex;
        public readonly int widthPixels;
        public readonly int heightPixels;

        public RenderRequest(int pageIndex, int widthPixels, int heightPixels)
        {
            this.pageIndex = pageIndex;
            this.widthPixels = widthPixels;
            this.heightPixels = heightPixels;
        }
    }

    /// <summary>
    /// A file path, when present, is used in preference to the byte contents.
    /// </summary>
    private static PDFiumDocument LoadPdfDocument(PDFContentSource contentSource)
    {
        if (contentSource.HasFilePath)
        {
            Assert.That(contentSource.FilePath != null, "contentSource.FilePath != null");
            return PDFiumDocument.Load(contentSource.FilePath!, null);
        }

        Assert.That(contentSource.Bytes != null, "contentSource.Bytes != null");
        return PDFiumDocument.Load(contentSource.Bytes!, null);
    }

    /// <summary>
    /// Starts at 6 × 2^40 in a 64-bit process or 2 × 2^30 in a 32-bit one, minus a third of private
    /// memory, and is capped by available virtual memory plus two thirds of private memory when
    /// that is known. The result minus 2^30 is halved and passed through ClipBetween with bounds 50
    /// × 2^20 and 2 × 2^30. A 32-bit process with 300 × 2^20 private and no memory figure gives
    /// 1948 × 2^20, then 462 × 2^20.
    /// </summary>
    private static long GetTotalMegapixelBudget()
    {
        var is64BitProcess = NetStandardUtils.Is64BitProcess;
        var currentProcess = Process.GetCurrentProcess();
        var privateMemorySize64 = currentProcess.PrivateMemorySize64;
        var megapixelBudget = (is64BitProcess
                                  ? (long)(1024L * 1024 * 1024 * 1024 * 6)
                                  : (long)(1024L * 1024 * 1024 * 2)) - privateMemorySize64 / 3;
        var availableMegapixels = NetFrameworkUtils.GetAvailableVirtualMemory();
        if (availableMegapixels.HasValue)
            megapixelBudget = Math.Min(megapixelBudget, (long)availableMegapixels.Value + privateMemorySize64 - privateMemorySize64 / 3);
        return ((megapixelBudget - 1024 * 1024 * 1024) / 2).ClipBetween(50 * 1024 * 1024, 2 * 1024 * 1024 * 1024L);
    }
    #endregion
}
