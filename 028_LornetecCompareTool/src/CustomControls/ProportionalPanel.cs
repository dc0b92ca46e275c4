using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Lornetec.CompareTool.CustomControls
{
    /// <summary>
    /// An equivalent to XCode's bottom-up proportional spacing, where each child is proportionally
    /// resized; or, in this case, repositioned.
    ///
    /// See: https://developer.apple.com/documentation/uikit/uistackview/2877642-distribution
    /// </summary>
    public class ProportionalPanel : Panel
    {
        public static readonly DependencyProperty RowHeightProperty = DependencyProperty.Register(
            "RowHeight", typeof (double), typeof (ProportionalPanel), new FrameworkPropertyMetadata(50.0, FrameworkPropertyMetadataOptions.AffectsMeasure));

        public double RowHeight
        {
            get => (double) GetValue(RowHeightProperty);
            set => SetValue(RowHeightProperty, value);
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            // Collapsed children take no space in either pass; measure and arrange must filter
            // identically or heights and children would misalign.
            var children = InternalChildren.Cast<UIElement>().Where(c => c.Visibility != Visibility.Collapsed).ToList();

            if (children.Count == 0)
            {
                return new Size(0, 0);
            }

            // Infinite height - not this guy's job to limit height
            foreach (var child in children)
            {
                // Width is passed through unchanged, so each row measures at the panel's full
                // available width.
                child.Measure(new Size(availableSize.Width, double.PositiveInfinity));
            }

            // Each row counts at least RowHeight; with the default 50, rows wanting 30 and 80 give
            // 50 + 80 = 130.
            var totalHeight = children.Sum(c => Math.Max(RowHeight, c.DesiredSize.Height));

            // Returning availableSize.Width, or the widest child's width when the parent offers
            // infinite width.
            var width = double.IsInfinity(availableSize.Width) ? children.Max(c => c.DesiredSize.Width) : availableSize.Width;
            return new Size(width, totalHeight);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            var children = InternalChildren.Cast<UIElement>().Where(c => c.Visibility != Visibility.Collapsed).ToList();

            if (children.Count == 0)
            {
                return finalSize;
            }

            var naturalHeights = children.Select(c => Math.Max(RowHeight, c.DesiredSize.Height)).ToArray();
            // An infinite or negative final height counts as 0, which adds no spare space and
            // leaves rows at natural height.
            var finalHeight = double.IsFinite(finalSize.Height) ? Math.Max(0, finalSize.Height) : 0;
            // Uses DesiredSize from the last measure pass, recomputed with the same RowHeight
            // floor.
            var arrangedHeights = CalculateArrangedHeights(naturalHeights, finalHeight);

            var yPos = 0.0;
            for (var i = 0; i < children.Count; i++)
            {
                children[i].Arrange(new Rect(0, yPos, finalSize.Width, arrangedHeights[i]));
                // Rows are stacked top-down with no gaps; overflow runs past the bottom rather
                // than being clipped here.
                yPos += arrangedHeights[i];
            }

            return finalSize;
        }

        /// <summary>
        /// Excess space is distributed evenly across all children, but children are never made shorter than
        /// their natural height — i.e., the view never governs the child's minimum. If the height available is
        /// less than the natural heights, each child stays at its natural height (so the panel overflows the
        /// available space), rather than being stretched below its natural height.
        /// </summary>
        internal static double[] CalculateArrangedHeights(IReadOnlyList<double> naturalHeights, double finalHeight)
        {
            if (naturalHeights.Count == 0)
            {
                return Array.Empty<double>();
            }

            var totalNaturalHeight = naturalHeights.Sum();
            var extendableHeight = Math.Max(0, finalHeight - totalNaturalHeight);
            // Example: naturals 50 and 80 in a 190-high panel leave 60 spare, so each row gains
            // 30, giving 80 and 110.
            var extendAmount = extendableHeight / naturalHeights.Count;

            return naturalHeights.Select(h => h + extendAmount).ToArray();
        }
    }
}
