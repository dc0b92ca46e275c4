/*
 * Builds a numbered clause list from the main document's token tree. Build passes the paragraph
 * numberings and main-document tokens to a SectionsResolver. BuildClauses asks that resolver about
 * each paragraph from ResolveParagraphs in turn, threading the previous section state through the
 * loop and remembering which clause opened each section so later clauses can name it as parent.
 * ResolveParagraphs inlines field and content-control text, keeps only paragraphs with visible
 * text or numbering, and merges table-row paragraphs.
 */
using Lornetec.Docx.ChangeList.DeparturesTable.Models;
using Lornetec.Docx.ChangeList.Models;
using Lornetec.Docx.ChangeList.Models.Tokens;
using Lornetec.Utilities.NetStandard.Collections;
using Lornetec.Utilities.NetStandard.Extensions;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lornetec.Docx.ChangeList.DeparturesTable.Extraction
{
    internal class ClausesBuilder
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(ClausesBuilder));

        public static ClausesData Build(ComparisonData comparisonData)
        {
            log.Info("Building ClausesData");

            var current = comparisonData.TokensByPart.MainDocTokens;
            var paragraphNumberings = comparisonData.ParagraphNumberings;
            var sectionsResolver = new SectionsResolver(paragraphNumberings, current);

            // The iterator is lazy. The ToList call materializes it in a single ordered pass,
            // which the per-paragraph section state relies on.
            var clauses = BuildClauses(current, sectionsResolver);

            return new ClausesData
            {
                Clauses = clauses.ToList()
            };
        }

        private static IEnumerable<ClauseInfo> BuildClauses(RootToken documentTokensContainer, SectionsResolver sectionsResolver)
        {
            var paragraphs = ResolveParagraphs(documentTokensContainer);
            var clauseSectionIndex = 0;
            ClauseSectionInfo? previousSection = null;
            var clausesBySectionIndex = new Dictionary<int, ClauseInfo>();

            foreach (var paragraph in paragraphs)
            {
                var (clauseSectionInfo, clauseSectionTransitionInfo, requestedNestedIndentSection) =
                    sectionsResolver.ResolveClauseSectionInfo(paragraph, previousSection);

                // The next paragraph sees the requested nested indent section when there is one,
                // and the transition info otherwise.
                previousSection = requestedNestedIndentSection ?? clauseSectionTransitionInfo;

                // The parent is looked up by section id among the clauses that opened sections so
                // far. If the section has no opener yet, or there is no section, the parent id is
                // null.
                var parent = clauseSectionInfo != null
                    ? clausesBySectionIndex.ValueOrDefault(clauseSectionInfo.Id)
                    : null;

                // A whitespace-only run counts here because only null or empty text is excluded. A
                // paragraph that survived the filter through a numbering token alone has no Text
                // flag.
                var hasText = paragraph.ChildTokens.Any(x => x is TextToken textToken && !string.IsNullOrEmpty(textToken.Text));
                var isSectionStart = requestedNestedIndentSection != null;

                // The flags are ORed. A paragraph with text that starts a main section gets
                // Text|SectionHeader|MainSection. A text paragraph inside a section gets just
                // Text.
                var clauseType = (hasText   ? ClauseType.Text : 0) |
                                 (isSectionStart ? ClauseType.SectionHeader : 0) |
                                 (requestedNestedIndentSection?.IsMainSection == true ? ClauseType.MainSection : 0);

                // Ids are assigned by pre-increment, so the first clause is 1, the next is 2, and
                // so on.
                var clause = BuildClause(++clauseSectionIndex, paragraph, parent?.Id, clauseType);

                if (requestedNestedIndentSection != null)
                {
                    // Reopening a section id replaces the stored clause, so following paragraphs
                    // point at the latest opener.
                    clausesBySectionIndex[requestedNestedIndentSection.Id] = clause;
                }

                yield return clause;
            }
        }

        private static IReadOnlyList<ParagraphToken> ResolveParagraphs(RootToken mainDocument)
        {
            var tokensById = mainDocument.Descendants().ToDictionary(t => t.Id);
            // Duplicate token ids make ToDictionary throw. Tokens whose parent id is not among the
            // descendants map to null.
            var parentIndex = tokensById.ToDictionary(t => t.Key, t => tokensById.ValueOrDefault(t.Value.ParentId));

            var documentParagraphs = mainDocument.DescendantsAndSelf(TokenType.TableOfContents, TokenType.Field)
                                                 .OfType<ParagraphToken>();

            var parentParagraphs = FlattenFieldsAndContentControls(documentParagraphs)
                                   .Where(p => p.ChildTokens.Any(t => (t is TextToken txt && !string.IsNullOrWhiteSpace(txt.Text)) || t is NumberingToken));

            // The ordering compares id strings, not numbers or positions.
            return MergeTableRowParagraphs(parentParagraphs, parentIndex)
                   .OrderBy(p => p.Id.ToString())
                   .AsReadOnlyList();
        }

        private static IEnumerable<ParagraphToken> FlattenFieldsAndContentControls(IEnumerable<ParagraphToken> paragraphs)
        {
            foreach (var paragraph in paragraphs)
            {
                // Each FieldToken or SdtToken child is swapped for its TextToken descendants. All
                // other children stay in place, in their original order.
                var childTokens = paragraph.ChildTokens
                                           .SelectMany(t => t is FieldToken || t is SdtToken
                                                                ? ((ContainerToken) t).Descendants().Where(d => d is TextToken)
                                                                : t.ToEnumerable())
                                           .AsImmutableList();

                // The id, parent id and both indices are copied, so parentIndex lookups by id
                // still work for the rebuilt paragraph.
                yield return new ParagraphToken(paragraph.Id, paragraph.ParentId, childTokens, paragraph.OriginalParagraphIndex, paragraph.CurrentParagraphIndex);
            }
        }

        private static IEnumerable<ParagraphToken> MergeTableRowParagraphs(IEnumerable<ParagraphToken> paragraphs, Dictionary<TokenId, Token> parentIndex)
        {
            // Grouping is adjacency-based. A run of paragraphs under one row becomes one group,
            // and a break in the run starts a new group even for the same row.
            var rowParagraphsByTableRow = paragraphs.GroupAdjacentBy(p => ResolveParent(p, parentIndex)).ToList();

            foreach (var rowParagraphs in rowParagraphsByTableRow)
            {
                var tableRow = rowParagraphs.Key;

                if (tableRow == null)
                {
                    foreach (var paragraph in rowParagraphs)
                    {
                        yield return paragraph;
                    }

                    continue;
                }

                var paragraphsList = rowParagraphs.ToList();
                var (originalRowIdx, currentRowIdx) = ResolveTableRowAnchorIndices(paragraphsList);

                // The row's paragraphs collapse into one token that carries the row id and parent,
                // with their children concatenated.
                yield return new ParagraphToken(tableRow.Id, tableRow.ParentId, paragraphsList.SelectMany(p => p.ChildTokens).AsImmutableList(), originalRowIdx, currentRowIdx);
            }
        }

        internal static (int? originalRowIdx, int? currentRowIdx) ResolveTableRowAnchorIndices(IReadOnlyList<ParagraphToken> paragraphs)
        {
            // Each index is the minimum non-null value, or null if none exists. For example,
            // original (null, 2) and current (9, 3) give (2, 3).
            return (paragraphs.Min(paragraph => paragraph.OriginalParagraphIndex),
                    paragraphs.Min(paragraph => paragraph.CurrentParagraphIndex));
        }

        private static Token ResolveParent(Token p, Dictionary<TokenId, Token> parentIndex)
        {
            var tableRow = p;
            // The search climbs from p's parent through parentIndex and returns the first TableRow
            // ancestor, or null when the chain ends.
            while ((tableRow = parentIndex.ValueOrDefault(tableRow.Id)) != null)
            {
                if (tableRow.Type == TokenType.TableRow)
                {
                    return tableRow;
                }
            }

            return null;
        }

        private static ClauseInfo BuildClause(int id, ParagraphToken paragraph, int? parentId, ClauseType type)
        {
            var descendents = paragraph.Descendants().Where(t => t is not BookmarkToken).ToList();
            // The token ids exclude bookmarks. The revision flag is raised by any revised token
            // that is non-blank text, a numbering with a non-empty value, or a paragraph break.
            var deleted = descendents.Any(t => t.Revision != null
                                          && ((t is TextToken txt && !string.IsNullOrWhiteSpace(txt.Text))
                                              || (t is NumberingToken num && !num.Value.IsNullOrEmpty())
                                              || (t is BreakToken br && br.BreakType == ChangeListBreakType.Paragraph)));

            var tokenIds = descendents.Select(t => t.Id.ToString());

            return new ClauseInfo(
                id,
                parentId,
                deleted,
                type,
                tokenIds.ToList(),
                paragraph.OriginalParagraphIndex,
                paragraph.CurrentParagraphIndex,
                paragraph.Id.ToString()
            );
        }
    }
}
