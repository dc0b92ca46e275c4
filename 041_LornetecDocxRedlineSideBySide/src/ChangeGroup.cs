using System.Collections.Generic;
using Lornetec.ComparisonData.Converters.Ideal;

namespace Lornetec.Docx.RedlineSideBySide;
/// <summary>One depth-1 ChangeList entry, as the audit names it.</summary>
internal sealed record ChangeGroup(int Id, string Part, string? LeftParaId, string? RightParaId,
    string? MoveName)
{
    /// <summary>The <c>Style</c> deltas the entry carries, in ChangeList order.</summary>
    public IReadOnlyList<StyleDelta> Deltas { get; init; } = [];
    /// <summary>The move a moved depth-1 entry belongs to, or <c>null</c> when the entry is not part of a move.</summary>
    public MoveSlot? Move { get; init; }
}
