namespace Lornetec.Docx.Layout.Model;

/// <summary>
/// A deferred <c>STYLEREF</c> field's reference. MS-DOCX section
/// 2.5.1.36: "a STYLEREF <c>\l</c> field ... displays the previous (or
/// following) paragraph/heading that has a paragraph style with the same
/// ID as the paragraph style identified by the first argument to the
/// field" — and the old-word-documents suite confirms "previous
/// paragraph" is document order strictly before the paragraph holding the
/// field, the nearest heading with at least one inline (but not an empty
/// one: its "second."/"third." headings carry runs whose properties
/// differ yet whose text is empty, and "STYLEREF does not match empty
/// paragraphs"). <see cref="StyleIds"/> holds every style the
/// <c>\s</c> switch listed, at any pipeline stage. <see cref="MatchesUnstyled"/>
/// marks a field naming the default head styles by their <c>styleId</c>
/// (<c>Title</c> = STYLEREF 3, <c>Heading{1–9}</c>): an unstyled heading
/// still matches it, its effective style being the document's default
/// heading. <see cref="ParagraphNumber"/> takes the previous heading's
/// resolved list-item number instead of its text; <see cref="FromBottom"/>
/// (<c>\l</c>) skips the heading whose inline range ends in the holding
/// paragraph — its own autonumber resolves with the switch semantics
/// applied. One deferral object is shared across the paragraph's split
/// <see cref="Run.StyleRef"/> pieces, so a STYLEREF revision group
/// resolves once.
/// </summary>
internal sealed record StyleRefDeferral(
	IReadOnlySet<string> StyleIds,
	bool MatchesUnstyled,
	bool ParagraphNumber,
	bool FromBottom);
