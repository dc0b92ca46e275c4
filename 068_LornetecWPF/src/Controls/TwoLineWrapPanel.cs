/*
 * Lays out the visible children either in one centred row or split into two centred rows whose
 * widths are balanced. Measure and arrange each re-measure the children at unlimited size and run
 * the same GetLayoutMethod decision. Arrange therefore repeats the split chosen during measure
 * whenever it receives the same size. GetLayoutMethod returns a record holding the desired size
 * and, for two rows, how many leading children go in the first row. Arrange then places each row
 * centred, with every child at its own desired size.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.WPF.Controls;

public class TwoLineWrapPanel : Panel
{
    /// <summary>
    /// Tolerance that stops floating-point rounding from failing a fit check that is really exact.
    /// </summary>
    private const double Epsilon = 0.1;

    protected override Size MeasureOverride(Size availableSize)
    {
        List<Size> sizes = GetSizes();
        LayoutMethod method = GetLayoutMethod(sizes, availableSize);

        return method.DesiredSize;
    }

    protected override Size ArrangeOverride(Size finalSize)
    {
        List<UIElement> children = GetChildren().ToList();
        List<Size> sizes = GetSizes();

        LayoutMethod method = GetLayoutMethod(sizes, finalSize);
        if (method is LayoutMethod.SingleRow single)
        {
            Arrange(children, sizes, finalSize, 0);
        }
        else if (method is LayoutMethod.TwoRows two)
        {
            List<UIElement> subChildren = children.Take(two.FirstRowCount).ToList();
            List<Size> subSizes = sizes.Take(two.FirstRowCount).ToList();
            Arrange(subChildren, subSizes, finalSize, 0);

            // The second row starts just below the tallest child in the first row.
            double offset = subSizes.Max(s => s.Height);

            List<UIElement> remainingChildren = children.Skip(two.FirstRowCount).ToList();
            List<Size> remainingSizes = sizes.Skip(two.FirstRowCount).ToList();

            Arrange(remainingChildren, remainingSizes, finalSize, offset);
        }

        return finalSize;
    }

    private static LayoutMethod GetLayoutMethod(List<Size> sizes, Size targetSize)
    {
        double totalWidth = sizes.Sum(s => s.Width);
        // DefaultIfEmpty supplies a zero Size, so with no children Max returns 0 instead of
        // throwing.
        double maxHeight = sizes.DefaultIfEmpty().Max(s => s.Height);

        // Single row
        if (sizes.Count <= 3 && totalWidth <= targetSize.Width + Epsilon)
        {
            return new LayoutMethod.SingleRow(new Size(
                totalWidth,
                maxHeight));
        }

        // Two rows
        int firstRowCount = GetFirstRowItemCount(sizes, totalWidth) + 1;

        List<Size> firstRowSizes = sizes.Take(firstRowCount).ToList();
        List<Size> secondRowSizes = sizes.Skip(firstRowCount).ToList();

        double twoRowWidth = Math.Max(
            firstRowSizes.Sum(s => s.Width),
            secondRowSizes.Sum(s => s.Width));

        // The second row can be empty, for example with a single child, so DefaultIfEmpty gives it
        // a height of 0.
        double twoRowHeight = firstRowSizes.Max(s => s.Height) + secondRowSizes.DefaultIfEmpty().Max(s => s.Height);

        if (twoRowHeight <= targetSize.Height + Epsilon)
        {
            return new LayoutMethod.TwoRows(new Size(
                twoRowWidth,
                twoRowHeight),
                firstRowCount);
        }

        // If we can scrap it all into one row, we'll do that
        if (totalWidth <= targetSize.Width + Epsilon && maxHeight <= targetSize.Height + Epsilon)
        {
            return new LayoutMethod.SingleRow(new Size(
                totalWidth,
                maxHeight));
        }

        return new LayoutMethod.TwoRows(new Size(
                twoRowWidth,
                twoRowHeight),
                firstRowCount);
    }

    private IEnumerable<UIElement> GetChildren()
    {
        // Only Visible children are measured and arranged, so Hidden children are skipped along
        // with Collapsed ones.
        return InternalChildren
            .Cast<UIElement>()
            .Where(c => c.Visibility == Visibility.Visible);
    }

    private List<Size> GetSizes()
    {
        return GetChildren()
            .Select(child =>
            {
                // Infinite constraints make each child report its natural size, which the width
                // balancing depends on.
                child.Measure(new Size(
                    double.PositiveInfinity,
                    double.PositiveInfinity));
                return child.DesiredSize;
            })
            .ToList();
    }

    /// <summary>
    /// Returns the index of the last child in the first row, chosen so that the wider of the two
    /// rows is as narrow as possible. For widths 40, 30, 50, 20 (total 140), the scores are 100,
    /// 70, 120 and 140, so the result is 1 and the caller puts two children in the first row. The
    /// strict &lt; keeps the earliest index on ties. The result is -1 only for an empty list.
    /// </summary>
    private static int GetFirstRowItemCount(List<Size> sizes, double targetWidth)
    {
        double bestDifference = double.PositiveInfinity;
        int bestSplit = -1;

        double sum = 0;

        foreach ((Size size, int index) in sizes.SelectWithIndex(0))
        {
            sum += size.Width;
            double difference = Math.Max(sum, targetWidth - sum);
            if (difference < bestDifference)
            {
                bestDifference = difference;
                bestSplit = index;
            }
        }

        return bestSplit;
    }
    private static void Arrange(List<UIElement> children, List<Size> sizes, Size finalSize, double offset)
    {
        double totalWidth = sizes.Sum(s => s.Width);
        Assert.That(totalWidth <= finalSize.Width + Epsilon, "totalWidth <= finalSize.Width + Epsilon");

        // Centres the row; a 140-wide row in a 200-wide panel starts at x = 30.
        double horizontalOffset = (finalSize.Width - totalWidth) / 2.0;
        int index = -1;
        foreach (UIElement child in children)
        {
            index++;

            var childSize = sizes[index];

            Rect rect = new Rect(
                new Point(horizontalOffset, offset),
                childSize);

            child.Arrange(rect);

            horizontalOffset += childSize.Width;
        }
    }

    private abstract record LayoutMethod
    {
        public sealed record SingleRow : LayoutMethod
        {
            public SingleRow(Size desiredSize)
                : base(desiredSize)
            {
            }
        }
        public sealed record TwoRows : LayoutMethod
        {
            public TwoRows(Size desiredSize, int firstRowCount)
                : base(desiredSize)
            {
                FirstRowCount = firstRowCount;
            }

            /// <summary>
            /// Number of leading children in the first row; the rest go to the second row.
            /// </summary>
            public int FirstRowCount { get; init; }
        }

        protected LayoutMethod(Size desiredSize)
        {
            DesiredSize = desiredSize;
        }

        public Size DesiredSize { get; init; }
    }
}
