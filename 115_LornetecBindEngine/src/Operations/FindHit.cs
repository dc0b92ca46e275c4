using Lornetec.Bind.Types;
using System.Text.Json.Nodes;

namespace Lornetec.Bind.Engine.Operations;

/// <summary>
/// One phrase hit, as both the IDs were baked and the text as it was seen: the engine's
/// per-version hit list. The mapped tier reads every field; the recomputed tier reads
/// HitKey (the stable-ID contract), DocumentId and SourceVersion (which document's segment
/// lines get rebuilt), Criterion and Origin (the match), and Covers (which margin cell the
/// hit falls under).
/// </summary>
/// <param name="HitKey">
/// Stable across versions per (row, origin, snippet prefix), assigned in scan order; the
/// only stable thing an override can carry.
/// </param>
/// <param name="DocumentId">
/// The owning document: the criterion's ReferenceDocumentId for a from hit, the other
/// document's for a to hit. The recomputed tier rebuilds that document's segment lines.
/// </param>
/// <param name="SourceVersion">
/// The version the segments were scanned from. The recomputed tier checks the lines'
/// OriginatingConfirmedVersionId against it and re-serves the durable results from timeline
/// positions when they moved on, since the embedded results are not refreshed by timeline
/// amendments.
/// </param>
/// <param name="Criterion">The inbound criterion serial (its Value.Identifier), verbatim.</param>
/// <param name="Origin">
/// &quot;from&quot; for criterion phrases, &quot;to&quot; for adversarial ones; the closed
/// pair within the scope.
/// </param>
/// <param name="Snippet">
/// The cleaned cited text as it was baked at discovery: the corpus's cleanup pipeline
/// applied to the scanned line text, stored so the hit can render from the segment lines
/// alone without re-running the scan.
/// </param>
/// <param name="OcrConfidence">
/// The lowest confidence among the line's strong cells; null when none (an image-only
/// document), read as full confidence where ordering by trust matters.
/// </param>
/// <param name="Segments">
/// The segment lines the hit occupies in its document (a run's split member all appear);
/// the annotator locations to tag.
/// </param>
/// <param name="Covers">
/// Criterion serials whose margin cell the hit falls under, from new criteria only (an
/// override's cover merges on at flatten). The engine carries these opaquely and the host
/// interprets them by namespace: all document-side criteria lead and, in a decisions room,
/// &quot;/decisions&quot;-prefixed map-side criteria follow (empty elsewhere).
/// </param>
/// <param name="Position">
/// The measured position; the default value when the version has no measurement for the
/// page or the text-pattern retrieval failed.
/// </param>
/// <param name="Text">The text at those boxes; byte-matched against the snippet on the far tier.</param>
/// <param name="Group">
/// The redaction name group containing Text, null when it is none. Carried while measuring
/// so the synthetic list's snippet-prefix aliases inherit their member's group; the Dto
/// mapping drops it (NameGroupRef is engine-internal).
/// </param>
internal sealed record FindHit(
	string HitKey,
	string DocumentId,
	int SourceVersion,
	string Criterion,
	string Origin,
	string Snippet,
	double? OcrConfidence,
	IReadOnlyList<(int SegmentSequence, JsonObject Line)> Segments)
{
	/// <summary>
	/// Defaults to an empty list, so a hit with no covers enumerates as nothing instead of needing
	/// a null check.
	/// </summary>
	public IReadOnlyList<string> Covers { get; init; } = [];

	/// <summary>
	/// An unset Position keeps its type's default, which also stands for a missing measurement or a
	/// failed retrieval, so readers cannot tell a real position equal to the default from no
	/// measurement at all.
	/// </summary>
	public HitPosition Position { get; init; }
	/// <summary>
	/// Defaults to empty rather than null, so the far-tier byte match against Snippet needs no null
	/// check.
	/// </summary>
	public string Text { get; init; } = "";

	/// <summary>
	/// Like the other init-only members, this is fixed once the hit is built; changing it needs a
	/// with-expression copy.
	/// </summary>
	public NameGroupRef? Group { get; init; }
}
