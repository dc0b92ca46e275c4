/*
 * Merges the change operations of the main document, headers, footers, footnotes and endnotes into
 * one ordered stream, each tagged with its part. Each operation is first wrapped with a part
 * annotation. Each part's list then gets a comment-anchor operation after every comment reference,
 * taken from the supplied anchors or built from the nearest earlier token that has a region. Part
 * operations with a page index are woven into the main sequence page by page, and the rest go at
 * the end. Anchors that have to be built take token ids and provenance from the shared
 * ChangeListState.
 */
using Lornetec.Docx.ChangeList.Models;
using Lornetec.Docx.ChangeList.Models.Operations;
using Lornetec.Docx.ChangeList.Models.Primitives;
using Lornetec.Docx.ChangeList.Models.Tokens;
using Lornetec.Docx.Model.Ids;
using Lornetec.Utilities.NetStandard.Collections;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Docx.ChangeList.Transforms;

internal static class MergePartsTransform
{
    /// <summary>
    /// Prepend puts a part's operations for a page before the main operations of that page; Append
    /// puts them after.
    /// </summary>
    private enum MergePart
    {
        Prepend = 0,
        Append = 1
    }

    public static IEnumerable<OperationWithPart> Merge(
        OperationsByPart<IOperation> opsByPart,
        IReadOnlyDictionary<CommentId, CommentAnchorToken> commentAnchorTokens,
        DrawnParts drawnParts,
        ChangeListState state)
    {
        var opsByPartWithPart = ToOperationsWithPart(opsByPart);
        var tokWithPart = ProcessMoveSourceOrphan(opsByPartWithPart, commentAnchorTokens, state);

        var main = tokWithPart.MainDocOperations;
        // Operations from every header instance (and likewise for footers and notes) are flattened
        // into one sequence in dictionary order.
        var header = tokWithPart.HeaderOperations.Values.SelectMany(x => x);
        var footer = tokWithPart.FooterOperations.Values.SelectMany(x => x);
        var footnote = tokWithPart.FootnoteOperations.Values.SelectMany(x => x);
        var endnote = tokWithPart.EndnoteOperations.Values.SelectMany(x => x);

        // The nested merges give each page the order header, main, endnote, footnote, footer. Each
        // later Append stage emits its page p operations only on meeting the first operation of a
        // later page, so they land after whatever earlier stages already placed on page p.
        var mainWithNotes = InsertPartOps(
                InsertPartOps(
                        InsertPartOps(
                                InsertPartOps(main, header, MergePart.Prepend).ToList(),
                                endnote, MergePart.Append).ToList(),
                        footnote, MergePart.Append).ToList(),
                footer, MergePart.Append)
            .ToList();

        // Operations that have a page index were merged above. The remaining ones are added after
        // everything else if their part was drawn and they are not matches. GetPageIndex runs on
        // every part operation here, so an operation type it does not handle throws.
        var all = endnote.Concat(footnote).Concat(footer).Concat(header);
        var outOfRange = all.Where(op =>
            // no ops by region
            !GetPageIndex(op.Operation).HasValue &&
            // no match operations
            op.Operation.Type != OperationType.Match &&
            // the part must have been drawn
            drawnParts.Contains(op.Part));

        return mainWithNotes.Concat(outOfRange);
    }

    private static OperationsByPart<OperationWithPart> ToOperationsWithPart(OperationsByPart<IOperation> opsByPart)
    {
        // Main operations get a null part key; header, footer and note operations get their
        // dictionary key converted to a string.
        var mainDocOps = opsByPart.MainDocOperations.Select(op => new OperationWithPart(op, new PartAnnotation(PartType.Main, null)))
            .ToReadOnlyCollection();

        Dictionary<TKey, IReadOnlyList<OperationWithPart>> Map<TKey>(
            Dictionary<TKey, IReadOnlyList<IOperation>> partOps, PartType partType) =>
            partOps.ToDictionary(kv => kv.Key, kv => kv.Value.Select(op => new OperationWithPart(op, new PartAnnotation(partType, kv.Key.ToString()))).AsReadOnlyList());


        return new OperationsByPart<OperationWithPart>
        {
            MainDocOperations = mainDocOps,
            HeaderOperations = Map(opsByPart.HeaderOperations, PartType.Header),
            FooterOperations = Map(opsByPart.FooterOperations, PartType.Footer),
            FootnoteOperations = Map(opsByPart.FootnoteOperations, PartType.Footnote),
            EndnoteOperations = Map(opsByPart.EndnoteOperations, PartType.Endnote)
        };
    }

    private static OperationsByPart<OperationWithPart> ProcessMoveSourceOrphan(
        OperationsByPart<OperationWithPart> opsByPart,
        IReadOnlyDictionary<CommentId, CommentAnchorToken> commentAnchorTokens,
        ChangeListState state)
    {
        // Each list is processed on its own, so the look-back for an anchor never reaches into
        // another part or instance.
        return new OperationsByPart<OperationWithPart>
        {
            MainDocOperations = ProcessMoveSourceOrphan(opsByPart.MainDocOperations, commentAnchorTokens, state).AsReadOnlyList(),
            HeaderOperations = opsByPart.HeaderOperations.ToDictionary(kv => kv.Key,
                kv => ProcessMoveSourceOrphan(kv.Value, commentAnchorTokens, state).AsReadOnlyList()),
            FooterOperations = opsByPart.FooterOperations.ToDictionary(kv => kv.Key,
                kv => ProcessMoveSourceOrphan(kv.Value, commentAnchorTokens, state).AsReadOnlyList()),
            FootnoteOperations = opsByPart.FootnoteOperations.ToDictionary(kv => kv.Key,
                kv => ProcessMoveSourceOrphan(kv.Value, commentAnchorTokens, state).AsReadOnlyList()),
            EndnoteOperations = opsByPart.EndnoteOperations.ToDictionary(kv => kv.Key,
                kv => ProcessMoveSourceOrphan(kv.Value, commentAnchorTokens, state).AsReadOnlyList())
        };

        IEnumerable<OperationWithPart> ProcessMoveSourceOrphan(IReadOnlyList<OperationWithPart> operations,
            IReadOnlyDictionary<CommentId, CommentAnchorToken> commentAnchorTokens, ChangeListState state)
        {
            // Every input operation is passed through in order, and a comment anchor operation may
            // follow it.
            foreach (var (owp, index) in operations.SelectWithIndex(0))
            {
                yield return owp;

                if (owp.Operation is not UnaryOperation unary)
                {
                    continue;
                }

                var token = unary.Token;
                // Only a token that is a CommentReferenceToken and also reports the
                // CommentReference type gets an anchor.
                if (token is not CommentReferenceToken ctok
                    || token.Type != TokenType.CommentReference)
                {
                    continue;
                }

                var anchorToken = GetToken(ctok.CommentId, index);

                // With no supplied anchor and no earlier token that has a region, the reference is
                // left without an anchor operation.
                if (anchorToken is null)
                {
                    continue;
                }

                // The anchor operation reuses the reference's part annotation.
                yield return owp with { Operation = new CommentAnchorOperation(anchorToken, ctok.CommentId) };
            }

            // For a reference at index 2 in [A, B, ref], the look-back checks B's tokens from last
            // to first, then A's tokens. At index 0 the range is empty and nothing is found. The
            // reference itself is never examined.
            CommentAnchorToken? GetToken(CommentId commentId, int index)
            {
                // A supplied anchor token takes precedence over building one.
                if (commentAnchorTokens.TryGetValue(commentId, out var existing))
                {
                    return existing;
                }

                // Otherwise look back through the preceding operations for the nearest token
                // that has a region, and anchor the comment just after it
                var sourceToken = Enumerable.Range(1, index).Select(i => operations[index - i])
                    .SelectMany(o => Enumerable.Reverse(o.Operation.GetTokens()))
                    .FirstOrDefault(t => t.Region.HasValue());

                if (sourceToken?.Region == null)
                {
                    return null;
                }

                // The anchor's region trails the last sub-region of the source token that has
                // rectangles.
                var lastRegion = sourceToken.Region!.Last(r => r.Rectangles.Count > 0);
                var dummyRegion = lastRegion.CreateDummyTrailingRegion(0d);
                // A fresh id is recorded as derived from the source token. Built tokens are not
                // stored, so a second reference to the same comment id produces another token with
                // another id.
                var tokenId = state.TokenIdManager.GetNextTokenId();
                state.Provenance.Derive(tokenId, [sourceToken]);

                // The anchor keeps the source token's parent id and has no child tokens.
                return new CommentAnchorToken(tokenId, sourceToken.ParentId, commentId,
                    new ImmutableList<Token>(), dummyRegion);
            }
        }
    }

    private static IEnumerable<OperationWithPart> InsertPartOps(
        IEnumerable<OperationWithPart> main,
        IEnumerable<OperationWithPart> part,
        MergePart pos)
    {
        // Only part operations with a page index are merged here; the others are left for the tail
        // in Merge.
        var partOps = part.Where(x => GetPageIndex(x.Operation).HasValue).ToList();
        // With nothing to insert, the main sequence is returned unchanged. This also ensures
        // Keys.Max below has at least one key.
        if (!partOps.Any())
        {
            return main;
        }

        return Core(main, partOps, pos);

        IEnumerable<OperationWithPart> Core(IEnumerable<OperationWithPart> main, IEnumerable<OperationWithPart> part, MergePart pos)
        {
            // Each group keeps the original order of the operations on its page.
            var operationsByPageIndex = part.GroupBy(owp => GetPageIndex(owp.Operation)!.Value)
                .ToDictionary(g => g.Key);
            // This holds the highest page of main operations emitted so far. Part pages up to it
            // (Prepend) or below it (Append) have already been emitted.
            var lastPageIndexFound = -1;
            var lastPageIndexSeen = operationsByPageIndex.Keys.Max();

            foreach (var mainOwp in main)
            {
                // A main operation without a page index takes the last page found. It is therefore
                // emitted in place, as is one whose page is lower, and neither moves
                // lastPageIndexFound back.
                var pageIndex = GetPageIndex(mainOwp.Operation) ?? lastPageIndexFound;

                // part operations up to this page have already been emitted
                if (pageIndex <= lastPageIndexFound)
                {
                    yield return mainOwp;
                    continue;
                }

                // Take main operations on pages 0 and 2 and part operations on pages 0, 1 and 2.
                // Prepend emits part 0 before main 0 (range 0..0) and parts 1 and 2 before main 2
                // (range 1..2). Append emits nothing before main 0 (range -1..-1), then parts 0
                // and 1 before main 2 (range 0..1).
                var (from, to) = pos switch
                {
                    MergePart.Prepend => (lastPageIndexFound + 1, pageIndex),
                    MergePart.Append => (lastPageIndexFound, pageIndex - 1),
                    _ => throw new ArgumentOutOfRangeException(nameof(pos))
                };

                for (var i = from; i <= to; i++)
                {
                    if (operationsByPageIndex.TryGetValue(i, out var opsForPageIndex))
                    {
                        foreach (var owp in opsForPageIndex)
                        {
                            yield return owp;
                        }
                    }
                }

                yield return mainOwp;
                lastPageIndexFound = pageIndex;
            }

            // emit the part operations for the remaining pages after the last main operation
            var mergedAt = pos switch
            {
                MergePart.Prepend => lastPageIndexFound + 1,
                MergePart.Append => lastPageIndexFound,
                _ => throw new ArgumentOutOfRangeException(nameof(pos))
            };

            // Continuing the Append example, this loop runs from page 2 to the highest part page,
            // so part 2 follows main 2. With no main operations at all, Append starts at -1 and
            // Prepend at 0, so every page is emitted.
            for (var i = mergedAt; i <= lastPageIndexSeen; i++)
            {
                if (operationsByPageIndex.TryGetValue(i, out var opsForPageIndex))
                {
                    foreach (var owp in opsForPageIndex)
                    {
                        yield return owp;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Uses the page of the first sub-region. A missing region gives null, and any other operation
    /// type throws.
    /// </summary>
    private static int? GetPageIndex(IOperation operation) =>
        operation switch
        {
            IUnaryOperation o => o.Token.Region?.FirstOrDefault()?.PageIndex,
            Replacement r => r.Deletion.Region?.FirstOrDefault()?.PageIndex, // use page of deletion if replace
            MoveOperation m => m.Regions?.FirstOrDefault()?.PageIndex,
            _ => throw new ArgumentOutOfRangeException(nameof(operation))
        };
}
