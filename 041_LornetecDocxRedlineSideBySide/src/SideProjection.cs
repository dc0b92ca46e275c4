using System;
using System.Collections.Generic;
using Lornetec.Docx.Compare;

namespace Lornetec.Docx.RedlineSideBySide;

/// <summary>
/// One side of a projected comparison: the per-side bookkeeping plus the
/// projection-owned structure (paragraphs and spans).
/// </summary>
internal sealed record SideProjection(
	Side       Side,
	int        SourceParagraphs,
	int        RevisionParagraphsWithoutId,
	int        DuplicatePartPieces,
	IReadOnlyList<string>                UnresolvedIds,
	IReadOnlyDictionary<string, int>     UnpairedByContext,
	IReadOnlyList<ParagraphProjection>            Paragraphs,
	IReadOnlyList<ProjectedSpan>                  Spans,
	RunnerSplit? RunnerSplit = null)
{
	/// <summary>Table renders this side carries. Empty unless set.</summary>
	public IReadOnlyList<TableRegion> TableRegions { get; init; } = Array.Empty<TableRegion>();

	/// <summary>
	/// Comment-range anchors. Empty until a producer populates it.
	/// </summary>
	public IReadOnlyList<SourceCommentAnchor> CommentAnchors { get; init; } = Array.Empty<SourceCommentAnchor>();

	/// <summary>
	/// Matched-content spans. Empty until a producer populates it.
	/// </summary>
	public IReadOnlyList<ProjectedSpan> MatchSpans { get; init; } = Array.Empty<ProjectedSpan>();

	/// <summary>
	/// Cluster key → the other keys belonging to the same cluster. Empty until a
	/// producer populates it.
	/// </summary>
	public IReadOnlyDictionary<string, string[]> ClusterMembers { get; init; } = new Dictionary<string, string[]>();
}
