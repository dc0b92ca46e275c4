using System.Collections.Generic;

namespace Lornetec.Docx.RedlineSideBySide;
/// <summary>
/// The audit a side-by-side projection produced alongside its two documents, keyed for the lookups a
/// side-by-side verifier needs: the depth-1 entries, the per-side paragraph projections, and which
/// paragraphs a revision landed in.
/// </summary>
/// <param name="Left">The left (original) side.</param>
/// <param name="Right">The right (revised) side.</param>
/// <param name="Groups">Depth-1 entry ID to the entry.</param>
/// <param name="RevisionParagraphs">Emitted revision <c>w:id</c> to the two paragraphs it landed in — the
/// spliced committed side and the matching edit piece, in that order. Either element may be <c>null</c>.</param>
/// <param name="LeadingRunParagraphs">Parent-revision <c>w:id</c> to the committed paragraph that receives the
/// leading run of the unit the revision took effect in.</param>
internal sealed record RevisionProjection(SideProjection Left, SideProjection Right,
    IReadOnlyDictionary<int, ChangeGroup> Groups,
    IReadOnlyDictionary<string, (string? SplicedPara, string? PieceParaId)> RevisionParagraphs,
    IReadOnlyDictionary<string, string> LeadingRunParagraphs);
