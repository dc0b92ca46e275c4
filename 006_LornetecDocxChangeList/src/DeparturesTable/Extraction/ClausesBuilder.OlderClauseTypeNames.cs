/*
 * Turns the main document's token tree into a flat, numbered list of clauses. Build gives the
 * paragraph numberings and main-document tokens to a SectionsResolver. BuildClauses then walks the
 * paragraphs from ResolveParagraphs in order, carrying section state from one paragraph to the
 * next and linking each clause to the clause that opened its section. ResolveParagraphs flattens
 * fields and content controls, drops paragraphs with no visible text or numbering, and merges each
 * table row's paragraphs into one.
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

            // BuildClauses is a lazy iterator. ToList below runs it once, in order, which matters
            // because each step uses the section state left by the one before.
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

                // When the paragraph requests a nested indent section, that section becomes the
                // state handed to the next paragraph; otherwise the transition info is carried
                // forward.
                previousSection = requestedNestedIndentSection ?? clauseSectionTransitionInfo;

                // The parent is the clause that last opened the section with this id. A section
                // not yet opened, or no section at all, yields a null parent id.
                var parent = clauseSectionInfo != null
                    ? clausesBySectionIndex.ValueOrDefault(clauseSectionInfo.Id)
                    : null;

                // IsNullOrEmpty lets whitespace-only text count as content. A paragraph kept only
                // for its numbering token gets no content flag.
                var hasText = paragraph.ChildTokens.Any(x => x is TextToken textToken && !string.IsNullOrEmpty(textToken.Text));
                var isSectionStart = requestedNestedIndentSection != null;

                // The flags are ORed. A text paragraph that opens a main section gets
                // HasContent|IsSectionStart|IsSectionMain, while a numbered paragraph with no text
                // that opens no section gets 0.
                var clauseType = (hasText   ? ClauseType.HasContent : 0) |
                                 (isSectionStart ? ClauseType.IsSectionStart : 0) |
                                 (requestedNestedIndentSection?.IsMainSection == true ? ClauseType.IsSectionMain : 0);

                // The pre-increment makes clause ids start at 1 and rise by one per paragraph.
                var clause = BuildClause(++clauseSectionIndex, paragraph, parent?.Id, clauseType);

                if (requestedNestedIndentSection != null)
                {
                    // A later paragraph that opens the same section id overwrites this entry, so
                    // the clauses that follow attach to the newest opener.
                    clausesBySectionIndex[requestedNestedIndentSection.Id] = clause;
                }

                yield return clause;
            }
        }

        private static IReadOnlyList<ParagraphToken> ResolveParagraphs(RootToken mainDocument)
        {
            // ToDictionary throws if two descendants share an id. parentIndex maps each token id
            // to its parent token, or to null when the parent is not among the descendants.
            var tokensById = mainDocument.Descendants().ToDictionary(t => t.Id);
            var parentIndex = tokensById.ToDictionary(t => t.Key, t => tokensById.ValueOrDefault(t.Value.ParentId));

            var documentParagraphs = mainDocument.DescendantsAndSelf(TokenType.TableOfContents, TokenType.Field)
                                                 .OfType<ParagraphToken>();

            var parentParagraphs = FlattenFieldsAndContentControls(documentParagraphs)
                                   .Where(p => p.ChildTokens.Any(t => (t is TextToken txt && !string.IsNullOrWhiteSpace(txt.Text)) || t is NumberingToken));

            // The sort uses the string form of each id, so the order follows string comparison
            // rather than numeric value.
            return MergeTableRowParagraphs(parentParagraphs, parentIndex)
                   .OrderBy(p => p.Id.ToString())
                   .AsReadOnlyList();
        }

        private static IEnumerable<ParagraphToken> FlattenFieldsAndContentControls(IEnumerable<ParagraphToken> paragraphs)
        {
            foreach (var paragraph in paragraphs)
            {
                // Field and content-control children are replaced by their text descendants only,
                // so their text counts toward the filters and the clause contents. Every other
                // child is kept as is.
                var childTokens = paragraph.ChildTokens
                                           .SelectMany(t => t is FieldToken || t is SdtToken
                                                                ? ((ContainerToken) t).Descendants().Where(d => d is TextToken)
                                                                : t.ToEnumerable())
                                           .AsImmutableList();

                yield return new ParagraphToken(paragraph.Id, paragraph.ParentId, childTokens, paragraph.OriginalParagraphIndex, paragraph.CurrentParagraphIndex);
            }
        }

        private static IEnumerable<ParagraphToken> MergeTableRowParagraphs(IEnumerable<ParagraphToken> paragraphs, Dictionary<TokenId, Token> parentIndex)
        {
            // Only consecutive paragraphs with the same nearest table-row ancestor are grouped.
            // Paragraphs of one row that are separated by others form separate groups with the
            // same row id.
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

                // The merged token takes the row's id and parent and joins the children of the
                // row's paragraphs in order.
                yield return new ParagraphToken(tableRow.Id, tableRow.ParentId, paragraphsList.SelectMany(p => p.ChildTokens).AsImmutableList(), originalRowIdx, currentRowIdx);
            }
        }

        internal static (int? originalRowIdx, int? currentRowIdx) ResolveTableRowAnchorIndices(IReadOnlyList<ParagraphToken> paragraphs)
        {
            // Min over nullable ints skips nulls and gives null only when every value is null. For
            // example, original indices 7 and null with current indices 5 and 4 give (7, 4).
            return (paragraphs.Min(paragraph => paragraph.OriginalParagraphIndex),
                    paragraphs.Min(paragraph => paragraph.CurrentParagraphIndex));
        }

        private static Token ResolveParent(Token p, Dictionary<TokenId, Token> parentIndex)
        {
            var tableRow = p;
            // The walk starts at the token's parent, so p itself is never returned. It stops with
            // null once no parent is found in parentIndex.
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
            // The flag is set when any non-bookmark descendant that has a revision is non-blank
            // text, a non-empty numbering value or a paragraph break. Bookmarks are also left out
            // of the token id list.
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
