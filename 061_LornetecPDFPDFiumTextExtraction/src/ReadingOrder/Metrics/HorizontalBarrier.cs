/*
 * Horizontal barrier at height Y spanning XMin to XMax, with a weight and source type. Comparison
 * uses Y alone, which Array.BinarySearch in Barriers relies on; construction asserts XMax > XMin.
 */
using System;
using Lornetec.Utilities.NetStandard.Diagnostics;

namespace Lornetec.PDF.PDFiumTextExtraction.ReadingOrder.Metrics;

public struct HorizontalBarrier : IComparable<HorizontalBarrier>
{
    public readonly double Weight;
    public readonly double Y;
    public readonly double XMin;
    public readonly double XMax;
    public readonly BarrierType Source;

    public HorizontalBarrier(double weight, double y, double xMin, double xMax, BarrierType source)
    {
        Weight = weight;
        Y = y;
        XMin = xMin;
        XMax = xMax;
        Source = source;
        Assert.That(XMax > XMin, "XMax > XMin");
    }

    public int CompareTo(HorizontalBarrier other)
    {
        return Y.CompareTo(other.Y);
    }
}
