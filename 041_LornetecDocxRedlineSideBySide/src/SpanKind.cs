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
}
