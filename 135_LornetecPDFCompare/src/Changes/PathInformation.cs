/*
 * Stores a path as a list of [x, y] float pairs and converts it to and from Point sequences.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Lornetec.PDF.Common.Primitives;

#nullable enable

namespace Lornetec.PDF.Compare.Changes
{
    [DataContract]
    [Serializable]
    public class PathInformation
    {
        [DataMember(Name = "points", EmitDefaultValue = false, IsRequired = true, Order = 0)]
        public IReadOnlyList<IReadOnlyList<float>> Points { get; private set; }

        public PathInformation(float[][] points)
        {
            Points = points;
        }

        public static PathInformation FromPoints(IEnumerable<Point> points)
        {
            // The input is enumerated once and copied into arrays, so a point (3, 4) becomes [3,
            // 4].
            return new PathInformation(points.Select(p => new[] { p.X, p.Y }).ToArray());
        }

        public IEnumerable<Point> ToPoints()
        {
            // Lazy: each Point is created only as the result is enumerated, from the first two
            // entries of its pair.
            return Points.Select(p => new Point(p[0], p[1]));
        }
    }
}
