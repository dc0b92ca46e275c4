/*
 * Immutable vertical segment at X spanning YMin to YMax, with a weight and the BarrierType that
 * produced it.
 */
using Lornetec.PDF.PDFium;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using Lornetec.Utilities.NetStandard.Diagnostics;

namespace Lornetec.PDF.PDFiumTextExtraction.ReadingOrder.Metrics;

public readonly struct VerticalBarrier : IComparable<VerticalBarrier>
{
	public readonly double Weight;
	public readonly double X;
	public readonly double YMin;
	public readonly double YMax;
	public readonly BarrierType Source;

	public VerticalBarrier(
		double weight,
		double x,
		double yMin,
		double yMax,
		BarrierType source)
	{
		this.Weight = weight;
		this.X = x;
		this.YMin = yMin;
		this.YMax = yMax;
		this.Source = source;

		// Zero-height or inverted spans fail this assertion.
		Assert.That(YMax > YMin, $"{nameof(YMax)} > {nameof(YMin)}");
	}

	/// <summary>
	/// Orders barriers by X alone, so sorting arranges them left to right whatever their span or
	/// weight.
	/// </summary>
	public int CompareTo(VerticalBarrier other)
	{
		return this.X.CompareTo(other.X);
	}
}
