using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Lornetec.PDF.UI.PDFViewer
{
    /// <summary>
    /// A scroll viewer whose content can be dragged with the left mouse button. Letting go while the
    /// content still moves keeps it scrolling with momentum that fades out by a fixed fraction each
    /// frame; <see cref="EndMomentum"/> stops it at once.
    /// </summary>
    public class DragScrollViewer : ScrollViewer
    {
        /// <summary>Fraction of the momentum lost per rendered frame.</summary>
        private const double Friction = 0.05;

        /// <summary>Below this speed (pixels per frame) momentum ends.</summary>
        private const double MinimumSpeed = 0.5;

        /// <summary>Mouse travel (pixels) before a press turns into a drag, so clicks still reach the content.</summary>
        private const double DragThreshold = 4;

        private Point? _pressPoint;
        private Point _lastPoint;
        private bool _isDragging;
        private Vector _velocity;
        private bool _momentumRunning;

        /// <summary>Stops any momentum left from a drag; the offset stays where it is.</summary>
        public void EndMomentum()
        {
            _velocity = new Vector();
            if (_momentumRunning)
            {
                _momentumRunning = false;
                CompositionTarget.Rendering -= OnRendering;
            }
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            EndMomentum();
            _pressPoint = e.GetPosition(this);
            _lastPoint = _pressPoint.Value;
            _isDragging = false;
        }

        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            base.OnPreviewMouseMove(e);
            if (_pressPoint == null || e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }

            var position = e.GetPosition(this);
            if (!_isDragging)
            {
                if ((position - _pressPoint.Value).Length < DragThreshold)
                {
                    return;
                }
                _isDragging = true;
                CaptureMouse();
            }

            var delta = _lastPoint - position;
            _lastPoint = position;
            _velocity = delta;
            ScrollToHorizontalOffset(HorizontalOffset + delta.X);
            ScrollToVerticalOffset(VerticalOffset + delta.Y);
            e.Handled = true;
        }

        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonUp(e);
            var wasDragging = _isDragging;
            _pressPoint = null;
            _isDragging = false;
            if (!wasDragging)
            {
                return;
            }

            ReleaseMouseCapture();
            e.Handled = true;
            if (_velocity.Length >= MinimumSpeed && !_momentumRunning)
            {
                _momentumRunning = true;
                CompositionTarget.Rendering += OnRendering;
            }
        }

        protected override void OnLostMouseCapture(MouseEventArgs e)
        {
            base.OnLostMouseCapture(e);
            _pressPoint = null;
            _isDragging = false;
        }

        private void OnRendering(object sender, EventArgs e)
        {
            _velocity *= 1 - Friction;
            if (_velocity.Length < MinimumSpeed)
            {
                EndMomentum();
                return;
            }

            ScrollToHorizontalOffset(HorizontalOffset + _velocity.X);
            ScrollToVerticalOffset(VerticalOffset + _velocity.Y);
        }
    }
}
