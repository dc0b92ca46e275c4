#region

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Lornetec.Collections;
using Lornetec.Docx.Compare.Codecs;
using Lornetec.Docx.Compare.Config;
using Lornetec.Docx.Compare.State;
using Lornetec.Docx.Compare.Utils;
using Lornetec.Utilities.NetStandard.ExceptionHandling;
using Lornetec.Utilities.NetStandard.Extensions;

#endregion

namespace Lornetec.Docx.Compare.Diff.SpecialHandling
{
    /// <summary>
    ///     This class holds the chain of delins taggers and iterates through the diff to tag delIns.
    ///     The taggers are rebuilt whenever the special character set changes. A delIns is only run through the
    ///     taggers when at least one filter applies to it; each tagger then splits the untagged parts further.
    ///     Character taggers are combined into a single <see cref="AggregateCharacterFilter" /> for filtering.
    /// </summary>
    internal class OperationTagger
    {
        private readonly ComparisonState state;
        private List<IDelInsFilter> delInsFilters = new();
        private List<IDelInsTagger> delInsTaggers = new();
        /// <summary>
        /// Starts at -1 so that the first call to BuildTaggers always builds, assuming the manager
        /// version is never negative.
        /// </summary>
        private int version = -1;

        public OperationTagger(ComparisonState state)
        {
            this.state = state;
        }

        private void BuildTaggers()
        {
            int currentVersion = state.SpecialCharacterManager.Version;
            // Rebuilding only on a version change keeps the character sets in step with the
            // special character manager without recomputing them for every batch.
            if (version == currentVersion) // Taggers are already up-to-date
            {
                return;
            }

            var bookmarks = CodecClassifier.GetBookmarks(state);
            var commentRefs = CodecClassifier.GetCommentRefs(state);
            var sdtMarkers = CodecClassifier.GetSdtMarkers(state);

            var softHyhens = state.SpecialCharacterManager.GetSpecialCharactersForType<SoftHyphenCodec>();

            // Calculate intersection of AlternateContent markers and paired-up chars
            var ac = new CharSet(state.SpecialCharacterManager.GetSpecialCharactersForType<AlternateContentCodec>());
            // Only AlternateContent markers that are also pre-aligned targets are tagged; other
            // AlternateContent characters stay untagged.
            ac.IntersectWith(state.PreAlignedElements.Targets);

            // All characters encoded with default tag
            var defaultEncodedChars = state.SpecialCharacterManager.GetSpecialCharactersForType<DefaultCodec>();

            // Order matters: a part tagged by an earlier tagger is never retagged, so the affix
            // tagger wins over the character taggers, and soft hyphens win over bookmarks and the
            // rest.
            delInsTaggers = new List<IDelInsTagger>
            {
                BuildAffixTagger(state.SpecialCharacterManager, state.Config),
                new CharacterTagger(softHyhens, SpecialTreatment.SoftHyphen),
                new CharacterTagger(bookmarks, SpecialTreatment.Bookmark),
                new CharacterTagger(commentRefs, SpecialTreatment.CommentRef),
                new CharacterTagger(defaultEncodedChars, SpecialTreatment.DefaultEncoded),
                new CharacterTagger(sdtMarkers, SpecialTreatment.SdtMarkers),
                new CharacterTagger(ac, SpecialTreatment.AlternateContent)
            };

            // The character taggers are merged into one filter so that a delIns is tested against
            // their combined set once. The taggers themselves still run separately.
            delInsFilters = delInsTaggers.Where(t => t is not CharacterTagger).Cast<IDelInsFilter>().Concat(
                new[]
                {
                    new AggregateCharacterFilter(delInsTaggers.OfType<CharacterTagger>())
                }).ToList();

            version = currentVersion;
        }

        public IEnumerable<ITaggedOperation> TagOperations(IEnumerable<Operation> operations)
        {
            BuildTaggers();

            foreach (var operation in operations)
            {
                var taggedOperation = operation.ToTaggedOperation();

                if (taggedOperation is TaggedEqual equal)
                {
                    yield return equal;
                    continue;
                }

                if (taggedOperation is TaggedDelIns delIns)
                {
                    // This is a quick check so that a delIns no filter touches skips the tagging
                    // chain and keeps its None tag.
                    if (!delInsFilters.Any(f => f.AppliesTo(delIns)))
                    {
                        yield return delIns; // No filter applies, so simply return it directly
                        continue;
                    }

                    // Tag is materialized into a list, so a tagger's splits are all computed
                    // before any is yielded.
                    foreach (var taggedDelIns in Tag(delIns, delInsTaggers))
                    {
                        yield return taggedDelIns;
                    }

                    continue;
                }

                // Moves are passed through without tagging.
                if (taggedOperation is TaggedMove move)
                {
                    yield return move;
                    continue;
                }

                throw new InvalidCaseException(operation);
            }
        }

        private static List<TaggedDelIns> Tag(TaggedDelIns delIns, List<IDelInsTagger> taggers)
        {
            // Taggers that do not apply to the original delIns are skipped. Each applying tagger
            // then runs over every part produced by the previous ones.
            return
                taggers.Where(strategy => strategy.AppliesTo(delIns))
                    .Aggregate(new List<TaggedDelIns> { delIns }, (current, strategy) => Tag(current, strategy).ToList());
        }

        /// <summary>
        /// Only untagged parts are handed to the strategy; tagged parts are yielded unchanged and
        /// in order.
        /// </summary>
        private static IEnumerable<TaggedDelIns> Tag(IEnumerable<TaggedDelIns> delIns, IDelInsTagger strategy)
        {
            foreach (var di in delIns)
            {
                // Don't try and tag something we've already tagged
                if (di.Tag != SpecialTreatment.None)
                {
                    yield return di;
                }
                else
                {
                    foreach (var result in strategy.Tag(di))
                    {
                        yield return result;
                    }
                }
            }
        }

        /// <summary>
        ///     Build the affix tagger. Map any invisible characters to special Ignored marker.
        ///     And optionally map quotes and whitespace if settings are enabled, and dashes and bullets in
        ///     layout-agnostic mode.
        /// </summary>
        internal static IgnoredAffixTagger BuildAffixTagger(SpecialCharacterManager characterManager,
            DocxCompareConfig config)
        {
            // Invisible characters are always ignored, whatever the config says. Quotes,
            // whitespace, dashes and bullets are added only when their setting is on.
            var affixTagger = new IgnoredAffixTagger();
            var inverseSpecialChars = characterManager.GetAllSpecialCharacters();
            affixTagger.AddIgnored(CharacterClassifier.GetInvisibleChars(inverseSpecialChars));

            if (config.IgnoreChangesToQuotationMarks)
            {
                affixTagger.AddEquivalent(CharacterClassifier.GetQuotes(inverseSpecialChars));
            }

            if (config.IgnoreWhitespaceChanges)
            {
                affixTagger.AddIgnored(CharacterClassifier.GetIgnorableWhitespace(characterManager,
                    inverseSpecialChars));
            }

            if (config.DocxCompareCompatibilityMode == DocxCompareCompatibilityMode.LayoutAgnosticFromPdf)
            {
                // Dashes, filled bullets and hollow bullets are added as three separate groups, so
                // in layout-agnostic mode each group is treated as equal only within itself.
                affixTagger.AddEquivalent(CharacterClassifier.GetDashes(inverseSpecialChars));
                affixTagger.AddEquivalent(CharacterClassifier.GetFilledBullets(inverseSpecialChars));
                affixTagger.AddEquivalent(CharacterClassifier.GetHollowBullets(inverseSpecialChars));
            }

            return affixTagger;
        }
    }
}
