/*
 * Holds the character sets that drive comparison and derives an extended form carrying one merged
 * array of word-or-paragraph delimiters, which GrammarInfo uses to find word edges.
 */
using System.Diagnostics.CodeAnalysis;
using Lornetec.Collections;
using Lornetec.CDiff;

namespace Lornetec.Compare.Common;

#region File: CharacterOptions.cs
public record CharacterOptions(
	char[] AdditionalWordBoundaries,
	IReadOnlyCharSet GrammarAgnosticCharacters,
	char[] Sentinels,
	char[] ParagraphDelimiters,
	LocalCleanupStrategy LocalCleanupStrategy,
	BlockMarkers? BlockMarkers = null
);
#endregion

#region File: CharacterOptions.cs
[SuppressMessage("ReSharper", "PossibleMultipleEnumeration")]
public record ExtendedCharacterOptions(
	CharacterOptions CharacterOptions,
	char[] WordOrParagraphDelimiters
	)
{
	public static readonly char[] DefaultWordDelimiters = [' ', '\u00A0', '\t'];

	public static ExtendedCharacterOptions From(CharacterOptions characterOptions)
	{
		// Order is paragraph delimiters, then additional word boundaries, then the defaults;
		// duplicates are kept, which only costs extra comparisons in later lookups.
		var wordOrParagraphDelimiters = characterOptions.ParagraphDelimiters.Concat(characterOptions.AdditionalWordBoundaries).Concat(DefaultWordDelimiters).ToArray();
		return new ExtendedCharacterOptions(characterOptions, wordOrParagraphDelimiters);
	}
}
#endregion
