/*
 * Implements a WPF control that shows a PDF through a PDFRenderer built from the PDFContentSource
 * property, and keeps that renderer in step with the control's scroll viewer. Most settings pair a
 * dependency property with a private field: the CLR setter calls SetValue, the change callback
 * copies the value into the field and raises PropertyChanged, and the getter reads the field.
 * Scrolling is exchanged as fractions of the extent height. ScrollOffsetFraction moves the viewer,
 * and the ScrollChanged handler turns viewer changes back into offset, spacing and viewport
 * fractions, re-anchoring the offset when the extent height changes. Width and zoom changes set
 * the renderer's pixel width and raise IsResizing, which a one-shot 100 ms timer clears on the UI
 * thread.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Timers;
using Timer = System.Timers.Timer;
using System.Windows;
using System.Windows.Controls;
using Lornetec.PDF.Common;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.PDF.UI.PDFViewer
{
    /// <summary>
    /// Interaction logic for PDFViewer.xaml
    /// </summary>
    public partial class PDFViewer : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Set by the first Dispose call, so later calls return without disposing the timer again.
        /// </summary>
        private bool _disposed;

        #region PDFContentSource Property

        /// <summary>
        /// The change callback does the real work, so values that arrive through bindings or
        /// SetValue take the same path as the CLR setter.
        /// </summary>
        public static readonly DependencyProperty PDFContentSourceProperty =
            DependencyProperty.Register(
                nameof(PDFContentSource),
                typeof(PDFContentSource),
                typeof(PDFViewer),
                new PropertyMetadata(
                    null,
                    OnPDFContentSourceChanged));

        private PDFContentSource _PDFContentSource;

        /// <summary>
        /// The getter reads the private field, which only the change callback writes, so it
        /// reflects the last source the callback accepted.
        /// </summary>
        public PDFContentSource PDFContentSource
        {
            get { return _PDFContentSource; }
            set
            {
                if (PDFContentSource == value)
                {
                    return;
                }

                SetValue(PDFContentSourceProperty, value);
            }
        }

        private static void OnPDFContentSourceChanged(DependencyObject e, DependencyPropertyChangedEventArgs args)
        {
            ((PDFViewer)e).OnPDFContentSourceChanged((PDFContentSource)args.NewValue);
        }

        private void OnPDFContentSourceChanged(PDFContentSource pdfContentSource)
        {
            if (_PDFContentSource == pdfContentSource)
            {
                // No change was necessary - make the call idempotent.
                return;
            }

            _PDFContentSource = pdfContentSource;

            // The reset happens before the renderer is replaced, so the PDFRenderer setter copies
            // the fraction 0 into the new renderer.
            if (ScrollOffsetBehaviourWhenPDFChanged == ScrollOffsetBehaviour.ResetToTop)
            {
                ScrollOffsetFraction = 0;
            }

            try
            {
                // A null source clears the renderer; otherwise a new PDFRenderer is built, and the
                // PDFRenderer setter disposes the previous one.
                PDFRenderer = _PDFContentSource == null ? null : new PDFRenderer(_PDFContentSource);
            }
            catch (Utilities.NetStandard.ExceptionHandling.LornetecIoException lornetecIoException)
            {
                // An I/O failure while building the renderer is published at Info level instead of
                // being thrown, and the viewer is left with no renderer.
                ExceptionHandling.ExceptionsPubSub.Instance.RequestHandling(
                    lornetecIoException,
                    ExceptionHandling.LogLevel.Info);

                PDFRenderer = null;
            }

            OnPropertyChanged(nameof(PDFContentSource));
        }

        #endregion

        public PDFViewer()
        {
            // These field values match the dependency property defaults (1, 0.05, DefaultZoom).
            // Change callbacks do not run for default values, and the getters read the fields, so
            // the fields must start equal to the defaults.
            _PageSpacing = 1;
            _ScrollFriction = 0.05;
            // MinValue makes the first re-anchoring in the scroll handler take the recompute
            // branch, since far more than 200 ms have passed.
            LastZoomTime = DateTime.MinValue;
            _Zoom = DefaultZoom;
            // One-shot timer: every width change restarts it, and it fires once, 100 ms after the
            // last restart, to clear IsResizing.
            _resizingTimer = new Timer
            {
                AutoReset = false,
                Interval = 100,
                Enabled = false,
            };
            InitializeComponent();
            // The resizing timer is stopped and the flag cleared when the control is unloaded. The
            // next width change after the control is loaded again starts the timer once more.
            Unloaded += (_, _) =>
            {
                _resizingTimer.Enabled = false;
                IsResizing = false;
            };
        }

        /// <summary>
        /// Dispose only releases the resizing timer; repeated calls return at once.
        /// </summary>
        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            _disposed = true;
            _resizingTimer.Dispose();
            GC.SuppressFinalize(this);
        }

        #region PDFRenderer Property

        /// <summary>
        /// The setter is private, so the renderer is replaced only when the content source changes.
        /// </summary>
        public PDFRenderer PDFRenderer
        {
            get { return _PDFRenderer; }
            private set
            {
                if (_PDFRenderer == value)
                {
                    // No change was necessary - make the call idempotent.
                    return;
                }

                var oldRenderer = _PDFRenderer;
                _PDFRenderer = value;
                if (_PDFRenderer != null)
                {
                    // A new renderer is given the current width, scroll offset fraction and
                    // viewport fraction at once, because these are otherwise pushed only when they
                    // change.
                    RecalculateViewportWidth();
                    _PDFRenderer.ViewerScrollOffsetFraction = ScrollOffsetFraction;
                    _PDFRenderer.ViewerViewportSizeFraction = ViewportSizeFraction;
                }
                OnPropertyChanged(nameof(PDFRenderer));

                // The old renderer is disposed on a separate thread, and only after the new one is
                // installed and PropertyChanged has been raised.
                if (oldRenderer != null)
                {
                    ExceptionHandling.SafetyUtils.StartThreadWithExceptionCatching(oldRenderer.Dispose);
                }
            }
        }
        private PDFRenderer _PDFRenderer;

        #endregion

        #region PageSpacing Property

        /// <summary>
        /// The default of 1 matches the initial _PageSpacing.
        /// </summary>
        public static readonly DependencyProperty PageSpacingProperty =
            DependencyProperty.Register(
                nameof(PageSpacing),
                typeof(int),
                typeof(PDFViewer),
                new PropertyMetadata(
                    1,
                    OnPageSpacingChanged));

        private int _PageSpacing;

        public int PageSpacing
        {
            get { return _PageSpacing; }
            set
            {
                if (_PageSpacing == value)
                {
                    return;
                }

                SetValue(PageSpacingProperty, value);
            }
        }

        private static void OnPageSpacingChanged(DependencyObject e, DependencyPropertyChangedEventArgs args)
        {
            ((PDFViewer)e).OnPageSpacingChanged((int)args.NewValue);
        }

        private void OnPageSpacingChanged(int pageSpacing)
        {
            _PageSpacing = pageSpacing;
            // Share of the extent taken by one gap. For example, spacing 1 over an extent of 2000
            // gives 0.0005. A zero extent gives infinity or NaN, which SetPageSpacingFraction
            // turns into 0.
            SetPageSpacingFraction(pageSpacing / PagesScrollViewer.ExtentHeight);

            OnPropertyChanged(nameof(PageSpacing));
            // PageSpacingMargin is derived from PageSpacing, so it is announced as well.
            OnPropertyChanged(nameof(PageSpacingMargin));            
        }

        public Thickness PageSpacingMargin
        {
            get
            {
                // half is always 0 here, so the whole spacing goes to the bottom margin: spacing 1
                // gives Thickness(0, 0, 0, 1).
                int half= (int)(PageSpacing * 0);
                return new Thickness(0, half, 0, PageSpacing - half);
            }
        }

        #endregion

        #region PageSpacingFraction Property

        /// <summary>
        /// Output-only dependency property for binding. The CLR setter throws, and the coerce
        /// callback replaces any value set from outside with the private field.
        /// </summary>
        public static readonly DependencyProperty PageSpacingFractionProperty =
            DependencyProperty.Register(
                nameof(PageSpacingFraction),
                typeof(double),
                typeof(PDFViewer),
                new PropertyMetadata(
                    0.0,
                    OnPageSpacingFractionChanged,
                    CoercePageSpacingFraction));

        private double _PageSpacingFraction;

        private static void OnPageSpacingFractionChanged(DependencyObject e, DependencyPropertyChangedEventArgs args)
        {
        }

        private static object CoercePageSpacingFraction(DependencyObject e, object baseValue)
        {
            return ((PDFViewer)e).PageSpacingFraction;
        }

        public double PageSpacingFraction
        {
            get { return _PageSpacingFraction; }
            set { throw new InvalidOperationException($"{nameof(PageSpacingFraction)} cannot be set."); }
        }

        private void SetPageSpacingFraction(double pageSpacingFraction)
        {
            if (double.IsNaN(pageSpacingFraction) || double.IsInfinity(pageSpacingFraction))
            {
                pageSpacingFraction = 0;
            }

            // The field must be written before SetValue because the coerce callback returns the
            // field; in the other order the property would be coerced back to the old value.
            _PageSpacingFraction = pageSpacingFraction;
            SetValue(PageSpacingFractionProperty, pageSpacingFraction);
            OnPropertyChanged(nameof(PageSpacingFraction));
        }

        #endregion

        #region ScrollFriction Property

        public static readonly DependencyProperty ScrollFrictionProperty =
            DependencyProperty.Register(
                nameof(ScrollFriction),
                typeof(double),
                typeof(PDFViewer),
                new PropertyMetadata(
                    0.05,
                    OnScrollFrictionChanged));

        private double _ScrollFriction;

        private static void OnScrollFrictionChanged(DependencyObject e, DependencyPropertyChangedEventArgs args)
        {
            ((PDFViewer)e).OnScrollFrictionChanged((double)args.NewValue);
        }

        private void OnScrollFrictionChanged(double scrollFriction)
        {
            // The friction value is only stored and announced here; nothing else in this class
            // reads it.
            _ScrollFriction = scrollFriction;
            OnPropertyChanged(nameof(ScrollFriction));
        }

        public double ScrollFriction
        {
            get { return _ScrollFriction; }
            set
            {
                if (_ScrollFriction == value)
                {
                    return;
                }

                SetValue(ScrollFrictionProperty, value);
            }
        }

        #endregion

        #region ScrollOffsetFraction Property

        public static readonly DependencyProperty ScrollOffsetFractionProperty =
            DependencyProperty.Register(
                nameof(ScrollOffsetFraction),
                typeof(double),
                typeof(PDFViewer),
                new PropertyMetadata(
                    0.0,
                    OnScrollOffsetFractionChanged));

        private double _ScrollOffsetFraction;

        private static void OnScrollOffsetFractionChanged(DependencyObject e, DependencyPropertyChangedEventArgs args)
        {
            ((PDFViewer)e).OnScrollOffsetFractionChanged((double)args.NewValue);
        }

        /// <summary>
        /// Once the extent is known, differences under 0.1 pixels count as no change. With an
        /// extent of 10000, fractions 0.5 and 0.500005 differ by 0.05 px, so the call returns
        /// early. Before layout, the fractions must match exactly.
        /// </summary>
        private void OnScrollOffsetFractionChanged(double offsetFraction)
        {
            // Compare in pixels instead:
            if (PagesScrollViewer.ExtentHeight > 0
                ? Math.Abs(_ScrollOffsetFraction - offsetFraction) * PagesScrollViewer.ExtentHeight < WiggleRoomDueToRounding
                : _ScrollOffsetFraction == offsetFraction)
            {
                // No change was necessary - make the call idempotent.
                return;
            }

            // A NaN or infinite fraction, for example from dividing by a zero extent, falls back
            // to the top.
            if (double.IsNaN(offsetFraction) || double.IsInfinity(offsetFraction))
            {
                offsetFraction = 0;
            }

            _ScrollOffsetFraction = offsetFraction;

            if (PDFRenderer != null)
            {
                PDFRenderer.ViewerScrollOffsetFraction = _ScrollOffsetFraction;
            }

            PagesScrollViewer.EndMomentum();
            double offset = offsetFraction * PagesScrollViewer.ExtentHeight;
            if (!double.IsNaN(offset))
            {
                // Recording the target lets the ScrollChanged handler recognise the resulting
                // scroll as its own, so it does not recompute the fraction from a rounded offset.
                _targetVerticalScrollOffset = offset;
                PagesScrollViewer.ScrollToVerticalOffset(offset);
            }

            OnPropertyChanged(nameof(ScrollOffsetFraction));
        }

        public double ScrollOffsetFraction
        {
            get { return _ScrollOffsetFraction; }
            set
            {
                // There is no equality check here; SetValue runs the callback only when the stored
                // value differs. Callers that write _ScrollOffsetFraction first, as the scroll
                // handler does, make the callback return early. For them, the renderer update here
                // is what carries the new fraction.
                if (PDFRenderer != null)
                {
                    PDFRenderer.ViewerScrollOffsetFraction = _ScrollOffsetFraction;
                }

                SetValue(ScrollOffsetFractionProperty, value);
            }
        }

        #endregion

        #region ViewportSizeFraction Property

        /// <summary>
        /// Read-only in the same way as PageSpacingFraction: a throwing CLR setter plus coercion to
        /// the private field.
        /// </summary>
        public static readonly DependencyProperty ViewportSizeFractionProperty =
            DependencyProperty.Register(
                nameof(ViewportSizeFraction),
                typeof(double),
                typeof(PDFViewer),
                new PropertyMetadata(
                    0.0,
                    OnViewportSizeFractionChanged,
                    CoerceViewportSizeFraction));

        private double _ViewportSizeFraction;

        private static void OnViewportSizeFractionChanged(DependencyObject e, DependencyPropertyChangedEventArgs args)
        {
        }

        private static object CoerceViewportSizeFraction(DependencyObject e, object baseValue)
        {
            return ((PDFViewer)e).ViewportSizeFraction;
        }

        public double ViewportSizeFraction
        {
            get { return _ViewportSizeFraction; }
            set { throw new InvalidOperationException($"{nameof(ViewportSizeFraction)} cannot be set."); }
        }

        private void SetViewportSizeFraction(double viewportSizeFraction)
        {
            if (double.IsNaN(viewportSizeFraction) || double.IsInfinity(viewportSizeFraction))
            {
                // Invalid input is treated as the whole document fitting in the viewport.
                viewportSizeFraction = 1;
            }

            // As with PageSpacingFraction, the field is written before SetValue so coercion
            // returns the new value.
            _ViewportSizeFraction = viewportSizeFraction;

            if (PDFRenderer != null)
            {
                PDFRenderer.ViewerViewportSizeFraction = _ViewportSizeFraction;
            }
            
            SetValue(ViewportSizeFractionProperty, viewportSizeFraction);
            OnPropertyChanged(nameof(ViewportSizeFraction));
        }

        #endregion

        /// <summary>
        /// Tolerance in pixels for treating two offsets as equal. It is used by the idempotency
        /// check and to spot the viewer's own requested scroll.
        /// </summary>
        private const double WiggleRoomDueToRounding = 0.1;
        /// <summary>
        /// In milliseconds: extent changes that arrive closer together than this reuse the anchor
        /// values saved by the previous adjustment.
        /// </summary>
        private const double TimeToWaitBeforeLastZoomHeightIsAccurate = 200;

        /// <summary>
        /// The offset last requested through ScrollToVerticalOffset; it is cleared once a scroll
        /// arrives that does not match it.
        /// </summary>
        private double? _targetVerticalScrollOffset;
        /// <summary>
        /// The previous extent, scroll offset and spacing-above-offset saved by each re-anchoring,
        /// reused while extent changes keep arriving within 200 ms.
        /// </summary>
        private double HeightValueForPrevZoomBug;
        private double ScrollOffsetValueForPrevZoomBug;
        private double ContentHeightValueForPrevZoomBug;
        private DateTime LastZoomTime;

        // Keep page offset instead of keeping scroll offset during resizing
        private void ScrollViewer_OnScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // if viewport width changed, set PDFRenderer.ViewerWidthPixels
            if (e.ViewportWidthChange != 0)
            {
                // Width changes set the renderer's pixel width and restart the resizing timer.
                SetViewerWidthPixels(e.ViewportWidth);
            }

            // if extent height changed, set PageSpacingFraction
            if (e.ExtentHeightChange != 0)
            {
                SetPageSpacingFraction(PageSpacing / e.ExtentHeight);
            }

            // if viewport or extent height changed, set ViewportSizeFraction
            if (e.ViewportHeightChange != 0 || e.ExtentHeightChange != 0)
            {
                // Visible share of the document: viewport 800 over extent 4000 gives 0.2. Math.Max
                // caps the result at 1 when the document is shorter than the viewport.
                SetViewportSizeFraction(e.ViewportHeight / Math.Max(e.ExtentHeight, e.ViewportHeight));
            }

            // A vertical scroll updates the fraction and returns, so the re-anchoring below runs
            // only for extent changes that come without a scroll in the same event.
            if (e.VerticalChange != 0)
            {
                // check whether this is the scroll to offset we requested
                if (_targetVerticalScrollOffset.HasValue)
                {
                    if (Math.Abs(e.VerticalOffset - _targetVerticalScrollOffset.Value) < WiggleRoomDueToRounding)
                    {
                        // do not propagate rounding error into _ScrollOffsetFraction
                        return;
                    }

                    // Any other offset means something else moved the viewer, so the pending
                    // request is forgotten.
                    _targetVerticalScrollOffset = null;
                }

                // The field is written before the property, so the change callback sees no
                // difference and does not scroll the viewer again. A zero extent gives fraction 0.
                _ScrollOffsetFraction = e.ExtentHeight == 0 ? 0 : e.VerticalOffset / e.ExtentHeight;
                ScrollOffsetFraction = _ScrollOffsetFraction;
                return;
            }

            // If the user is scrolling, do not adjust offset to keep page in same position on screen
            // since it would interfere with their scrolling
            if (e.ExtentHeightChange != 0 &&
                PDFRenderer != null &&
                e.ExtentHeight != 0 &&
                ScrollOffsetFraction != 0)
            {
                // Re-anchors the offset after the extent height changes. It is skipped at fraction
                // 0, where the viewer already shows the top.
                double prevExtentHeightPixels;
                double prevScrollOffsetPixels;
                double prevContentHeightPixels;

                // Total spacing height, kept out of the scaling below: spacing 1 with 10 pages
                // gives 10.
                double extentHeightPixelsWithoutPages = (PageSpacing * PDFRenderer.Pages.Count);

                // Outside a burst of changes, the previous geometry is rebuilt from this event.
                // Inside a burst, the values saved by the burst's first adjustment are reused,
                // because LastZoomTime is refreshed on every adjustment.
                if ((DateTime.Now - LastZoomTime).TotalMilliseconds > TimeToWaitBeforeLastZoomHeightIsAccurate)
                {
                    prevExtentHeightPixels = e.ExtentHeight - e.ExtentHeightChange;
                    prevScrollOffsetPixels = prevExtentHeightPixels * ScrollOffsetFraction;

                    // The lambda adds each page's RenderHeightPixels plus PageSpacing to a running
                    // total starting at 0, and Count keeps the totals that lie below the previous
                    // offset.
                    var pageCount = PDFRenderer.Pages
                        .SelectAggregate(
                            0.0,
                            (runningTotal, next) => runningTotal + next.RenderHeightPixels + PageSpacing)
                        .Count(offset => offset < prevScrollOffsetPixels);
                    // Spacing pixels taken to lie above the offset, one gap fewer than the counted
                    // totals: three totals with spacing 1 give 2.
                    prevContentHeightPixels = PageSpacing * (pageCount - 1);
                }
                else
                {
                    prevExtentHeightPixels = HeightValueForPrevZoomBug;
                    prevScrollOffsetPixels = ScrollOffsetValueForPrevZoomBug;
                    prevContentHeightPixels = ContentHeightValueForPrevZoomBug;

                    // This is done to keep in a separate variable if the execution goes on to show the prev 'if' block (when we stop zooming)
                    // We need the 'HeightValueForPrevZoomBug', 'ScrollOffsetValueForPrevZoomBug' and 'ContentHeightValueForPrevZoomBug'
                    // so setting them to their previous values
                }

                HeightValueForPrevZoomBug = prevExtentHeightPixels;
                ScrollOffsetValueForPrevZoomBug = prevScrollOffsetPixels;
                ContentHeightValueForPrevZoomBug = prevContentHeightPixels;

                // Refreshed on every adjustment, so a steady stream of changes under 200 ms apart
                // keeps reusing the saved values.
                LastZoomTime = DateTime.Now;

                var extentHeightPixelsContentOnly = prevExtentHeightPixels - extentHeightPixelsWithoutPages;
                
                // Scales only the page part of the old offset by the growth of the page part of
                // the extent, while the spacing above the offset stays fixed. With 10 px total
                // spacing, previous extent 1010, new extent 2010, previous offset 505 and 4 px
                // above: (505 - 4) * 2000 / 1000 + 4 = 1006.
                var scrollOffsetPixelsContentOnly = (prevScrollOffsetPixels - prevContentHeightPixels) * (e.ExtentHeight - extentHeightPixelsWithoutPages) / extentHeightPixelsContentOnly + prevContentHeightPixels;

                var compromise = 0.5;
                // Averages the old fraction with the re-anchored one: 0.5 and 1006 / 2010 ≈ 0.5005
                // give 0.50025.
                _ScrollOffsetFraction = compromise * (_ScrollOffsetFraction + scrollOffsetPixelsContentOnly / e.ExtentHeight);

                // Written through the property after the field, so the callback returns early and
                // only the dependency property value and the renderer are updated; the viewer is
                // scrolled explicitly below.
                ScrollOffsetFraction = _ScrollOffsetFraction;
                
                var wantedVerticalOffset = _ScrollOffsetFraction * e.ExtentHeight;
                // 0.50025 * 2010 ≈ 1005.5. Recording it as the target makes the ScrollChanged
                // event this causes return early.
                _targetVerticalScrollOffset = wantedVerticalOffset;
                PagesScrollViewer.ScrollToVerticalOffset(wantedVerticalOffset);                
            }
        }

        #region ScrollOffsetBehaviourWhenPDFChanged Property

        /// <summary>
        /// Defaults to keeping the offset fraction. That member is also the enum's default value,
        /// so the field and the dependency property agree before any set.
        /// </summary>
        public static readonly DependencyProperty ScrollOffsetBehaviourWhenPDFChangedProperty =
            DependencyProperty.Register(
                nameof(ScrollOffsetBehaviourWhenPDFChanged),
                typeof(ScrollOffsetBehaviour),
                typeof(PDFViewer),
                new PropertyMetadata(
                    ScrollOffsetBehaviour.PreserveCurrentOffsetFraction,
                    OnScrollOffsetBehaviourWhenPDFChangedChanged));

        private ScrollOffsetBehaviour _ScrollOffsetBehaviourWhenPDFChanged;

        private static void OnScrollOffsetBehaviourWhenPDFChangedChanged(DependencyObject e, DependencyPropertyChangedEventArgs args)
        {
            ((PDFViewer)e).OnScrollOffsetBehaviourWhenPDFChanged((ScrollOffsetBehaviour)args.NewValue);
        }

        private void OnScrollOffsetBehaviourWhenPDFChanged(ScrollOffsetBehaviour scrollOffsetBehaviourWhenPDFChanged)
        {
            _ScrollOffsetBehaviourWhenPDFChanged = scrollOffsetBehaviourWhenPDFChanged;
            OnPropertyChanged(nameof(ScrollOffsetBehaviourWhenPDFChanged));
        }

        public ScrollOffsetBehaviour ScrollOffsetBehaviourWhenPDFChanged
        {
            get { return _ScrollOffsetBehaviourWhenPDFChanged; }
            set
            {
                if (_ScrollOffsetBehaviourWhenPDFChanged == value)
                {
                    return;
                }

                SetValue(ScrollOffsetBehaviourWhenPDFChangedProperty, value);
            }
        }

        /// <summary>
        /// Read when a new source arrives: ResetToTop sets ScrollOffsetFraction to 0, while
        /// PreserveCurrentOffsetFraction leaves the current fraction for the new renderer.
        /// </summary>
        public enum ScrollOffsetBehaviour
        {
            PreserveCurrentOffsetFraction,
            ResetToTop
        }

        #endregion

        #region Zoom Property

        public const double DefaultZoom = 1;

        public static readonly DependencyProperty ZoomProperty =
            DependencyProperty.Register(
                nameof(Zoom),
                typeof(double),
                typeof(PDFViewer),
                new PropertyMetadata(
                    DefaultZoom,
                    OnZoomChanged));

        private double _Zoom;

        private static void OnZoomChanged(DependencyObject e, DependencyPropertyChangedEventArgs args)
        {
            ((PDFViewer)e).OnZoomChanged((double)args.NewValue);
        }

        private void OnZoomChanged(double zoom)
        {
            if (_Zoom == zoom)
            {
                // No change was necessary - make the call idempotent.
                return;
            }

            _Zoom = zoom;
            // Zoom scales the width handed to the renderer, so the width is recalculated and the
            // resizing flag is raised.
            RecalculateViewportWidth();

            OnPropertyChanged(nameof(Zoom));
            // HorizontalScrollBarVisibility depends on Zoom, so bindings to it are told as well.
            OnPropertyChanged(nameof(HorizontalScrollBarVisibility));
        }

        public double Zoom
        {
            get { return _Zoom; }
            set
            {
                if (_Zoom == value)
                {
                    return;
                }

                SetValue(ZoomProperty, value);
            }
        }

        /// <summary>
        /// The horizontal bar shows only when zoomed in past DefaultZoom: Zoom 1.5 shows it, while
        /// Zoom 1 or 0.8 hides it.
        /// </summary>
        public ScrollBarVisibility HorizontalScrollBarVisibility =>
            Zoom <= DefaultZoom
                ? ScrollBarVisibility.Hidden
                : ScrollBarVisibility.Visible;

        #endregion

        #region IsResizing Property

        public static readonly DependencyProperty IsResizingProperty =
            DependencyProperty.Register(
                nameof(IsResizing),
                typeof(bool),
                typeof(PDFViewer),
                new PropertyMetadata(
                    false,
                    OnIsResizingChanged));

        private bool _IsResizing;

        private readonly Timer _resizingTimer;
        /// <summary>
        /// Ensures HandleResizingTimerElapsed is attached to Elapsed only once, so each elapse runs
        /// it a single time.
        /// </summary>
        private bool _resetAlreadyGotConnected;

        private static void OnIsResizingChanged(DependencyObject e, DependencyPropertyChangedEventArgs args)
        {
            ((PDFViewer)e).OnIsResizingChanged((bool)args.NewValue);
        }

        private void OnIsResizingChanged(bool isResizing)
        {
            _IsResizing = isResizing;
            OnPropertyChanged(nameof(IsResizing));
        }

        public bool IsResizing
        {
            get { return _IsResizing; }
            set
            {
                if (_IsResizing == value)
                {
                    return;
                }

                SetValue(IsResizingProperty, value);
            }
        }

        /// <summary>
        /// Marks the control as resizing and restarts the 100 ms countdown. Disabling and then
        /// enabling the timer drops any pending elapse, so IsResizing stays true until 100 ms pass
        /// with no further width change.
        /// </summary>
        private void ResetResizingFlag()
        {
            _resizingTimer.Enabled = false;
            if (!_resetAlreadyGotConnected)
            {
                _resizingTimer.Elapsed += HandleResizingTimerElapsed;
                _resetAlreadyGotConnected = true;
            }
            IsResizing = true;
            _resizingTimer.Enabled = true;
        }

        /// <summary>
        /// Pushes the viewport width once the control is loaded, so a renderer assigned earlier
        /// receives a width.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            RecalculateViewportWidth();
        }

        #endregion

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        private void RecalculateViewportWidth()
        {
            // Both XAML elements are used below: the scroll viewer for its width, and the panel
            // for its scale.
            Assert.That(PagesScrollViewer != null, $"{nameof(PagesScrollViewer)} != null");
            Assert.That(FixedDPIStackPanel != null, $"{nameof(FixedDPIStackPanel)} != null");
            SetViewerWidthPixels(PagesScrollViewer.ViewportWidth);
        }

        private void SetViewerWidthPixels(double viewportWidth)
        {
            // Without a renderer nothing happens, not even the resizing flag; assigning a renderer
            // later calls this again.
            if (_PDFRenderer != null)
            {
                ResetResizingFlag();

                if (!double.IsNaN(viewportWidth) && !double.IsInfinity(viewportWidth))
                {
                    // Divides out the panel's horizontal scale, multiplies by Zoom and truncates
                    // to int: viewport 1200, scale 1.5 and zoom 2 give 800 * 2 = 1600.
                    double viewportWidthScalablePixels = viewportWidth / FixedDPIStackPanel.ScaleHorizontal;
                    _PDFRenderer.ViewerWidthPixels = (int)(Zoom * viewportWidthScalablePixels);
                }
            }
        }

        /// <summary>
        /// A System.Timers.Timer without a SynchronizingObject raises Elapsed on a thread-pool
        /// thread, so the dependency property is set through the Dispatcher on the control's
        /// thread.
        /// </summary>
        private void HandleResizingTimerElapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                Dispatcher.Invoke(() =>
                {
                    IsResizing = false;
                });
            }
            catch (Exception ex)
            {
                // Exceptions from the dispatched call are published at Info level instead of
                // escaping on the timer thread.
                ExceptionHandling.ExceptionsPubSub.Instance.RequestHandling(ex, ExceptionHandling.LogLevel.Info);
            }
        }
    }
}
