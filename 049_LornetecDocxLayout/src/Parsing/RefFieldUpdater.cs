/*
 * Defines the data shapes and helpers for resolving REF complex fields in a Word body. Records
 * describe a field's delimiter runs and instruction, pending inline or block replacements, and
 * bookmarked block ranges with an optional row span. The instruction check tokenises a field
 * instruction, keeping quoted text together, and accepts it only as a REF to a bare bookmark name
 * whose other switches leave the result text unchanged. Two case-insensitive sets list the
 * switches and format names that count as leaving the text unchanged.
 */
using System;
using System.Collections.Generic;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;
using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Parsing;

internal static class RefFieldUpdater
{
	private abstract record class PendingUpdate
	{
		public abstract void Apply();
	}

	private sealed record class InlineUpdate(OpenXmlElement Separate, OpenXmlElement End, List<OpenXmlElement> Content) : PendingUpdate
	{
		public override void Apply()
		{
		}
	}

	private sealed record class BlockUpdate(Paragraph Host, List<OpenXmlElement> Blocks) : PendingUpdate
	{
		public override void Apply()
		{
		}
	}

	private sealed record class ComplexField(Run Begin, Run Separate, Run End, string Instruction, Run TypeRun);

	private sealed record class RangeBlock(OpenXmlElement Source, (int First, int Last)? Rows = default)
	{
		public IEnumerable<OpenXmlElement> CopiedContent()
		{
			return null;
		}

		public OpenXmlElement Copy()
		{
			return null;
		}
	}

	private sealed record class BlockRange(bool OpensInParagraph, bool ClosesInParagraph, List<RangeBlock> Blocks);

	/// <summary>
	/// The \h switch only turns the result into a hyperlink, so it keeps the text. The ordinal
	/// ignore-case comparer lets \H match too.
	/// </summary>
	private static readonly HashSet<string> TextNeutralSwitches = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "\\h" };

	/// <summary>
	/// Format names accepted after \*. MERGEFORMAT and CHARFORMAT govern formatting of the result,
	/// not its characters. Matching ignores case, so "mergeformat" also passes.
	/// </summary>
	private static readonly HashSet<string> TextNeutralFormats = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "MERGEFORMAT", "CHARFORMAT" };

	private const string WordprocessingDrawingNamespace = "http://schemas.openxmlformats.org/drawingml/2006/wordprocessingDrawing";

	internal static Body? Update(Body body, List<Diagnostic> diagnostics)
	{
		return null;
	}

	private static bool HasAnyRefInstruction(Body body)
	{
		return true;
	}

	private static List<PendingUpdate>? FindUpdates(Body body)
	{
		return null;
	}

	private static RefResultFormat FormatOf(ComplexField field)
	{
		return default(RefResultFormat);
	}

	private static string TypeOf(FieldChar fieldChar)
	{
		return null;
	}

	private static bool IsDelimiterRun(Run run)
	{
		return true;
	}

	private static bool IsLocked(Run begin)
	{
		return true;
	}

	private static IEnumerable<ComplexField> ComplexFields(Paragraph paragraph)
	{
		return null;
	}

	/// <summary>
	/// Returns true, with the bookmark name in target, only for a REF instruction that uses neutral
	/// switches alone. For example, "REF Fig1 \h \* MERGEFORMAT" yields true with target "Fig1",
	/// while "REF Fig1 \p" yields false. On every false return, target stays null.
	/// </summary>
	private static bool IsTextNeutralRef(string instruction, out string target)
	{
		target = null;
		if (instruction == null)
		{
			return false;
		}
		IReadOnlyList<string> tokens = OtherwiseSwitchSplitter.TokenisePreservingQuotes(instruction);
		// At least two tokens are needed, the keyword and a name. A lone "REF" is rejected, and so
		// is any instruction whose first token is some other field keyword.
		if (tokens.Count < 2 || !string.Equals(tokens[0], "REF", System.StringComparison.OrdinalIgnoreCase))
		{
			return false;
		}
		string bookmark = tokens[1];
		// A second token that starts with a quote or a backslash is a literal or a switch, not a
		// bookmark name, so the field is not treated as a plain reference.
		if (string.IsNullOrEmpty(bookmark) || bookmark[0] == '"' || bookmark[0] == '\\')
		{
			return false;
		}
		// Scans every token after the bookmark name. One non-neutral switch is enough to reject
		// the whole instruction.
		for (int i = 2; i < tokens.Count; i++)
		{
			string token = tokens[i];
			if (TextNeutralSwitches.Contains(token))
			{
				continue;
			}
			// Skips the format name as well, so it is not examined as a switch of its own on the
			// next pass.
			if (token.Equals("\\*", System.StringComparison.OrdinalIgnoreCase) && i + 1 < tokens.Count && TextNeutralFormats.Contains(tokens[i + 1]))
			{
				i++;
			}
			else
			{
				// Rejects any other switch, and also a trailing \* that has no format name after
				// it.
				if (!token.Equals("\\*", System.StringComparison.OrdinalIgnoreCase) || i + 1 >= tokens.Count)
				{
					return false;
				}
				string format = tokens[i + 1];
				if (!string.Equals(format, "CHARFORMAT", System.StringComparison.OrdinalIgnoreCase))
				{
					return false;
				}
				i++;
			}
		}
		// The name is assigned only once all switches have passed, so callers never get a target
		// for a rejected field.
		target = bookmark;
		return true;
	}

	private static PendingUpdate? BuildUpdate(Paragraph host, ComplexField field, BookmarkStart start, BookmarkEnd end, RefResultFormat format)
	{
		return null;
	}

	private static List<OpenXmlElement> Formatted(List<OpenXmlElement> content, RefResultFormat format)
	{
		return null;
	}

	private static List<OpenXmlElement> Detach(Paragraph paragraph)
	{
		return null;
	}

	private static bool IsRangeMarker(OpenXmlElement element)
	{
		return true;
	}

	private static bool IsContentlessRun(OpenXmlElement element)
	{
		return true;
	}

	private static bool IsRangeStart(OpenXmlElement element)
	{
		return true;
	}

	private static BlockRange RangeOf(Paragraph host, BookmarkStart start, Paragraph first, Paragraph last)
	{
		return null;
	}

	private static BlockRange? SiblingRange(Paragraph host, OpenXmlElement container, OpenXmlElement? a, OpenXmlElement? b, Paragraph? first, Paragraph? last)
	{
		return null;
	}

	private static Paragraph? ParagraphOf(OpenXmlElement marker, bool opening)
	{
		return null;
	}

	private static OpenXmlElement? ChildOf(OpenXmlElement container, OpenXmlElement element)
	{
		return null;
	}

	private static bool HasPlainRows(Table? table)
	{
		return true;
	}

	private static List<OpenXmlElement> SiblingsBetween(OpenXmlElement from, OpenXmlElement to)
	{
		return null;
	}

	private static bool IsCopyable(IEnumerable<OpenXmlElement> content)
	{
		return true;
	}

	private static List<OpenXmlElement> CloneAll(IEnumerable<OpenXmlElement> elements, bool hostContent = false)
	{
		return null;
	}

	private static string TextOf(IEnumerable<OpenXmlElement> elements)
	{
		return null;
	}

	private static bool IsFloatingObject(OpenXmlElement node)
	{
		return true;
	}

	private static bool IsInsideObject(OpenXmlElement node)
	{
		return true;
	}
}
