/*
 * Maps groups of codec types to the special characters that represent them in the comparison
 * strings, looking each type up in the state's SpecialCharacterManager. Each static Type array
 * names one category, and each public getter passes its array to ToCharSet. Categories overlap:
 * BlockBookmarkCodec appears in four arrays, so one character can belong to several sets. Nothing
 * is cached, since every getter queries the manager again on each call, and results follow
 * whatever the manager holds at that moment.
 */
using System;
using Lornetec.Collections;
using Lornetec.Docx.Compare.Codecs;
using Lornetec.Docx.Compare.State;
using Lornetec.Docx.Compare.Utils;


namespace Lornetec.Docx.Compare.Diff
{
    static class CodecClassifier
    {
        /// <summary>
        /// Block-level codecs: tables, block bookmarks and comments, block Sdt markers and hidden
        /// paragraphs.
        /// </summary>
        static readonly Type[] EncodedBlockContentCodecs = new[]
        {
            typeof(TableCodec),
            typeof(CompositeTableCodec),
            typeof(BlockBookmarkCodec),
            typeof(BlockCommentCodec),
            typeof(SdtStartBlockCodec),
            typeof(SdtEndBlockCodec),
            typeof(HiddenParagraphCodec),
        };

        static readonly Type[] SentinelCodecs = new[]
        {
            typeof(HeadingStartCodec),
            typeof(HeadingEndCodec),
        };

        static readonly Type[] BookmarkCodecs = new[]
        {
            typeof(BlockBookmarkCodec),
            typeof(RunBookmarkCodec)
        };

        static readonly Type[] CommentRefCodecs = new[]
        {
            typeof(BlockCommentCodec),
            typeof(RunCommentCodec)
        };

        static readonly Type[] SoftHyphenCodecs = new[]
        {
            typeof(SoftHyphenCodec)
        };

        static readonly Type[] SdtMarkerCodecs = new[]
        {
            typeof(SdtStartRunCodec),
            typeof(SdtStartBlockCodec),
            typeof(SdtEndRunCodec),
            typeof(SdtEndBlockCodec)
        };

        /// <summary>
        /// Bookmarks, comment references and soft hyphens: the set AtomDiffer strips from both
        /// strings before diffing and reinserts afterwards.
        /// </summary>
        static readonly Type[] ZeroWeightCharactersCodecs = new[]
        {
            typeof(BlockBookmarkCodec),
            typeof(RunBookmarkCodec),
            typeof(BlockCommentCodec),
            typeof(RunCommentCodec),
            typeof(SoftHyphenCodec),
        };

        /// <summary>
        /// Covers every type in the sentinel, bookmark, comment, soft-hyphen, Sdt and zero-weight
        /// arrays, plus smart-tag start and end; of the block-content types it lacks TableCodec,
        /// CompositeTableCodec and HiddenParagraphCodec.
        /// </summary>
        private static readonly Type[] GrammarAgnosticCharactersCodecs = new[]
        {
            typeof(HeadingStartCodec),
            typeof(HeadingEndCodec),
            typeof(BlockBookmarkCodec),
            typeof(RunBookmarkCodec),
            typeof(BlockCommentCodec),
            typeof(RunCommentCodec),
            typeof(SdtStartRunCodec),
            typeof(SdtEndRunCodec),
            typeof(SdtStartBlockCodec),
            typeof(SdtEndBlockCodec),
            typeof(SmartTagStartCodec),
            typeof(SmartTagEndCodec),
            typeof(SoftHyphenCodec)
        };

        /// <summary>
        /// Unlike the other getters this is not filtered by codec type: it returns every special
        /// character the manager knows.
        /// </summary>
        public static IReadOnlyCharSet AdditionalWordBoundaries(ComparisonState state)
        {
            return state.SpecialCharacterManager.GetAllSpecialCharacters();
        }

        public static CharSet GetEncodedBlockContentChars(ComparisonState state) =>
            ToCharSet(state.SpecialCharacterManager, EncodedBlockContentCodecs);

        public static CharSet GetSentinels(ComparisonState state) =>
            ToCharSet(state.SpecialCharacterManager, SentinelCodecs);

        public static CharSet GetBookmarks(ComparisonState state) =>
            ToCharSet(state.SpecialCharacterManager, BookmarkCodecs);

        public static CharSet GetCommentRefs(ComparisonState state) =>
            ToCharSet(state.SpecialCharacterManager, CommentRefCodecs);

        public static CharSet GetSoftHyphens(ComparisonState state) =>
            ToCharSet(state.SpecialCharacterManager, SoftHyphenCodecs);

        public static CharSet GetSdtMarkers(ComparisonState state) =>
            ToCharSet(state.SpecialCharacterManager, SdtMarkerCodecs);

        public static CharSet GetZeroWeightCharacters(ComparisonState state) =>
            ToCharSet(state.SpecialCharacterManager, ZeroWeightCharactersCodecs);

        public static CharSet GetGrammarAgnosticCharacters(ComparisonState state) =>
            ToCharSet(state.SpecialCharacterManager, GrammarAgnosticCharactersCodecs);

        /// <summary>
        /// Fetches one character set per type, in array order, and combines them with CharSet.From
        /// into the single set the caller receives.
        /// </summary>
        private static CharSet ToCharSet(SpecialCharacterManager manager, Type[] codecTypesToCheck)
        {
            var specialChars = new IReadOnlyCharSet[codecTypesToCheck.Length];
            for (var index = 0; index < codecTypesToCheck.Length; index++)
            {
                var type = codecTypesToCheck[index];
                specialChars[index] = manager.GetSpecialCharactersForType(type);
            }

            return CharSet.From(specialChars);
        }
    }
}
