using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using System.Windows.Interop;
using System.Windows.Media;
using Application = System.Windows.Forms.Application;
using Control = System.Windows.Forms.Control;
using IMessageFilter = System.Windows.Forms.IMessageFilter;
using Message = System.Windows.Forms.Message;
using Rect = System.Windows.Rect;
using log4net;

namespace Lornetec.CompareTool.SettingsUi
{
    /// <summary>
    /// A WPF WindowsFormsHost that dynamically clips its WinForms child (CEF) to the
    /// ScrollViewer viewport, preventing CEF from rendering over content that is
    /// scrolled out of view.
    /// <para>
    /// Clipping is done on the host window rect via SetWindowRgn. A message filter
    /// forwards mouse-wheel messages from the child to the ScrollViewer.
    /// </para>
    /// </summary>
    public class ClippingWindowsFormsHost : WindowsFormsHost
    {
        /// <summary>
        /// Region handle created here is passed to SetWindowRgn below; after a successful call the
        /// system owns it.
        /// </summary>
        [DllImport("gdi32.dll")] static extern IntPtr CreateRectRgn(int x1, int y1, int x2, int y2);
        [DllImport("user32.dll", SetLastError = true)] static extern int SetWindowRgn(IntPtr hWnd, IntPtr hRgn, bool bRedraw);

        static readonly ILog _log = LogManager.GetLogger(typeof(ClippingWindowsFormsHost));

        public ClippingWindowsFormsHost()
        {
            // Search for ScrollViewer from PresentationSource changes (handles
            // deep visual trees from StackPanel/Border nesting).
            PresentationSource.AddSourceChangedHandler(this, OnPresentationSourceChanged);
        }

        private PresentationSource _presentationSource;
        private ScrollViewer _scrollViewer;
        private MouseWheelMessageFilter _mouseWheelFilter;
        private Control _subscribedChild;

        private Visual RootVisual
        {
            get
            {
                if (_presentationSource == null)
                {
                    _presentationSource = PresentationSource.FromVisual(this);
                }
                return _presentationSource?.RootVisual;
            }
        }

        protected override void OnWindowPositionChanged(Rect rcBoundingBox)
        {
            base.OnWindowPositionChanged(rcBoundingBox);

            // Child changed — re-install the mouse wheel filter for it.
            if (Child != _subscribedChild)
            {
                _subscribedChild = Child;
                InstallMouseWheelFilter();
            }

            // Without a ScrollViewer ancestor there is no viewport to clip against, so the host
            // keeps its full rectangle.
            if (_scrollViewer == null)
            {
                return;
            }

            UpdateClipRegion(rcBoundingBox);
        }

        /// <summary>
        /// Forward mouse-wheel notches from the CEF child window up into the WPF
        /// ScrollViewer, which does not receive them while CEF has the wheel.
        /// </summary>
        private void InstallMouseWheelFilter()
        {
            RemoveMouseWheelFilter();
            // With no child or no ScrollViewer the old filter stays removed and none replaces it
            // until a later position or source change.
            if (Child == null || _scrollViewer == null) return;

            _mouseWheelFilter = new MouseWheelMessageFilter(Child, _scrollViewer);
            Application.AddMessageFilter(_mouseWheelFilter);
        }

        private void RemoveMouseWheelFilter()
        {
            if (_mouseWheelFilter != null)
            {
                Application.RemoveMessageFilter(_mouseWheelFilter);
                _mouseWheelFilter = null;
            }
        }

        /// <summary>
        /// IMessageFilter that intercepts WM_MOUSEWHEEL on the CEF child window (and
        /// any of its HWND descendants) and scrolls the WPF ScrollViewer that owns the host.
        /// </summary>
        private class MouseWheelMessageFilter : IMessageFilter
        {
            [DllImport("user32.dll")] static extern IntPtr GetParent(IntPtr hWnd);

            private readonly Control _child;
            private readonly ScrollViewer _scrollViewer;

            public MouseWheelMessageFilter(Control child, ScrollViewer scrollViewer)
            {
                _child = child;
                _scrollViewer = scrollViewer;
            }

            public bool PreFilterMessage(ref Message m)
            {
                // WM_MOUSEWHEEL; every other message falls through to normal dispatch by returning
                // false.
                const int WM_MOUSEWHEEL = 0x020A;
                if (m.Msg != WM_MOUSEWHEEL) return false;
                // Wheel messages can target a nested browser window rather than the hosted control
                // itself, so any window whose parent chain reaches the child counts.
                if (m.HWnd != _child.Handle && !IsDescendant(m.HWnd, _child.Handle)) return false;

                // The wheel delta is the signed high word of wParam; one notch is 120, so one
                // notch down gives -120 and moves the offset by 40 device-independent units.
                short delta = (short)((m.WParam.ToInt64() >> 16) & 0xFFFF);

                // Invoke synchronously on the dispatcher so the scroll completes
                // before the message is consumed.
                _scrollViewer.Dispatcher.Invoke(() =>
                {
                    var offset = _scrollViewer.VerticalOffset + -delta / 3.0;
                    _scrollViewer.ScrollToVerticalOffset(offset);
                });
                // Returning true consumes the message, so the browser child never scrolls its own
                // page for this notch.
                return true;
            }

            private static bool IsDescendant(IntPtr child, IntPtr parent)
            {
                var hwnd = child;
                // Walks up with GetParent until the top, where it returns zero; reaching the
                // parent handle anywhere on the way means the window is inside the child.
                while (hwnd != System.IntPtr.Zero)
                {
                    if (hwnd == parent) return true;
                    hwnd = GetParent(hwnd);
                }
                return false;
            }
        }

        private void OnPresentationSourceChanged(object sender, SourceChangedEventArgs e)
        {
            // The ancestor ScrollViewer can differ once the control moves to another window, so it
            // is searched again each time.
            _scrollViewer = FindParentScrollViewer();
            _presentationSource = e.NewSource;

            // Re-install the filter so it binds to the current ScrollViewer.
            InstallMouseWheelFilter();
        }

        private ScrollViewer FindParentScrollViewer()
        {
            DependencyObject current = this;
            while (current != null)
            {
                if (current is ScrollViewer scrollViewer)
                {
                    return scrollViewer;
                }
                // Prefers the logical parent and falls back to the visual parent, so elements with
                // only one kind of parent still lead upward.
                current = LogicalTreeHelper.GetParent(current) ??
                          VisualTreeHelper.GetParent(current);
            }
            return null;
        }

        private void UpdateClipRegion(Rect windowScreenPosition)
        {
            if (_scrollViewer == null)
            {
                return;
            }

            var rootVisual = RootVisual;
            if (rootVisual == null)
            {
                return;
            }

            try
            {
                var dpi = VisualTreeHelper.GetDpi(this);
                // The bounding box arrives in physical pixels; dividing by the DPI scale gives WPF
                // units, e.g. x 300 at scale 1.5 becomes 200.
                var hostLogical = new Rect(windowScreenPosition.X / dpi.DpiScaleX,
                                            windowScreenPosition.Y / dpi.DpiScaleY,
                                            windowScreenPosition.Width / dpi.DpiScaleX,
                                            windowScreenPosition.Height / dpi.DpiScaleY);

                // Maps root coordinates into the ScrollViewer so the host can be compared with the
                // viewport, which starts at 0,0 there.
                var hostTransform = rootVisual.TransformToDescendant(_scrollViewer) as MatrixTransform;
                // A non-affine transform is not a MatrixTransform; the clip is then left as it
                // was.
                if (hostTransform == null) return;

                var viewport = new Rect(new System.Windows.Size(_scrollViewer.ViewportWidth, _scrollViewer.ViewportHeight));
                var hostInSv = hostTransform.TransformBounds(hostLogical);
                // Intersect returns Rect.Empty when the host lies wholly outside the viewport.
                var clip = Rect.Intersect(viewport, hostInSv);

                if (!clip.IsEmpty)
                {
                    // Clip region is in host-logical coordinates. Transform back from SV to Host,
                    // then scale to physical pixels for SetWindowRgn.
                    var svToHost = _scrollViewer.TransformToDescendant(this) as MatrixTransform;
                    if (svToHost != null)
                    {
                        clip = svToHost.TransformBounds(clip);
                    }
                    // Back to physical pixels for the Win32 region, e.g. a clip 0..400 units wide
                    // at scale 1.25 becomes 0..500 pixels.
                    int left = (int)Math.Round(clip.X * dpi.DpiScaleX);
                    int top = (int)Math.Round(clip.Y * dpi.DpiScaleY);
                    int right = (int)Math.Round(clip.Right * dpi.DpiScaleX);
                    int bottom = (int)Math.Round(clip.Bottom * dpi.DpiScaleY);
                    SetClipRegion(left, top, right, bottom);
                }
                else
                {
                    // An empty 0,0,0,0 region hides the whole host window while it is scrolled
                    // fully out of view.
                    SetClipRegion(0, 0, 0, 0);
                }
            }
            catch (Exception ex)
            {
                // Any failure leaves the previous region in place; it is only logged at debug
                // level.
                _log.Debug($"[ClippingWindowsFormsHost] UpdateClipRegion failed: {ex.Message}");
            }
        }

        private void SetClipRegion(int left, int top, int right, int bottom)
        {
            var hRegion = CreateRectRgn(left, top, right, bottom);
            SetWindowRgn(Handle, hRegion, bRedraw: true);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The source-changed handler is a static registration, so it is removed here along
                // with the process-wide message filter.
                PresentationSource.RemoveSourceChangedHandler(this, OnPresentationSourceChanged);
                RemoveMouseWheelFilter();
                _presentationSource = null;
            }
            base.Dispose(disposing);
        }
    }
}
