/*
 * Converts groups of aligned left/right indices into typed block-content groups, reading each
 * index from the left or right element list. A one-pair group becomes a pair object whose kind
 * follows the element it points to. A larger group becomes one paragraph group that holds the
 * paragraphs from each side. Results are produced lazily as the caller enumerates.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Lornetec.Html.Model.Elements;
using Lornetec.Utilities.NetStandard.Algorithms;
using Lornetec.Utilities.NetStandard.ExceptionHandling;
using Lornetec.Utilities.NetStandard.Extensions;


namespace Lornetec.Html.Compare.Comparison.Alignment;

internal static class BlockContentExtensions
{
    public static IEnumerable<IBlockContentGroup> ToGroups(
        this IEnumerable<IReadOnlyList<AlignmentPair>> groups,
        IReadOnlyList<IBlockContent> leftElements,
        IReadOnlyList<IBlockContent> rightElements)
    {
        foreach (var group in groups)
        {
            if (group.Count == 1)
            {
                var (possibleLeft, possibleRight) = group[0];
                // A null index means that side has no element, so it stays null and no list lookup
                // is done.
                var leftElement = possibleLeft is {} l ? leftElements[l] : null;
                var rightElement = possibleRight is {} r ? rightElements[r] : null;

                // The pair kind is taken from the left element, or from the right one when left is
                // absent. Casting null keeps the missing side null, so (null, 5) with a paragraph
                // at right[5] gives ParagraphPair(null, right[5]).
                var element = (leftElement ?? rightElement).AssertNotNull();
                yield return element switch
                {
                    HtmlParagraph => new ParagraphPair((HtmlParagraph)leftElement!, (HtmlParagraph)rightElement!),
                    HtmlTable => new TablePair((HtmlTable)leftElement!, (HtmlTable)rightElement!),
                    HtmlBlockContainerStart => new BcStartPair((HtmlBlockContainerStart)leftElement!, (HtmlBlockContainerStart)rightElement!),
                    HtmlBlockContainerEnd => new BcEndPair((HtmlBlockContainerEnd)leftElement!, (HtmlBlockContainerEnd)rightElement!),
                    
                    _ => throw new InvalidCaseException(element),
                };
            }
            else
            {
                // Each side's indices are read separately, so the two lists can differ in length.
                var leftParagraphs = group.Select(p => p.Left).AsParagraphsFrom(leftElements).ToList();
                var rightParagraphs = group.Select(p => p.Right).AsParagraphsFrom(rightElements).ToList();

                yield return new ParagraphContentGroup(leftParagraphs, rightParagraphs);
            }
        }
    }

    private static IEnumerable<HtmlParagraph> AsParagraphsFrom(
        this IEnumerable<int?> indices,
        IReadOnlyList<IBlockContent> elements)
    {
        // Repeated indices give one paragraph each, so left indices [3, 3, null, 4] yield the
        // paragraphs at 3 and 4.
        foreach (var i in indices.WhereHasValue().Distinct())
        {
            switch (elements[i])
            {
                case HtmlParagraph p:
                    yield return p;
                    break;
                
                // Container start and end markers inside a paragraph group are skipped, and any
                // other element type throws.
                case IBlockContainerMarker:
                    break;
                
                case var x:
                    throw new InvalidCaseException(x);
            }
        }
    }
}
