/*
 * Maps each PAGE field to a sentinel character keyed by its effective number format, so PAGE
 * fields with the same format share one sentinel and different formats get distinct ones. The
 * format comes from the first recognised \* switch in the instruction. Without one it comes from
 * the section's ordinal format, and with neither it is decimal.
 */
using Lornetec.Docx.Common.Utilities;
using Lornetec.Docx.Compare.Utils;
using Lornetec.Docx.Format.Numbering.Ordinals;
using Lornetec.Utilities.NetStandard.Extensions;

using System;
using System.Collections.Generic;
using System.Linq;

namespace Lornetec.Docx.Compare.LayoutAgnostic;

/// <summary>
/// Assigns a stable sentinel to each <c>PAGE</c> field.
/// </summary>
internal sealed class PageFieldSentinelAllocator
{
	public const string PageKeyword = "PAGE";


	private readonly SpecialCharacterManager _specialCharacters;
	private readonly Dictionary<string, char> _sentinelsByFieldKey = new();


	public PageFieldSentinelAllocator(SpecialCharacterManager specialCharacters)
	{
		_specialCharacters = specialCharacters;
	}


	/// <summary>
	/// The first call for a key allocates the next special character, and later calls with that key
	/// return the same one.
	/// </summary>
	public char SentinelFor(string instruction, OrdinalFormat? sectionFormat)
	{
		var key = FieldKey(instruction, sectionFormat);
		if (!_sentinelsByFieldKey.TryGetValue(key, out var sentinel))
			_sentinelsByFieldKey[key] = sentinel = _specialCharacters.GetNextSpecialCharacter<Sentinel>();

		return sentinel;
	}


	public static string FieldKey(string instruction, OrdinalFormat? sectionFormat)
	{
		// For example, PAGE \* ROMAN gives PAGE:upperRoman, while a bare PAGE takes the section
		// format's camel-cased name, or PAGE:decimal if there is none.
		var format = PageFormatName(instruction) ?? sectionFormat?.ToString().ToCamelCase() ?? "decimal";
		return "PAGE:" + format;
	}


	private static string? PageFormatName(string instruction)
	{
		foreach (var token in InstrTextTokenizer.Tokenize(instruction))
		{
			// Only \* switches that carry text are considered; every other token is skipped.
			if (token is not InstrTextToken.Switch { Flag: '*', Text: { } text })
				continue;

			var format = FormatName(text);
			if (format is not null)
				return format;
		}

		return null;
	}


	/// <summary>
	/// Matching ignores case, but the case of the text picks the variant: ROMAN gives upperRoman,
	/// while Roman or roman gives lowerRoman.
	/// </summary>
	private static string? FormatName(string text)
	{
		if (text.Equals("arabic", StringComparison.OrdinalIgnoreCase))
			return "decimal";

		if (text.Equals("roman", StringComparison.OrdinalIgnoreCase))
			return text.All(char.IsUpper) ? "upperRoman" : "lowerRoman";

		if (text.Equals("alphabetic", StringComparison.OrdinalIgnoreCase))
			return text.All(char.IsUpper) ? "upperLetter" : "lowerLetter";

		// These return null so that PageFormatName keeps scanning the later switches.
		if (text.Equals("MERGEFORMAT", StringComparison.OrdinalIgnoreCase) ||
		    text.Equals("charformat", StringComparison.OrdinalIgnoreCase))
			return null;

		// Any other switch text passes through lowercased, so Ordinal becomes ordinal.
		return text.ToLowerInvariant();
	}


	private sealed class Sentinel;
}
