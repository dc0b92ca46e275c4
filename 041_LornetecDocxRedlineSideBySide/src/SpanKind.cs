namespace Lornetec.Docx.RedlineSideBySide;

/// <summary>
/// Match is zero, so a default SpanKind reads as Match.
/// </summary>
internal enum SpanKind
{
    Match = 0,
    Delete = 1,
    Insert = 2,
    MoveFrom = 3,
    MoveTo = 4,
    Restyle = 5,

    /// <summary>
    /// An atom that belongs to no change; numbering never picks it as a candidate.
    /// </summary>
    None = 6,

    /// <summary>
    /// A slice of text under one or more comment anchors, shaded only to measure comment geometry.
    /// </summary>
    Column = 7,
}
