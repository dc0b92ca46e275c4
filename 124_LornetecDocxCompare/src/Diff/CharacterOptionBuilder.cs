/*
 * Builds one CharacterOptions from a comparison state by collecting word boundaries,
 * grammar-agnostic characters, sentinels, paragraph markers, the clean-up strategy and
 * content-control block markers.
 */
using Lornetec.Compare.Common;
using Lornetec.Docx.Compare.Codecs;
using Lornetec.Docx.Compare.State;
using Lornetec.CDiff;
using System.Linq;

namespace Lornetec.Docx.Compare.Diff
{
    internal static class CharacterOptionBuilder
    {
        public static CharacterOptions FromState(ComparisonState state)
        {
            // Arguments are positional, so their order must match the CharacterOptions and
            // BlockMarkers constructors; the ToArray calls copy some results into arrays, while
            // others pass through as returned.
            return new CharacterOptions(
                CodecClassifier.AdditionalWordBoundaries(state).ToArray(),
                CodecClassifier.GetGrammarAgnosticCharacters(state),
                CodecClassifier.GetSentinels(state).ToArray(),
                state.SpecialCharacterManager.GetSpecialCharactersForType<ParagraphCodec>().ToArray(),
                state.ResolveLocalCleanUpStrategyForDiff(),
                new BlockMarkers(
                    CodecClassifier.GetEncodedBlockContentChars(state),
                    state.SpecialCharacterManager.GetSpecialCharactersForType<SdtStartBlockCodec>(),
                    state.SpecialCharacterManager.GetSpecialCharactersForType<SdtEndBlockCodec>()));
        }
    }
}
