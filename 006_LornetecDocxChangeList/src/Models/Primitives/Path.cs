using System.Collections.Generic;
using Lornetec.Utilities.NetStandard.Collections;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Docx.ChangeList.Models.Primitives;

/// <summary>
/// A closed outline on a page, as the points it passes through in order.
/// </summary>
public sealed record Path(ImmutableList<Point> Points)
{
    public static Path FromPoints(IEnumerable<Point> points) => new(points.AsImmutableList());
}
