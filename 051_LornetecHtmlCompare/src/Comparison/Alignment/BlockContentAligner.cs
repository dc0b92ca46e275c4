/*
 * Pairs of block content from two lists are kept only when both sides have the exact same runtime
 * type. The surviving edges go to BlockMatching, together with predicates saying which indices are
 * matchable by type.
 */
using System.Collections.Generic;
using Lornetec.BipartiteMatching.Algorithms;
using Lornetec.BipartiteMatching.Graph;
using Lornetec.Html.Model.Elements;
using System.Linq;
using Lornetec.Utilities.NetStandard.Diagnostics;

namespace Lornetec.Html.Compare.Comparison.Alignment;

internal static class BlockContentAligner
{
	public static IEnumerable<BipartiteEdge> FindOptimalAlignment(
		this IEnumerable<BipartiteEdge> edges,
		List<IBlockContent> leftElements,
		List<IBlockContent> rightElements
	) =>
		BlockMatching.FindOptimalAlignment(
			edges
				.Where(e => leftElements[e.Left].GetType() == rightElements[e.Right].GetType())
				.ToList(),
			index => IsMatchableByType(leftElements[index]),
			index => IsMatchableByType(rightElements[index])
		);

	/// <summary>
	/// A null entry matches neither pattern, so it is reported as not matchable.
	/// </summary>
	private static bool IsMatchableByType(IBlockContent? content) =>
		content is HtmlParagraph or IBlockContainerMarker;
}
