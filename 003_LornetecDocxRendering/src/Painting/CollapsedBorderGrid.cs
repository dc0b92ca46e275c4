using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Rendering.Painting;

/// <summary>
/// Collects the borders reserved on a table's cell edges and resolves each edge to a single stroke.
/// </summary>
internal sealed class CollapsedBorderGrid
{
    /// <summary>
    /// Positions are kept in thousandths of a point, so edges that differ only by floating roundoff
    /// share one key.
    /// </summary>
    private readonly record struct EdgeKey(bool Horizontal, long Along, long From, long To);
    private readonly record struct ReservedEdge(TableBorder Border, double Shift);

    private readonly List<(EdgeKey Key, ReservedEdge Reservation)> edges = [];
    /// <summary>
    /// Maps each key to its slot in edges, so a replacement keeps the edge's first insertion order.
    /// </summary>
    private readonly Dictionary<EdgeKey, int> positions = new();

    /// <summary>
    /// Reserves the border between two cell rows; a later reservation on the same edge replaces the earlier one.
    /// </summary>
    public void AddHorizontal(double gridlineY, double fromX, double toX, TableBorder? border)
    {
        AddEdge(true, gridlineY, fromX, toX, border);
    }

    /// <summary>Reserves the border between two cell columns.</summary>
    public void AddVertical(double gridlineX, double fromY, double toY, TableBorder? border)
    {
        AddEdge(false, gridlineX, fromY, toY, border);
    }

    /// <summary>
    /// Reports whether two gridline positions coincide to fixed-point roundoff.
    /// </summary>
    public static bool OnSameGridline(double a, double b)
    {
        return Quantize(a) == Quantize(b);
    }

    /// <summary>
    /// One stroke per settled edge, at the edge's gridline shifted by its reservation.
    /// </summary>
    public IEnumerable<(BorderPainter.BorderGeometry Geometry, TableBorder Border)> Strokes
    {
        get
        {
            foreach ((EdgeKey Key, ReservedEdge Reservation) nil in edges)
            {
                if (nil.Reservation.Border.Style is TableBorderStyle.None or TableBorderStyle.Nil)
                {
                    continue;
                }

                // Only the reservation currently stored for the key is stroked.
                if (!positions.TryGetValue(nil.Key, out int index) || edges[index].Reservation != nil.Reservation)
                {
                    continue;
                }

                ReservedEdge winner = nil.Reservation;
                TableBorder border = winner.Border;
                // Keys hold thousandths of a point: an Along of 72500 is 72.5 pt before the shift
                // is added.
                double along = (nil.Key.Along / 1000.0) + winner.Shift;
                double from = nil.Key.From / 1000.0;
                double to = nil.Key.To / 1000.0;
                BorderPainter.BorderGeometry geometry = nil.Key.Horizontal
                    ? BorderPainter.BorderGeometry.Line(from, along, to, along)
                    : BorderPainter.BorderGeometry.Line(along, from, along, to);
                yield return (geometry, border);
            }
        }
    }

    private void AddEdge(bool horizontal, double along, double from, double to, TableBorder? border)
    {
        if (border is not { } reserved)
        {
            return;
        }

        EdgeKey key = new(horizontal, Quantize(along), Quantize(from), Quantize(to));
        ReservedEdge reservation = Reserve(horizontal, reserved);
        if (positions.TryGetValue(key, out int index))
        {
            // A later reservation on the same segment overwrites the earlier one in place, so the
            // last cell to reserve an edge wins.
            edges[index] = (key, reservation);
            return;
        }

        positions[key] = edges.Count;
        edges.Add((key, reservation));
    }

    /// <summary>
    /// Reserves one segment: the stroke is centered on the gridline, and a dashed stroke is shifted off it by 0.8574 of its width.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static ReservedEdge Reserve(bool horizontal, TableBorder border)
    {
        _ = horizontal;
        // A dashed 1 pt border is shifted 0.8574 pt off its gridline; every other style stays
        // centered.
        return new ReservedEdge(border, border.Style == TableBorderStyle.Dashed ? border.WidthPoints * 0.8574 : 0.0);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static long Quantize(double points)
    {
        // Rounds to thousandths of a point, halves away from zero: 1.0005 pt becomes 1001.
        return (long)Math.Round(points * 1000.0, MidpointRounding.AwayFromZero);
    }
}
