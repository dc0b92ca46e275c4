using System;

namespace Lornetec.Docx.Layout.Engine;

/// <summary>
/// <para><c>w:vertAlign</c> superscript/subscript font metrics: the size shrink and the
/// baseline raise/drop, shared by layout measurement and painting.</para>
/// </summary>
internal static class VertAlignMetrics
{
	internal static double ShrinkPoints(double nominalFontSize)
	{
		// Size in half-points; the shrink is 7/20 of it, rounded to whole half-points.
		long half = (long)Math.Round(nominalFontSize * 2, MidpointRounding.AwayFromZero);
		// Integer arithmetic with +10 rounds the twentieths half up. For example, 12pt is 24
		// half-points; (168+10)/20 = 8 half-points, which is a 4pt shrink and an 8pt rendered
		// size.
		return (7 * half + 10) / 20 / 2.0; // half-point → points
	}

	/// <summary>
	/// Rendered font size of a vertAlign run: the nominal size less the shrink.
	/// </summary>
	internal static double ScaledFontSize(double nominalFontSize) => nominalFontSize - ShrinkPoints(nominalFontSize);

	// Superscript rises by the shrink; subscript drops by a sixth of the nominal size.
	internal static double SuperscriptRaisePoints(double nominalFontSize) => ShrinkPoints(nominalFontSize);
	/// <summary>
	/// This is not rounded like the shrink; 12pt drops by 2pt.
	/// </summary>
	internal static double SubscriptDropPoints(double nominalFontSize) => nominalFontSize / 6.0;
}
