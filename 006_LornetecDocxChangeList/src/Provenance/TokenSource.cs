namespace Lornetec.Docx.ChangeList.Provenance;

/// <summary>
/// One position, in an original document, a change-list token may come from or align with.
/// <para>
/// Matching on this identity is position-qualified and order-insensitive: the same literal in two different runs /
/// images / authors is two different sources, while a change list diffed against the document it was made from has
/// identically-located tokens that match. The parts before and after a source track-insert / track-delete differ in
/// run id but are one source, so it is keyed on the stable revision <c>w:id</c> (not a synthetic per-part runs-list
/// index), and per-branch alignment is left to the structural LCS diff.
/// </para>
/// <para>
/// <see cref="Point"/> distinguishes an empty <i>edit point</i> from a real source: an insertion anchor (a deleted
/// paragraph-only paragraph reverses to a Delete edit there) carries a <see cref="Kind"/> but no <see cref="Id"/>.
/// </para>
/// </summary>
public sealed record class TokenSource(TokenSourceKind Kind, string Id, TokenSourcePoint Point = TokenSourcePoint.None);
