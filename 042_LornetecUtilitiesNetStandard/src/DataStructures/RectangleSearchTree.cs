using System;
using System.Collections.Generic;
using System.Linq;

namespace Lornetec.Utilities.NetStandard.DataStructures;

/// <summary>
/// Finds which of a fixed set of axis-aligned rectangles contain a point. Rectangles are given as
/// (Left, Right, Top, Bottom) edges and identified by their position in the input (0, 1, ...);
/// edges count as inside.
/// </summary>
public class RectangleSearchTree
{
    private readonly Entry[] byLeft;

    public RectangleSearchTree(IEnumerable<(float Left, float Right, float Top, float Bottom)> rectangles)
    {
        byLeft = rectangles
            .Select((rectangle, id) => new Entry(
                id,
                Math.Min(rectangle.Left, rectangle.Right),
                Math.Max(rectangle.Left, rectangle.Right),
                Math.Min(rectangle.Top, rectangle.Bottom),
                Math.Max(rectangle.Top, rectangle.Bottom)))
            .OrderBy(entry => entry.MinX)
            .ToArray();
    }

    public int Count => byLeft.Length;

    /// <summary>The ids of the rectangles containing (x, y), in no particular order.</summary>
    public IEnumerable<int> FindRectangles(double x, double y)
    {
        // Rectangles are sorted by their left edge, so the scan stops at the first one starting
        // right of the point.
        for (var i = 0; i < byLeft.Length && byLeft[i].MinX <= x; i++)
        {
            var entry = byLeft[i];
            if (x <= entry.MaxX && entry.MinY <= y && y <= entry.MaxY)
            {
                yield return entry.Id;
            }
        }
    }

    private readonly struct Entry
    {
        public Entry(int id, float minX, float maxX, float minY, float maxY)
        {
            Id = id;
            MinX = minX;
            MaxX = maxX;
            MinY = minY;
            MaxY = maxY;
        }

        public int Id { get; }
        public float MinX { get; }
        public float MaxX { get; }
        public float MinY { get; }
        public float MaxY { get; }
    }
}
