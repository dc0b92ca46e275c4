using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Layout.Text;

namespace Lornetec.Docx.Layout.Engine;

/// <summary>
/// Lightweight tokeniser that splits a run's text into whitespace and
/// non-whitespace chunks, and those chunks into wrap units that carry
/// their line-break opportunities.
/// </summary>
internal static class TextTokenizer
{
	/// <summary>
	///  Whether a char is a non-breaking space.
	/// </summary>
	public static bool IsNonBreakingSpace(char ch) => LayoutWhitespace.IsNonBreakingSpace(ch);

	private static bool IsExpandable(char ch) => LayoutWhitespace.IsExpandable(ch);

	/// <summary>
	///  Maximal runs of expandable whitespace and of everything else, in order.
	/// </summary>
	/// <row>
	///  "a b\tc" ⇒ chunks: a,␣,b,\t,c
	///  " " ⇒ chunks:  
	///  "ab cd" ⇒ chunks: ab,␣,cd
	/// </row>
	public static IEnumerable<string> TextChunks(string text, bool nbspGluesAdjacentSpaces = false)
	{
		// Empty text yields no chunks at all, not one empty chunk.
		if (text.Length == 0)
			yield break;

		// When enabled, expandable chars in a space run that also holds a non-breaking
		// space count as non-whitespace, so that run stays joined to its neighbours.
		bool[] gluedTo = nbspGluesAdjacentSpaces ? ComputeNbspGlue(text) : null;

		int start = 0;
		// Seeding from the first char keeps every yielded chunk non-empty; line 36 guarantees that
		// char exists.
		bool prevIsWs = IsExpandable(text[0]) && gluedTo?[0] is not true;
		for (int i = 1; i < text.Length; i++)
		{
			bool isWs = IsExpandable(text[i]) && gluedTo?[i] is not true;
			if (isWs != prevIsWs)
			{
				yield return text[start..i];
				start = i;
			}
			prevIsWs = isWs;
		}
		yield return text[start..];
	}

	/// <summary>
	/// Per-char map (aligned with <paramref name="text"/>) where <c>true</c> marks an expandable char inside a run of
	/// expandable and non-breaking spaces that holds at least one non-breaking space. <c>null</c> when no such run exists.
	/// </summary>
	private static bool[]? ComputeNbspGlue(string text)
	{
		bool[]? glued = null;
		int i = 0;
		while (i < text.Length)
		{
			// Chars that are neither expandable nor non-breaking never start a run.
			if (!IsExpandableOrNonBreaking(text[i])) { i++; continue; }
			int start = i;
			// nbsp presence alone gates allocation.
			bool nbspInRun = false;
			while (i < text.Length && IsExpandableOrNonBreaking(text[i]))
			{
				nbspInRun |= IsNonBreakingSpace(text[i]);
				i++;
			}
			if (nbspInRun)
			{
				// The map is allocated only once a run holds a non-breaking space, so text without
				// one returns null and costs nothing.
				glued ??= new bool[text.Length];
				// Non-breaking spaces stay false here; they are not expandable, so they already
				// count as non-whitespace.
				for (int k = start; k < i; k++) glued[k] = IsExpandable(text[k]);
			}
		}
		return glued;
	}

	/// <summary>
	/// Whether every char of the text is an expandable whitespace char.
	/// </summary>
	/// <row>
	///  " " ⇒ True
	///  "ab cd" ⇒ False
	///  "x" ⇒ False
	/// </row>
	public static bool IsWhitespace(string text) => text.All(IsExpandable);

	/// <summary>
	/// One wrap unit of a run: its text, whether a line-break opportunity sits immediately before it,
	/// and whether it is whitespace.
	/// </summary>
	public readonly record struct WrapUnit(string Text, bool BreakBefore, bool IsWhitespace);

	/// <summary>
	/// The unit list a run becomes once break opportunities are assigned. Whitespace chunks
	/// become single whitespace units; every other chunk is split after each break-after-dash
	/// char (<see cref="IsBreakAfterDash"/>) and, for East Asian text, between code points that
	/// East Asian line breaking allows to part. A break opportunity sits before every unit of a
	/// split chunk except its first.
	/// </summary>
	/// <row>
	///  "final,", false ⇒ ("final,", False, False)
	///  " ", false ⇒ (" ", False, True)
	///  "plan", false ⇒ ("plan", False, False)
	///  "1 408-352-7869.", false ⇒ ("1", False, False), (" ", False, True), ("408-", False, False), ("352-", True, False), ("7869.", True, False)
	/// </row>
	public static IEnumerable<WrapUnit> WrapUnits(string text, bool eastAsian, bool unicodeDashSet, bool nbspGluesAdjacentSpaces = false)
	{
		if (text.Length == 0)
			yield break;

		foreach (string chunk in TextChunks(text, nbspGluesAdjacentSpaces))
		{
			if (IsWhitespace(chunk))
			{
				// A whitespace chunk is never split, even when it holds several chars.
				yield return new WrapUnit(chunk, false, true);
			}
			else
			{
				bool first = true;
				foreach (string segment in SplitAtBreaks(chunk, eastAsian, unicodeDashSet))
				{
					// Only the first segment of a chunk has no break before it. For example,
					// "408-352-7869." gives "408-" False, "352-" True, "7869." True.
					yield return new WrapUnit(segment, !first, false);
					first = false;
				}
			}
		}
	}

	/// <summary>
	/// Splits a non-whitespace chunk into segments: a new segment starts after a
	/// break-after-dash code point and, when <paramref name="eastAsian"/> is set, wherever
	/// East Asian line breaking allows a break between two adjacent code points.
	/// </summary>
	private static IEnumerable<string> SplitAtBreaks(string chunk, bool eastAsian, bool unicodeDashSet)
	{
		int segStart = 0, i = 0, lastCp = 0;
		while (i < chunk.Length)
		{
			(int cp, int len) = SurrogateScalar.DecodeAt(chunk, i);
			// The test looks at the previous code point, so a dash ends its own segment. The i >
			// segStart guard stops an empty first segment, since lastCp starts at 0 and an East
			// Asian first char could otherwise report a break.
			bool breakNow = (IsBreakAfterDash(lastCp, unicodeDashSet)
					|| (eastAsian && IsEastAsianBreakBetween(lastCp, cp)))
				&& i > segStart;
			if (breakNow)
			{
				yield return chunk[segStart..i];
				segStart = i;
			}
			lastCp = cp;
			// Advancing by the decoded length keeps surrogate pairs inside one segment.
			i += len;
		}
		yield return chunk[segStart..];
	}

	/// <summary>
	/// Break-after-dash vocabulary: <c>-</c> U+002D HYPHEN-MINUS, U+2013 EN DASH and
	/// U+2014 EM DASH always; U+2010 HYPHEN and U+2012 FIGURE DASH only behind the
	/// unicodeDashSet gate.
	/// </summary>
	/// <row>
	///  45, false ⇒ True
	///  8211, false ⇒ True
	///  8212, false ⇒ True
	///  8723, false ⇒ False
	///  52, false ⇒ False
	///  8210, true ⇒ True
	///  8210, false ⇒ False
	/// </row>
	public static bool IsBreakAfterDash(int cp, bool unicodeDashSet) => cp switch
	{
		'-' or '\u2013' or '\u2014' => true,
		'\u2010' or '\u2012' => unicodeDashSet,
		_ => false,
	};

	/// <summary>
	/// Whether the code point is a dash kept whole in East Asian typography:
	/// U+002D HYPHEN-MINUS or U+2014 EM DASH.
	/// </summary>
	public static bool IsEastAsianTypographyKeepWholeDash(int cp) => cp is '-' or '\u2014';

	/// <summary>
	/// Whether East Asian line breaking allows a break between two code points: the first
	/// may end a line, the second may start one, and at least one of them is East Asian.
	/// </summary>
	private static bool IsEastAsianBreakBetween(int cp, int nextCp) => !(EastAsianScript.IsNonEnder(cp)
			|| EastAsianScript.IsNonStarter(nextCp))
		&& (EastAsianScript.IsEastAsian(cp) || EastAsianScript.IsEastAsian(nextCp));

	/// <summary>
	/// ComputeNbspGlue uses this to find the extent of a mixed space run.
	/// </summary>
	internal static bool IsExpandableOrNonBreaking(char ch) => IsExpandable(ch) || IsNonBreakingSpace(ch);
}
