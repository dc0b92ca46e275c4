/*
 * Holds both sides' node lists and the alignment pairs whose indices refer into those lists.
 */
using Lornetec.Utilities.NetStandard.Algorithms;
using HtmlAgilityPack;

namespace Lornetec.Html.Compare.Comparison.Tables.Nested;

internal sealed record NestedTableAlignment(
    IReadOnlyList<NestedTableNode> LeftNodes,
    IReadOnlyList<NestedTableNode> RightNodes,
    IReadOnlyList<AlignmentPair> Pairs);
