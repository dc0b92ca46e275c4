/*
 * Holds the result of projecting a revision document onto its two stamped sources, pairing each
 * side's projection with change groups, comments and per-paragraph text lookups.
 */
namespace Lornetec.Docx.RedlineSideBySide;

internal sealed record RedlineSideBySideProjection(
    string LeftSourcePath,
    string RightSourcePath,
    string RevisionPath,
    SideProjection Left,
    SideProjection Right,
    IReadOnlyDictionary<int, ChangeGroup> Groups)
{
    public CommentProjection Comments { get; init; } = CommentProjection.Empty;
    public required IReadOnlyDictionary<string, (string Left, string Right)> RevisionParagraphs { get; init; }
    public required IReadOnlyDictionary<string, string> LeadingRunParagraphs { get; init; }
}
