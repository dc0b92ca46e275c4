namespace Lornetec.Docx.Layout.Model;

/// <summary>
/// Section-level line-number configuration (<c>w:lnNumType</c>): which lines gutter
/// numbers are printed on, where the counting starts, how it resets, and the
/// text-to-number distance. A section without <c>w:lnNumType</c> has
/// <see cref="CountBy"/> <c>0</c> (numbering off) — see <see cref="None"/>.
/// </summary>
public sealed record LineNumbering(int CountBy, int Start, LineNumberRestart Restart, double? DistancePoints)
{
    /// <summary>
    /// Numbering off: <see cref="CountBy"/> <c>0</c>, a neutral start/restart, and
    /// no explicit distance.
    /// </summary>
    public static LineNumbering None { get; } = new(
        CountBy: 0,
        Start: 1,
        Restart: LineNumberRestart.NewPage,
        DistancePoints: null);

    /// <summary>True when line numbering is active (<see cref="CountBy"/> &gt; 0).</summary>
    public bool Enabled => CountBy > 0;
}
