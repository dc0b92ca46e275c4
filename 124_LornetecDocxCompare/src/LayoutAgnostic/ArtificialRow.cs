using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Docx.Compare.LayoutAgnostic;

/// <summary>Splits paragraph units into artificial per-row or per-column units.</summary>
internal static class ArtificialRow
{
	/// <summary>
	/// Splits a paragraph's atoms where the leading text of successive structure rows is found. Trailing
	/// whitespace atoms are dropped from each piece. <paramref name="unit"/> is returned unchanged
	/// when fewer than two rows can be aligned with the unit's text.
	/// </summary>
	public static IReadOnlyList<ParagraphUnit> SplitRows(ParagraphUnit unit, IReadOnlyList<IReadOnlyList<ParagraphUnit>> structureRows)
	{
		var text = unit.Text;
		var atoms = unit.Atoms;

		// Text characters ↔ atom indexes: unit text is the diffable atom text.
		var atomIndex = new int[text.Length];
		// The map assumes each diffable atom contributes one character to the text; k is bounded
		// so a mismatch never writes past the array.
		for (int i = 0, k = 0; i < atoms.Count && k < atomIndex.Length; i++)
		{
			if (atoms[i].IsDiffable)
				atomIndex[k++] = i;
		}

		var boundaries = new List<int>();

		int pos = 0;
		var aligned = 0;
		foreach (var row in structureRows)
		{
			// A row's key is the first cell with visible text; rows with only blank cells cannot
			// be aligned and are skipped.
			var cellText = row.FirstOrDefault(cell => !string.IsNullOrWhiteSpace(cell.Text))?.Text;
			if (string.IsNullOrEmpty(cellText))
				continue;

			// Searching from the end of the previous match keeps rows in order, so a later row's
			// text earlier in the paragraph is ignored.
			var offset = Locate(text, cellText, pos);
			if (offset < 0)
				continue;

			// The first aligned row starts the first piece at atom 0, so only later rows add a
			// boundary.
			if (aligned > 0)
				boundaries.Add(atomIndex[offset]);

			pos = offset + cellText.Length;
			aligned++;
		}

		// With one aligned row there is nothing to split, so the unit is kept whole.
		if (aligned < 2 || boundaries.Count == 0)
			return new[] { unit };

		var boundaryList = new List<int> { 0 };
		boundaryList.AddRange(boundaries);
		boundaryList.Add(atoms.Count);

		var pieces = new List<ParagraphUnit>();
		// Consecutive boundaries give half-open ranges; two aligned rows yield boundaries {0, b,
		// atoms.Count} and two pieces.
		for (int k = 0; k + 1 < boundaryList.Count; k++)
			pieces.Add(WithAtoms(unit, AtomsBetween(atoms, boundaryList[k], boundaryList[k + 1])));

		return pieces;
	}

	/// <summary>
	/// Finds <paramref name="needle"/> in <paramref name="haystack"/> at or after
	/// <paramref name="searchFrom"/>, returning its start offset or −1. A match only counts at the
	/// start of the haystack or directly after whitespace.
	/// </summary>
	private static int Locate(string haystack, string needle, int searchFrom)
	{
		var scan = searchFrom;
		while (scan <= haystack.Length - needle.Length)
		{
			var index = haystack.IndexOf(needle, scan, StringComparison.Ordinal);
			if (index < 0)
				return -1;
			// Requiring whitespace before the match keeps a row key such as "5" from matching
			// inside "15".
			if (index == 0 || char.IsWhiteSpace(haystack[index - 1]))
				return index;
			// Advancing by one finds overlapping candidates that a whole-needle skip would miss.
			scan = index + 1;
		}
		return -1;
	}

	/// <summary>
	/// The atoms in <c>[from, to)</c>, minus trailing whitespace atoms.
	/// </summary>
	private static IReadOnlyList<ParagraphAtom> AtomsBetween(IReadOnlyList<ParagraphAtom> atoms, int from, int to)
	{
		// Stopping at from leaves an all-whitespace range empty instead of inverted.
		while (to > from && char.IsWhiteSpace(atoms[to - 1].Char))
			to--;

		var result = new List<ParagraphAtom>(to - from);
		for (int i = from; i < to; i++)
			result.Add(atoms[i]);
		return result;
	}

	/// <summary>A copy of <paramref name="source"/> carrying only the given atoms.</summary>
	private static ParagraphUnit WithAtoms(ParagraphUnit source, IReadOnlyList<ParagraphAtom> atoms)
	{
		var unit = source with
		{
			Text = atoms.Where(atom => atom.IsDiffable).Select(atom => atom.DiffChar).StringConcat(),
			// A row piece has no single cell, so the inherited cell location is cleared.
			TableCell = null,
			OriginParagraphs = source.OriginParagraphs,
			SourceParagraph = null,
			Atoms = atoms,
		};
		return unit;
	}

	/// <summary>
	/// Splits a table cell paragraph at its tab atoms into one artificial unit per non-empty column,
	/// each located at the given table row and its column index.
	/// </summary>
	/// <returns>
	/// <paramref name="unit"/> unchanged when <paramref name="columnCount"/> is below 2, no atom is a
	/// tab, or fewer than two non-empty columns remain; otherwise one artificial unit per column, in
	/// document order.
	/// </returns>
	public static IReadOnlyList<ParagraphUnit> Split(ParagraphUnit unit, string tableKey, int rowIndex, int columnCount)
	{
		if (columnCount < 2 || unit.Atoms.All(atom => atom.Char != '\t'))
			return new[] { unit };

		// Each group starts at a tab, which is then removed; groups left empty by adjacent or edge
		// tabs are dropped.
		var columns = unit.Atoms.GroupAdjacent((a, next) => next.Char != '\t')
			.Select(group => group.Where(atom => atom.Char != '\t').ToList())
			.Where(group => group.Count > 0)
			.ToList();

		if (columns.Count < 2)
			return new[] { unit };

		return columns.SelectWithIndex().Select(item =>
			WithTableCell(unit, item.Item1, tableKey, rowIndex, item.Item2, columnCount)).ToList();
	}

	/// <summary>A copy of <paramref name="source"/> carrying the given atoms and table cell location.</summary>
	private static ParagraphUnit WithTableCell(ParagraphUnit source, IReadOnlyList<ParagraphAtom> atoms, string tableKey, int rowIndex, int columnIndex, int columnCount)
	{
		var unit = source with
		{
			Text = atoms.Where(atom => atom.IsDiffable).Select(atom => atom.DiffChar).StringConcat(),
			TableCell = new TableCellLocation(tableKey, rowIndex, columnIndex, columnCount),
			OriginParagraphs = source.OriginParagraphs,
			SourceParagraph = null,
			Atoms = atoms,
		};

		return unit;
	}
}
