using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.LayoutAgnostic;

/// <summary>
/// One paragraph (or one table-cell paragraph) of the canonical body, together with everything the projection
/// and the tiling need to know about it.
/// </summary>
internal sealed record ParagraphUnit(string Text, string ParentKey, TableCellLocation? TableCell, XElement? SourceParagraph)
{
	/// <summary>The source paragraphs this unit stands for; when not set, just <see cref="SourceParagraph"/>, or none.</summary>
	public IReadOnlyList<XElement> OriginParagraphs
	{
		// A fresh one-element array is built on every read when no explicit list was set, so
		// callers should not rely on reference identity between reads.
		get => field ?? (SourceParagraph is null ? Array.Empty<XElement>() : new[] { SourceParagraph });
		init;
	}

	/// <summary>Width of the containing section, in twips; zero when unknown.</summary>
	public int SectionWidthTwips { get; init; }

	/// <summary>
	/// Width of this unit's text column, in twips: its slot width when the section is compacted, which for the
	/// usual single column is the whole text area.  Zero when unknown.
	/// </summary>
	public int EffectiveWidthTwips { get; init; }

	/// <summary>True when the section has several columns.</summary>
	public bool SectionIsMultiColumn { get; init; }

	/// <summary>Which column of such a section the unit occupies, measured in paint order from the left; zero otherwise.</summary>
	public int ColumnIndex { get; init; }

	/// <summary>Which out-of-line store the unit came from, if any; ordinary body text leaves this as <see cref="OutOfLineKind.None"/>.</summary>
	public OutOfLineKind Kind { get; init; }

	/// <summary>True when the unit was harvested from one of the notes parts rather than the body.</summary>
	public bool IsOutOfLine => Kind != OutOfLineKind.Body;

	/// <summary>The mark Word wrote into the source part: the number for an endnote, the character for a comment.</summary>
	public string? NoteMark { get; init; }

	/// <summary>
	/// For a note or comment, the measured width, in twips, of its repeated reference mark plus the line's first
	/// tab stop — what Word reserves in front of every wrapping line of a short note without an explicit tab.
	/// </summary>
	public int MinColumnWidthTwips { get; init; }

	/// <summary>The text broken into layout atoms; an atom is never split by the line tiling.</summary>
	public IReadOnlyList<ParagraphAtom> Atoms
	{
		// When no atoms were supplied, each character of Text becomes one atom and the list is
		// cached on first read; "ab" yields two TextAtoms.
		get => field ??= Text.Select(c => (ParagraphAtom)new TextAtom(c, c, null)).ToList();
		init;
	}

	/// <summary>True when every diffable atom is a graphic; used to score a missing or reappearing picture.</summary>
	public bool IsImageOnly
	{
		get
		{
			// Non-diffable atoms are ignored, so a paragraph holding one picture plus only
			// non-diffable atoms still counts as image-only.
			List<ParagraphAtom> diffable = Atoms.Where(atom => atom.IsDiffable).ToList();
			// An empty or wholly non-diffable paragraph is never image-only, because All would be
			// true on an empty list.
			return diffable.Count > 0 && diffable.All(atom => atom is EmbedAtom);
		}
	}
}
