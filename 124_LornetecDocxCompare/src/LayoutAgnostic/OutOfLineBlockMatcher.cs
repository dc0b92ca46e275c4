using Lornetec.BipartiteMatching.Algorithms;
using Lornetec.BipartiteMatching.Graph;
using Lornetec.Utilities.NetStandard.Extensions;
using BlockMatching = Lornetec.BipartiteMatching.Algorithms.BlockMatching;
using StringDiffMatching =
    Lornetec.BipartiteMatching.Algorithms.StringDiffMatching;

namespace Lornetec.Docx.Compare.LayoutAgnostic;

/// <summary>
/// Matching pass for out-of-line blocks (text boxes and similar
/// floating content).
///
/// This pass pairs by <b>content</b>: each floating block's text is
/// matched against each not-yet-consumed residue paragraph's text, so a
/// floating block that moved far through the document can still pair
/// with its own text in the revised file.
///
/// <list type="bullet">
///   <item><description><see cref="StringDiffMatching.GetBipartiteEdges"/>
///         supplies the candidate edges, filtered by the caller's
///         sufficient-match predicate.</description></item>
///   <item><description><see cref="BlockMatching.FindOptimalAlignment"/>
///         selects the alignment among the remaining edges.</description></item>
/// </list>
/// </summary>
internal static class OutOfLineBlockMatcher
{
    /// <summary>
    /// Output unit: one alignment block — its floating left-side
    /// paragraphs paired with the single residue paragraph they align
    /// to.
    /// </summary>
    public readonly record struct Group(
        IReadOnlyList<ParagraphUnit> Left,
        ParagraphUnit Right);

    /// <summary>
    /// Runs up to <paramref name="maxLayers"/> content-match passes. Each
    /// pass only sees the floating paragraphs and residue paragraphs that
    /// previous passes left unmatched; matching stops early when a pass
    /// finds nothing.
    /// </summary>
    public static IReadOnlyList<Group> Match(
        IReadOnlyList<ParagraphUnit> leftFloating,
        IReadOnlyList<ParagraphUnit> residue,
        Func<MatchingEdge, bool> sufficientMatch,
        int maxLayers)
    {
        // An empty side leaves nothing to pair, so no edge computation happens.
        if (leftFloating.Count == 0 || residue.Count == 0)
        {
            return Array.Empty<Group>();
        }

        var leftTexts = leftFloating.Select(unit => unit.Text).ToList();
        var residueTexts = residue.Select(unit => unit.Text).ToList();

        var groups = new List<Group>();
        // These hold positions into the full inputs; for example, with 3 floating paragraphs where
        // index 1 matched in the first layer, the next layer sees [0, 2].
        var remainingLeft = Enumerable.Range(0, leftFloating.Count).ToList();
        var remainingResidue = Enumerable.Range(0, residue.Count).ToList();

        for (var layer = 0;
             layer < maxLayers && remainingLeft.Count > 0 && remainingResidue.Count > 0;
             layer++)
        {
            var layerLeftTexts = remainingLeft.Select(idx => leftTexts[idx]).ToList();
            var layerResidueTexts = remainingResidue.Select(idx => residueTexts[idx]).ToList();

            // Sorting by left and then right index makes the edge order fixed before alignment,
            // whatever order GetBipartiteEdges returns.
            var edges = StringDiffMatching.GetBipartiteEdges(layerLeftTexts, layerResidueTexts, null)
                .Where(edge => sufficientMatch(MatchingEdge.From(edge, layerLeftTexts, layerResidueTexts)))
                .OrderBy(edge => edge.Left)
                .ThenBy(edge => edge.Right)
                .ToList();
            if (edges.Count == 0)
            {
                break;
            }

            var aligned = BlockMatching.FindOptimalAlignment(
                    edges,
                    local => leftFloating[remainingLeft[local]].Kind == OutOfLineKind.TextBox,
                    _ => false)
                .ToList();
            if (aligned.Count == 0)
            {
                break;
            }

            var consumedLeft = new List<int>();
            var consumedResidue = new List<int>();
            foreach (var byRight in aligned.GroupBy(edge => edge.Right))
            {
                // Lefts are kept in ascending local order, so a group lists its floating
                // paragraphs in their original sequence even when several align to one residue
                // paragraph.
                var lefts = byRight.Select(edge => edge.Left).OrderBy(index => index).ToList();
                // Edge indices are local to this layer's lists, so they are mapped back through
                // remainingLeft and remainingResidue before indexing the full inputs.
                var paragraphs = lefts.Select(local => leftFloating[remainingLeft[local]]).ToList();
                groups.Add(new Group(paragraphs, residue[remainingResidue[byRight.Key]]));
                consumedLeft.AddRange(lefts);
                consumedResidue.Add(byRight.Key);
            }

            // Consumed indices are removed only after the layer is done, so the local-to-global
            // mapping stays valid while the groups are built.
            remainingLeft = remainingLeft.ExceptIndices(consumedLeft).ToList();
            remainingResidue = remainingResidue.ExceptIndices(consumedResidue).ToList();
        }

        return groups;
    }
}
