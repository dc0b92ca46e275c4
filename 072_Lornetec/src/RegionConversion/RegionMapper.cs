/*
 * Maps raw regions to Ideal regions, turning two-point rectangles into edge-named Rectangles and
 * copying outlines; null lists yield empty results.
 */
namespace RegionConversion
{
    using System.Collections.Generic;
    using Lornetec.ComparisonData.Converters.Docx;
    using Ideal = Lornetec.ComparisonData.Converters.Ideal;

    internal static class RegionMapper
    {
public static Ideal.Region ConvertRegion(RawRegion t)
{
    var rectangles = new List<Ideal.Rectangle>();
    foreach (var rect in t.Rectangles ?? new List<List<double[]>>())
    {
        // Only the first two points count: [[10,20],[30,40]] gives Left 10, Top 20, Right 30,
        // Bottom 40.
        var p1 = rect[0];
        var p2 = rect[1];
        rectangles.Add(new Ideal.Rectangle
        {
            Top = p1[1],
            Bottom = p2[1],
            Left = p1[0],
            Right = p2[0]
        });
    }

    var paths = new List<List<double[]>>();
    foreach (var pathPoints in t.Outlines ?? new List<List<double[]>>())
    {
        // Copies the list so the result does not share it with the input; the point arrays
        // themselves are still shared.
        paths.Add(new List<double[]>(pathPoints));
    }

    return new Ideal.Region
    {
        PageIndex = t.PageIndex,
        Rectangles = rectangles,
        Paths = paths
    };
}

	public static List<Ideal.Region> ConvertRegions(IEnumerable<RawRegion> raw)
	{
		var result = new List<Ideal.Region>();
		if (raw == null)
		{
			return result;
		}

		foreach (var r in raw)
		{
			result.Add(ConvertRegion(r));
		}

		return result;
	}
    }

}
