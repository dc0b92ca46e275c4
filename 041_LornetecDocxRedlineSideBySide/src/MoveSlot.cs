namespace Lornetec.Docx.RedlineSideBySide;

/// <summary>
/// Where a move paragraph renders on one side, and whether it wraps an edit —
/// used to order round-trip move pairs correctly (only edits can swap order).
/// </summary>
internal sealed record MoveSlot(int Part, int Order, bool IsEdit);
