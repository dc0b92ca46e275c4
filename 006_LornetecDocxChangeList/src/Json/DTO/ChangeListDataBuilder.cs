/*
 * Flattens comparison data into a change list and a per-token provenance map. Build emits
 * operation tokens and their descendants, then comment descendants, then any remaining tokens of
 * the parts that some operation touches, each with or without a region. BuildProvenance walks
 * tokens in that same order and keeps the first sources found per id. Both use IncludedPartRoots,
 * so only parts named by an operation are scanned.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.ChangeList.Models;
using Lornetec.Docx.ChangeList.Models.Comments;
using Lornetec.Docx.ChangeList.Models.Operations;
using Lornetec.Docx.ChangeList.Models.Primitives;
using Lornetec.Docx.ChangeList.Models.Tokens;
using Lornetec.Docx.ChangeList.Json.DTO.MarkupScheme;
using Lornetec.Docx.ChangeList.Provenance;

namespace Lornetec.Docx.ChangeList.Json.DTO;

public class ChangeListDataBuilder
{
    internal static ChangeListData Build(ComparisonData comparisonData)
    {
        // Tokens below each comment root are taken with a null region and are not checked against
        // the operation tokens for duplicates.
        var tokensFromComments = comparisonData.Comments
            .SelectMany(c => c.CommentToken.Descendants())
            .Select(t => new TokenWithRegionDto(t.ToDto(), null))
            .ToList();

        // Operation tokens come first, followed by the comment tokens.
        var documentTokens = EmitOperationTokens(comparisonData.Operations).Concat(tokensFromComments).ToList();

        // Tokens of the affected part streams that were not emitted above are appended once each.
        var emittedTokenIds = documentTokens.Select(t => t.Token.Id).ToHashSet();
        // The id set is built from the materialized list, then grown by EmitUnemissedStreamTokens
        // as it yields, so a stream token repeated across parts is added only once.
        documentTokens.AddRange(EmitUnemissedStreamTokens(comparisonData, emittedTokenIds));

        return new ChangeListData
        {
            DocumentTokens = documentTokens,
            Operations = comparisonData.Operations.Select(op => op.ToDto()).ToList(),
            Comments = comparisonData.Comments.Select(c => c.ToDto()).ToList(),
            InlineMarkupScheme = comparisonData.InlineMarkupScheme.ToDto(),
        };
    }

    /// <summary>
    /// Builds the provenance map.
    /// Keys are token id strings; values are ordered source lists.
    /// </summary>
    internal static IReadOnlyDictionary<string, IReadOnlyList<TokenSource>> BuildProvenance(ComparisonData comparisonData)
    {
        var result = new Dictionary<string, IReadOnlyList<TokenSource>>();
        var provenance = comparisonData.Provenance;
        // An empty provenance returns an empty map without placing contentless tokens.
        if (provenance.IsEmpty) return result;

        // Let each contentless container token inherit the source(s) of its slot before the lookups below.
        provenance.PlaceContentless(
            comparisonData.TokensByPart.Parts().Select(p => p.Item2)
                .Concat(comparisonData.Comments.Select(c => c.CommentToken))
                .SelectMany(root => root.DescendantsAndSelf()).OfType<ContainerToken>());

        var includedParts = comparisonData.Operations.Select(o => o.Part).ToHashSet();
        // Order matters: the first occurrence of an id wins because of the check below, and tokens
        // with no sources get no entry, so the map may hold fewer ids than were walked.
        foreach (var token in comparisonData.Operations.SelectMany(o => o.Operation.GetTokens())
                     .Concat(comparisonData.Comments.Select(c => c.CommentToken))
                     .SelectMany(t => t is ContainerToken container ? container.Descendants().Prepend(t) : new[] { t })
                     .Concat(IncludedPartRoots(comparisonData.TokensByPart, includedParts).SelectMany(root => root.Descendants())))
        {
            var tokenId = token.Id.ToString();
            if (result.ContainsKey(tokenId)) continue;
            var sources = provenance.Of(token);
            if (sources.Count > 0)
                result[tokenId] = sources;
        }
        return result;
    }

    private static IEnumerable<TokenWithRegionDto> EmitOperationTokens(IEnumerable<OperationWithPart> operations)
    {
        // All operation tokens are collected before iterating, so a descendant that is itself an
        // operation token is skipped here and emitted at its own turn with its full region.
        var finalTokens = operations.SelectMany(owp => owp.Operation.GetTokens()).ToList();
        var finalTokenIds = finalTokens.Select(t => t.Id).ToHashSet();

        foreach (var t in finalTokens)
        {
            // Operation tokens carry their full region; descendants not already emitted follow without one.
            yield return new TokenWithRegionDto(t.ToDto(), t.Region.AsFullRegion());

            if (t is ContainerToken container)
            {
                foreach (var descendant in container.Descendants())
                {
                    // For example, if container A (an operation token) holds B, which is not an
                    // operation token, B is emitted once after A, and its id is recorded so a
                    // later container holding B does not repeat it.
                    if (finalTokenIds.Contains(descendant.Id)) continue;
                    yield return new TokenWithRegionDto(descendant.ToDto(), null);
                    finalTokenIds.Add(descendant.Id);
                }
            }
        }
    }

    /// <summary>
    /// Emits tokens for the remaining streams of the parts touched by operations.
    /// </summary>
    private static IEnumerable<TokenWithRegionDto> EmitUnemissedStreamTokens(ComparisonData comparisonData, ISet<string> emittedTokenIds)
    {
        var includedParts = comparisonData.Operations.Select(operation => operation.Part).ToHashSet();

        foreach (var root in IncludedPartRoots(comparisonData.TokensByPart, includedParts))
        {
            // End-of-section tokens are never emitted from part streams; Add returning false marks
            // an id already emitted.
            foreach (var t in root.Descendants().Where(t => t is not EndOfSectionToken))
            {
                // Suppress if already emitted.
                if (!emittedTokenIds.Add(t.Id.ToString())) continue;
                yield return new TokenWithRegionDto(t.ToDto(), null);
            }
        }
    }

    /// <summary>
    /// Each part pair carries the part annotation as Item1 and the part's root token as Item2; only
    /// roots whose annotation is in the set are returned.
    /// </summary>
    private static IEnumerable<RootToken> IncludedPartRoots(TokensByPart tokensByPart, ISet<PartAnnotation> includedParts)
    {
        return tokensByPart.Parts()
            .Where(p => includedParts.Contains(p.Item1))
            .Select(p => p.Item2);
    }
}
