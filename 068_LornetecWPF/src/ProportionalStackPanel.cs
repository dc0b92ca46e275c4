/*
 * Lays out children in a row or column, giving each child a share of the panel's length along the
 * stacking axis equal to its Proportion divided by the sum of all Proportions. Every child gets
 * the panel's full size across the axis. MeasureOverride and ArrangeOverride apply the same split,
 * first to the available constraint and then to the final size, so the measured sizes and the
 * arranged slots match.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Lornetec.Utilities.NetStandard.Diagnostics;

namespace Lornetec.WPF;

/// <summary>
///     A stack panel that positions the child elements according to the proportion of the overall panel size that each
///     one occupies. The proportion is determined using the attached <see cref="ProportionProperty" /> property, which defaults to
///     1.
/// </summary>
public class ProportionalStackPanel : StackPanel
{
    /// <summary>
    /// These flags make a change to any child's Proportion trigger a new measure, arrange and
    /// render of the child and of this panel.
    /// </summary>
    public static readonly DependencyProperty ProportionProperty =
        DependencyProperty.RegisterAttached(
            "Proportion",
            typeof(double),
            typeof(ProportionalStackPanel),
            new FrameworkPropertyMetadata(1.0,
                FrameworkPropertyMetadataOptions.AffectsMeasure |
                FrameworkPropertyMetadataOptions.AffectsArrange |
                FrameworkPropertyMetadataOptions.AffectsParentMeasure |
                FrameworkPropertyMetadataOptions.AffectsParentArrange |
                FrameworkPropertyMetadataOptions.AffectsRender));

    public static double GetProportion(DependencyObject obj)
    {
        return (double)obj.GetValue(ProportionProperty);
    }

    public static void SetProportion(DependencyObject obj, double value)
    {
        obj.SetValue(ProportionProperty, value);
    }

    protected override Size MeasureOverride(Size constraint)
    {
        // With no children there is nothing to divide the space among, so the sum of proportions
        // is never computed.
        if (Children.Count == 0)
        {
            return new Size(0, 0);
        }

        var height = 0.0;
        var width = 0.0;
        var totalHeight = 0.0;
        var totalWidth = 0.0;

        // For example, proportions 1, 2 and 1 sum to 4, so in a horizontal panel 400 wide the
        // children get widths of 100, 200 and 100.
        var totalProportion = Children.Cast<UIElement>().Sum(child => GetProportion(child));
        foreach (UIElement child in Children)
        {
            double procentiveWidth, proportiveHeight;

            if (Orientation == Orientation.Horizontal)
            {
                procentiveWidth = constraint.Width * (GetProportion(child) / totalProportion);
                proportiveHeight = constraint.Height;
            }
            else
            {
                Assert.That(Orientation == Orientation.Vertical, "Orientation == Orientation.Vertical");
                procentiveWidth = constraint.Width;
                proportiveHeight = constraint.Height * (GetProportion(child) / totalProportion);
            }

            // A NaN comes from 0/0 when every proportion is zero, or from an infinite constraint
            // multiplied by a zero share. Either case is treated as no space.
            if (double.IsNaN(procentiveWidth))
            {
                procentiveWidth = 0;
            }

            if (double.IsNaN(proportiveHeight))
            {
                proportiveHeight = 0;
            }

            // Each child is measured against its own share, but the largest desired size and the
            // summed desired sizes are both kept for the returned size below.
            child.Measure(new Size(procentiveWidth, proportiveHeight));
            height = Math.Max(child.DesiredSize.Height, height);
            width = Math.Max(child.DesiredSize.Width, width);
            totalHeight += child.DesiredSize.Height;
            totalWidth += child.DesiredSize.Width;
        }

        // Takes the whole constraint along the stacking axis and the largest child across it; an
        // infinite constraint here is replaced by the sum of the children's desired sizes.
        return Orientation == Orientation.Horizontal
            ? new Size(double.IsInfinity(constraint.Width) ? totalWidth : constraint.Width, height)
            : new Size(width, double.IsInfinity(constraint.Height) ? totalHeight : constraint.Height);
    }

    protected override Size ArrangeOverride(Size arrangeSize)
    {
        var x = 0.0;
        var y = 0.0;
        // The split is recomputed against the final arrange size, which can differ from the
        // measure constraint.
        var totalProportion = Children.Cast<UIElement>().Sum(child => GetProportion(child));
        foreach (UIElement child in Children)
        {
            double procentiveWidth, proportiveHeight;

            if (Orientation == Orientation.Horizontal)
            {
                procentiveWidth = arrangeSize.Width * (GetProportion(child) / totalProportion);
                proportiveHeight = arrangeSize.Height;
            }
            else
            {
                Assert.That(Orientation == Orientation.Vertical, "Orientation == Orientation.Vertical");
                procentiveWidth = arrangeSize.Width;
                proportiveHeight = arrangeSize.Height * (GetProportion(child) / totalProportion);
            }

            if (double.IsNaN(procentiveWidth))
            {
                procentiveWidth = 0;
            }

            if (double.IsNaN(proportiveHeight))
            {
                proportiveHeight = 0;
            }

            // Each slot starts where the previous one ended, so the slots tile the panel along the
            // stacking axis with no gaps.
            child.Arrange(new Rect(x, y, procentiveWidth, proportiveHeight));

            if (Orientation == Orientation.Horizontal)
            {
                x += procentiveWidth;
            }

            if (Orientation == Orientation.Vertical)
            {
                y += proportiveHeight;
            }
        }

        // The panel always claims the whole size it was given, whatever the children requested.
        return arrangeSize;
    }
}
