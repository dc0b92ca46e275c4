/*
 * Turns one document paragraph into a ParagraphToken. Its children are any numbering-change
 * tokens, the paragraph's content tokens and a closing paragraph break. When the paragraph has
 * section properties, an EndOfSectionToken follows it. Every id comes from the shared
 * TokenIdManager, so the order of calls fixes which id each token receives. Provenance,
 * numbering-section and shading state in ChangeListState are updated along the way.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.ChangeList.Models.Tokens;
using Lornetec.Docx.Model.Content;
using Lornetec.Utilities.NetStandard.Collections;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Docx.ChangeList.Serializers
{
    internal static class ParagraphSerializer
    {
        /// <summary>
        /// As an iterator, nothing here runs until the caller enumerates. The end-of-section token
        /// takes its id only if enumeration goes past the paragraph token.
        /// </summary>
        public static IEnumerable<Token> HandleParagraph(
            Paragraph paragraph,
            TokenId parentId,
            ChangeListState state
        )
        {
            var paraId = state.TokenIdManager.GetNextTokenId();

            // The mark revision id is used when present; the plain revision id is the fallback.
            state.Provenance.Paragraph(paraId, paragraph.MarkRevisionParaId ?? paragraph.RevisionParaId);

            // GetNumberingTokens is an iterator too, so its ids and shading happen only when it is
            // enumerated below, after HandleNumberingSection has run.
            var numberingTokens = GetNumberingTokens(paragraph, state);
            state.NumberingSectionsState
                .HandleNumberingSection(paraId, paragraph);

            var children = RevisionTokenizer.SerializeChildren(paragraph, paraId, state);
            var paragraphEndBreak = SerializeEndOfParagraph(paragraph, paraId, state);
            var tokens = numberingTokens
                .Concat(children)
                .Append(paragraphEndBreak)
                .AsImmutableList();

            yield return new ParagraphToken(
                paraId, parentId, 
                tokens,
                paragraph.OriginalParagraphIndex,
                paragraph.CurrentParagraphIndex
            );

            // Passes parentId rather than paraId, so the section token sits beside the paragraph
            // under the same parent, not inside it.
            var nextSectionProps = SerializeEndOfSection(paragraph, parentId, state);
            if (nextSectionProps is not null)
            {
                yield return nextSectionProps;
            }
        }

        /// <summary>
        /// Parented to the paragraph and carrying the paragraph marker's revision, so a change to
        /// the paragraph mark itself becomes a token.
        /// </summary>
        private static BreakToken SerializeEndOfParagraph(
            Paragraph paragraph,
            TokenId parentId,
            ChangeListState state
        )
        {
            var id = state.TokenIdManager.GetNextTokenId();
            var revision = paragraph.ParagraphMarkerRevision;
            return new BreakToken(id, parentId, ChangeListBreakType.Paragraph, revision);
        }

        /// <summary>
        /// Returns null without drawing an id when the paragraph has no section style.
        /// </summary>
        private static EndOfSectionToken? SerializeEndOfSection(
            Paragraph paragraph,
            TokenId parentId,
            ChangeListState state
        )
        {
            var nextSectionProps = paragraph.SectionStyle;
            if (nextSectionProps is null) return null;

            var id = state.TokenIdManager.GetNextTokenId();
            return new EndOfSectionToken(id, parentId, nextSectionProps.Properties);
        }

        /// <summary>
        /// Yields nothing when neither numbering value exists. Otherwise every token shares one new
        /// parent id, which is also given to the shader for this paragraph.
        /// </summary>
        private static IEnumerable<Token> GetNumberingTokens(
            Paragraph paragraph,
            ChangeListState state
        )
        {
            var previousNumberingValue = paragraph.PreviousNumberingValue;
            var currentNumberingValue = paragraph.CurrentNumberingValue;

            if (previousNumberingValue == null && currentNumberingValue == null)
            {
                yield break;
            }

            var parentParagraphTextId = state.TokenIdManager.GetNextTokenId();

            state.Shader.Shade(paragraph, parentParagraphTextId);

            // If there's no changes to the value, just create a token,
            // but don't set a revision
            if (previousNumberingValue == currentNumberingValue)
            {
                var revision = state.TokenIdManager.GetNextTokenId();

                // At least one value is non-null and both are equal, so the previous value is the
                // shared one. It gets index 0 as the only token.
                yield return new NumberingToken(
                    revision,
                    parentParagraphTextId,
                    previousNumberingValue, parentParagraphTextId,
                    0,
                    Revision: null
                );
                yield break;
            }

            // Example: previous "1." and current "2." give a deletion at index 0, then an
            // insertion at index 1. With no previous number and current "a)", the single insertion
            // gets index 0.
            var tokenIndex = 0;
            if (previousNumberingValue != null)
            {
                var localTextId = state.TokenIdManager.GetNextTokenId();
                var deletion = new Revision.Delete(string.Empty, string.Empty);
                yield return new NumberingToken(
                    localTextId,
                    parentParagraphTextId,
                    previousNumberingValue, parentParagraphTextId,
                    tokenIndex++,
                    Revision: deletion
                );
            }

            if (currentNumberingValue != null)
            {
                var localTextId = state.TokenIdManager.GetNextTokenId();
                var insertion = new Revision.Insert(string.Empty, string.Empty);

                yield return new NumberingToken(
                    localTextId,
                    parentParagraphTextId,
                    currentNumberingValue,
                    parentParagraphTextId,
                    tokenIndex,
                    Revision: insertion
                );
            }
        }
    }
}
