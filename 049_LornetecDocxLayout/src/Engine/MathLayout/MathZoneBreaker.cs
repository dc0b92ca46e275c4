using System.Runtime.CompilerServices;
using SkiaSharp;

namespace Lornetec.Docx.Layout.Engine.MathLayout;

/// <summary>
/// One piece of a zone cut at break points: the sub-expression plus the *Advance* it contributes (out to the next point) and the *InkWidth* it is drawn to.
/// </summary>
internal readonly record struct MathZonePiece(MathFragment Fragment, double Advance, double InkWidth);

/// <summary>
/// Cuts a laid-out math zone at its break points into the pieces a breaking line distributes.
/// </summary>
internal static partial class MathZoneBreaker
{
    private const double Epsilon = 1e-6;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static IReadOnlyList<MathZonePiece> Split(MathFragment zone, bool beforeOperators = false, bool topLevelOnly = false)
    {
        // one piece carrying the whole zone; its ink width covers its drawn extent.
        var whole = new List<MathZonePiece> { new(zone, zone.Width, Math.Max(zone.InkWidth, zone.Width)) };
        // the breakable points: horizontal ones, or every one when only the top level is cut.
        var breaks = zone.Breaks
            .Where(b => b.Axis == Axis.X || topLevelOnly)
            .OrderBy(b => b.DrawX).ToList();
        // An empty break list returns the whole zone, whose ink width is at least its advance.
        if (breaks.Count == 0)
            return whole; // no break point - one intact piece.

        var cuts = breaks.Select(b => b.DrawX).ToList();
        var pieces = new List<MathZonePiece>();
        double x0 = zone.PenX;
        for (var i = 0; i <= cuts.Count; i++)
        {
            // The final piece runs from the last cut to the zone's right edge, so the piece
            // advances add up to the zone width.
            var end = i < cuts.Count ? cuts[i] : zone.PenX + zone.Width;
            // Cut pieces use their advance as their ink width, so ink that overhangs a cut is not
            // counted separately.
            pieces.Add(new(SliceXRange(zone, x0, end, topLevelOnly), end - x0, end - x0)); // Width = InkWidth
            x0 = end;
        }

        return pieces;
    }

    /// <summary>
    /// A cut within Epsilon to the left of x still counts, so a position exactly on a break belongs
    /// to the piece after it.
    /// </summary>
    private static int PieceOf(List<MathBreak> cuts, double x) => cuts.Count(c => c.DrawX <= x + Epsilon);
}
