namespace Lornetec.Docx.Layout.Model;

using System;

/// <summary>
/// Section document grid (line snapping). <c>LinePitchPoints</c> is the snap pitch in points;
/// lines snap only for a non-default grid type with a positive pitch.
/// </summary>
public sealed record DocGrid(DocGridType Type, double LinePitchPoints)
{
    /// <summary>
    /// Default type with zero pitch, so SnapsLines is false and lines never snap.
    /// </summary>
    public static DocGrid None { get; } = new(DocGridType.Default, 0);

    /// <summary>
    /// A zero or negative pitch disables snapping even when a grid type is set.
    /// </summary>
    public bool SnapsLines => this.Type != DocGridType.Default && this.LinePitchPoints > 0;
}
