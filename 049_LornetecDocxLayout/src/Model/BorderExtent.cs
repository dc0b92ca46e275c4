/*
 * Converts a table border style and nominal width in points into geometry: Of gives the total
 * thickness the border takes up, and Strokes splits that same thickness into painted lines and
 * gaps. For every listed style the Strokes bands add up to what Of returns, so both switches must
 * change together.
 */
using System.Runtime.CompilerServices;

namespace Lornetec.Docx.Layout.Model;

public static class BorderExtent
{
	public const double DoubleWidthMultiple = 3.0;
	public const double TripleWidthMultiple = 5.0;

	internal const double HairlinePoints = 0.75;
	internal const double LargeGapThickPoints = 1.5;

	/// <summary>
	/// Multi-line styles either scale the width or add fixed amounts, e.g. ThinThickLargeGap at 2
	/// points gives 2 + 1.5 + 0.75 = 4.25.
	/// </summary>
	public static double Of(TableBorderStyle style, double widthPoints) => style switch
	{
		TableBorderStyle.Double => widthPoints * DoubleWidthMultiple,
		TableBorderStyle.Triple => widthPoints * TripleWidthMultiple,
		TableBorderStyle.ThinThickSmallGap or TableBorderStyle.ThickThinSmallGap => widthPoints + 1.5,
		TableBorderStyle.ThinThickThinSmallGap => widthPoints + 3.0,
		TableBorderStyle.ThinThickMediumGap or TableBorderStyle.ThickThinMediumGap
			=> widthPoints * 2.0,
		TableBorderStyle.ThinThickThinMediumGap => widthPoints * 3.0,
		TableBorderStyle.ThinThickLargeGap or TableBorderStyle.ThickThinLargeGap
			=> widthPoints + LargeGapThickPoints + HairlinePoints,
		TableBorderStyle.ThinThickThinLargeGap => (2.0 * widthPoints) + LargeGapThickPoints + LargeGapThickPoints,
		_ => widthPoints,
	};

	/// <summary>
	/// Half the extra thickness Double adds beyond one line, which works out to the width itself,
	/// e.g. 1.5 for 1.5.
	/// </summary>
	public static double DoublePairOffset(double widthPoints) => (Of(TableBorderStyle.Double, widthPoints) - widthPoints) / 2.0;

	internal static (double Start, double End)[] Strokes(TableBorderStyle style, double widthPoints)
	{
		var thick = widthPoints;
		var halfThick = thick / 2.0;
		// Bands alternate line, gap, line; even positions are painted and odd ones are spaces.
		ReadOnlySpan<double> bands = style switch
		{
			TableBorderStyle.Double => [thick, thick, thick],
			TableBorderStyle.Triple => [thick, thick, thick, thick, thick],
			TableBorderStyle.ThinThickSmallGap => [thick, HairlinePoints, HairlinePoints],
			TableBorderStyle.ThickThinSmallGap => [HairlinePoints, HairlinePoints, thick],
			TableBorderStyle.ThinThickThinSmallGap => [HairlinePoints, HairlinePoints, thick, HairlinePoints, HairlinePoints],
			TableBorderStyle.ThinThickMediumGap => [thick, halfThick, halfThick],
			TableBorderStyle.ThickThinMediumGap => [halfThick, halfThick, thick],
			TableBorderStyle.ThinThickThinMediumGap => [halfThick, halfThick, thick, halfThick, halfThick],
			TableBorderStyle.ThinThickLargeGap => [LargeGapThickPoints, thick, HairlinePoints],
			TableBorderStyle.ThickThinLargeGap => [HairlinePoints, thick, LargeGapThickPoints],
			TableBorderStyle.ThinThickThinLargeGap => [HairlinePoints, thick, LargeGapThickPoints, thick, HairlinePoints],
			_ => stackalloc double[] { thick },
		};
		// n bands give (n+1)/2 lines, each pairing its start offset with its thickness, so Double
		// at 1 point yields (0,1) and (2,1).
		var strokes = new (double, double)[(bands.Length + 1) / 2];
		double bandOffset = 0;
		for (var index = 0; index < bands.Length; index++)
		{
			if (index % 2 == 0)
			{
				strokes[index / 2] = (bandOffset, bands[index]);
			}
			bandOffset += bands[index];
		}

		return strokes;
	}
}
