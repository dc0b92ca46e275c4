/*
 * Derives the character sets the diff works with from the comparison state. CharacterOptions
 * collects the word boundaries, grammar-agnostic characters, sentinels, paragraph delimiters and
 * cleanup strategy. ExtendedCharacterOptions wraps a CharacterOptions and adds one combined
 * delimiter array built from it.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.CDiff;
using Lornetec.Docx.Compare.Codecs;
using Lornetec.Docx.Compare.State;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Docx.Compare.Diff
{
    internal record CharacterOptions(char[] AdditionalWordBoundaries, IReadOnlyCollection<char> GrammarAgnosticCharacters, char[] Sentinels, char[] ParagraphDelimiters, LocalCleanupStrategy LocalCleanupStrategy, BlockMarkers BlockMarkers = null)
    {
        /// <summary>
        /// Each set is read from the codec classifier or the special character manager.
        /// BlockMarkers keeps its default of null.
        /// </summary>
        public static CharacterOptions FromState(ComparisonState state)
        {
            return new CharacterOptions(
                CodecClassifier.AdditionalWordBoundaries(state).ToArray(),
                CodecClassifier.GetGrammarAgnosticCharacters(state).ToHashSet(),
                CodecClassifier.GetSentinels(state).ToArray(),
                state.SpecialCharacterManager.GetSpecialCharactersForType<ParagraphCodec>().ToArray(),
                state.ResolveLocalCleanUpStrategyForDiff());
        }
    };

    internal record ExtendedCharacterOptions(CharacterOptions CharacterOptions, char[] WordOrParagraphDelimiters)
    {
        // BEWARE: This must not include any element from `SpecialCharacters.GetSpecialCharactersForType<ParagraphCodec>()`.
        public static readonly char[] DefaultWordDelimiters = new char[] { ' ', (char)0xa0, '\t' };

        public static ExtendedCharacterOptions From(CharacterOptions characterOptions)
        {
            // The order is paragraph delimiters, then additional boundaries, then the defaults.
            // Duplicates are kept, so a character in two sources appears twice.
            var extendedWordDelimiters = characterOptions.ParagraphDelimiters
                .Concat(characterOptions.AdditionalWordBoundaries)
                .Concat(DefaultWordDelimiters)
                .ToArray();

            return new ExtendedCharacterOptions(characterOptions, extendedWordDelimiters);
        }
    }
}
