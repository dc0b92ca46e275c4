using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Lornetec.Bind.Pdf.Assemble;

/// <summary>
/// The two-level draft-bundle page numbering: front-matter pages 1..n, then entry ranges
/// like "7", "A/1", "B/3-4" — and the resulting index page list.
/// </summary>
internal sealed class BundleNumbering
{
	private BundleNumbering(
		int frontMatterPages,
		IReadOnlyList<OutputPage> pages,
		IReadOnlyList<EntryPages> entries,
		int total)
	{
		FrontMatterPages = frontMatterPages;
		Pages = pages;
		Entries = entries;
		Total = total;
	}

	/// <summary>The front-matter pages, numbered before the entry document.</summary>
	public int FrontMatterPages { get; }

	/// <summary>
	/// Just the front-matter pages, without any entries.
	/// </summary>
	public BundleNumbering FrontMatterOnly()
	{
		var n = FrontMatterPages;
		// The shortened numbering keeps the full bundle's Total, so page counts stay the same as
		// for the whole document.
		return new BundleNumbering(n, [.. Pages.Take(FrontMatterPages)], [], Total);
	}

	/// <summary>Every output page, in output order.</summary>
	public IReadOnlyList<OutputPage> Pages { get; }

	/// <summary>The entries, in flatten order, with their number ranges.</summary>
	public IReadOnlyList<EntryPages> Entries { get; }

	/// <summary>The finished document's page count.</summary>
	public int Total { get; }

	/// <summary>
	/// Flattens a tree into numbered entries. Loose entries at the root carry no section
	/// letter; a section's entries carry its number, or else the letter of its position
	/// (A, B, C, … in order).
	/// </summary>
	public static IReadOnlyList<FlatEntry> Flatten(
		IReadOnlyList<AssemblyNode> root,
		Func<AssemblyEntry, int> pageCount)
	{
		List<FlatEntry> flat = [];
		for (var i = 0; i < root.Count; i++)
			switch (root[i])
			{
				case AssemblyEntry e:
					flat.Add(new FlatEntry(e, "", null, pageCount(e)));
					break;
				case AssemblySection s:
					// The position letter counts every root node, loose entries included, so a
					// section third at the root is "C". Only direct entry children are flattened.
					var letter = s.Number ?? Letters(i + 1);
					flat.AddRange(s.Children.OfType<AssemblyEntry>()
						.Select(e => new FlatEntry(e, letter, s, pageCount(e))));
					break;
			}
		return flat;
	}

	/// <summary>Numbers the entries (against <paramref name="rule"/>), front matter first.</summary>
	public static BundleNumbering Number(
		IReadOnlyList<FlatEntry> flat, NumberingRule rule, int frontMatterPages)
	{
		// Starting at zero numbers the front matter in Arabic numerals, continuous with
		// the entries; otherwise the front matter gets roman numerals of its own.
		var startAtZero = rule.Start == NumberingStart.FirstPage;
		List<OutputPage> pages = [];
		for (var p = 0; p < frontMatterPages; p++)
			pages.Add(startAtZero
				? new OutputPage(p, null, 0, p + 1, Id: null, Label: (p + 1).ToString(CultureInfo.InvariantCulture))
				: new OutputPage(p, null, 0, null, Id: null, Label: Roman(p + 1)));

		List<EntryPages> entries = [];
		// When numbering starts at zero, entries continue after the front matter: with 3
		// front-matter pages the first entry page is 4.
		var arabicCounter = startAtZero ? frontMatterPages : 0;
		Dictionary<string, int> sectionCounters = new(StringComparer.Ordinal);
		foreach (var f in flat)
		{
			// An entry with no pages gets a null first page and, through RangeText, empty range
			// text.
			var firstPage = f.PageCount > 0 ? pages.Count : (int?)null;
			var tag = f.SectionLetter.Length > 0 ? f.SectionLetter + rule.SectionSeparator : "";
			for (var k = 0; k < f.PageCount; k++)
			{
				// Per-section counters are keyed by letter, so sections sharing a Number share one
				// count, and loose entries share the "" counter.
				var arabic = rule.PerSection
					? sectionCounters[f.SectionLetter] =
						sectionCounters.GetValueOrDefault(f.SectionLetter) + 1
					: ++arabicCounter;
				// An authored page ID replaces the computed label, but the counter still advances,
				// so later pages keep their positions.
				var pageId = f.Entry.PageIds is { } ids && k < ids.Count ? ids[k] : null;
				var label = pageId ?? (rule.PerSection
					? tag + arabic.ToString(CultureInfo.InvariantCulture)
					: arabic.ToString(CultureInfo.InvariantCulture));
				pages.Add(new OutputPage(pages.Count, f, k + 1, arabic, Id: pageId, Label: label)
				{
					Section = tag
				});
			}
			entries.Add(new EntryPages(f, firstPage, RangeText(f, firstPage, pages, rule)));
		}

		return new BundleNumbering(
			frontMatterPages, pages, entries, startAtZero ? pages.Count : pages.Count - frontMatterPages);
	}

	private static string RangeText(
		FlatEntry f, int? firstPage, List<OutputPage> pages, NumberingRule rule)
	{
		if (firstPage is not { } first) return "";
		var firstOut = pages[first];
		// This is valid because this entry's pages were appended just before, starting at first.
		var lastOut = pages[first + f.PageCount - 1];

		// An index/tab/image entry's own content numbers it (IndexShows=Label only) —
		// the authored words — but only when its own page carries no printed page number
		// (an explicit Page ID has the final say).
		if (rule.IndexShows == IndexPagesColumn.Identifiers && firstOut.Id is null &&
			(f.Entry.Label is { Length: > 0 } own))
			return own.Replace("–", rule.RangeSeparator, StringComparison.Ordinal);

		string from, to;
		if (rule.IndexShows == IndexPagesColumn.Identifiers && firstOut.Id is not null &&
			lastOut.Id is not null)
			(from, to) = (firstOut.Id, lastOut.Id);
		else if (!rule.PerSection)
		{
			// whole printed page numbers
			string F(OutputPage p) => p.Number.GetValueOrDefault()
				.ToString(CultureInfo.InvariantCulture);
			(from, to) = (F(firstOut), F(lastOut));
		}
		else
			(from, to) = (firstOut.Label, lastOut.Label);
		// A one-page entry shows a single number, e.g. "7" rather than "7-7".
		return from == to ? from : from + rule.RangeSeparator + to;
	}

	/// <summary>"A", "B", … "Z", "AA" … (letter sections and their entries).</summary>
	internal static string Letters(int n)
	{
		string s = "";
		// Bijective base 26 with no zero digit: 1→A, 26→Z, 27→AA, 28→AB. A value of zero or less
		// gives "".
		for (var i = n; i > 0; i = (i - 1) / 26)
			s = (char)('A' + (i - 1) % 26) + s;
		return s;
	}

	/// <summary>Lowercase roman numerals for the un-numbered front-matter pages.</summary>
	internal static string Roman(int n)
	{
		(int value, string sym)[] table =
		[
			(1000, "m"), (900, "cm"), (500, "d"), (400, "cd"), (100, "c"), (90, "xc"),
			(50, "l"), (40, "xl"), (10, "x"), (9, "ix"), (5, "v"), (4, "iv"), (1, "i"),
		];
		string s = "";
		foreach (var (value, sym) in table)
			for (; n >= value; n -= value) s += sym;
		return s;
	}
}
