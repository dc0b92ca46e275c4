/*
 * Compares two block-content containers and builds the result on a childless clone of the right
 * container. Children that are not block content are logged and left out. When each side holds
 * exactly one child of the same type, that pair is handled directly. Otherwise each child gets a
 * weight string, the weights are aligned through a bipartite string-diff matching, and each
 * resulting group goes to the paragraph or table comparer or is copied from the right side. Nested
 * containers recurse through the shared HtmlComparerCore.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Html.Compare.Utils;
using Lornetec.Html.Compare.Comparison.Alignment;
using Lornetec.Html.Compare.Comparison.Paragraphs;
using Lornetec.Html.Compare.Comparison.Tables;
using Lornetec.Html.Model.Elements;
using Lornetec.Utilities.NetStandard.ExceptionHandling;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.BipartiteMatching.Algorithms;
using log4net;


namespace Lornetec.Html.Compare.Comparison
{
    internal class BlockContentContainerComparer
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(BlockContentContainerComparer));

        private readonly HtmlComparerCore _htmlComparer;
        private readonly ParagraphComparer _paragraphComparer;
        private readonly TableComparer _tableComparer;

        private readonly BlockContentWeights _weights;

        public BlockContentContainerComparer(
            HtmlComparerCore htmlComparer, 
            ParagraphComparer paragraphComparer,
            TableComparer tableComparer, 
            UniqueCharacterManager characterManager)
        {
            _htmlComparer = htmlComparer;
            _paragraphComparer = paragraphComparer;
            _tableComparer = tableComparer;
            
            _weights = new BlockContentWeights(characterManager);
        }


        public HtmlContainer Compare(IBlockContentContainer left, IBlockContentContainer right)
        {
            // Both lists are materialised because they are indexed and counted below, and
            // re-enumerating the lazy iterator would log its warnings again.
            var leftChildren = ConvertContainerToChildren(left).ToList();
            var rightChildren = ConvertContainerToChildren(right).ToList();

            var result = right.CloneWithoutChildren();

            // This shortcut needs no alignment: start and end markers are taken from the right
            // side, containers are compared recursively, and any other single child type reaches
            // the default and throws.
            if (OneElementForEach(leftChildren, rightChildren))
            {
                switch (leftChildren[0])
                {
                    case HtmlBlockContainerStart:
                    case HtmlBlockContainerEnd:
                        result.Add((HtmlElement)rightChildren[0]);
                        break;
                    // The guard holds whenever the left child is a container, since
                    // OneElementForEach already required both children to have the same runtime
                    // type.
                    case HtmlContainer leftContainer
                        when rightChildren[0] is HtmlContainer rightContainer:
                        result.Add(_htmlComparer.Compare(leftContainer, rightContainer));
                        break;
                    default:
                        throw new InvalidCaseException("impossible case");
                }
            }
            else
            {
                var groupedList = GroupedChildren(leftChildren, rightChildren);

                foreach (var group in groupedList)
                {
                    switch (group)
                    {
                        case ParagraphPair paragraphPair:
                            result.Add(_paragraphComparer.Compare(paragraphPair.Left, paragraphPair.Right));
                            break;
                        case ParagraphContentGroup paragraphGroup:
                            result.Add(_paragraphComparer.CompareGroup(paragraphGroup.Left, paragraphGroup.Right));
                            break;

                        case TablePair tablePair:
                            result.Add(_tableComparer.Compare(tablePair.Left, tablePair.Right));
                            break;

                        // Marker pairs keep only the right-side marker; nothing is compared for
                        // them.
                        case BcStartPair startPair:
                            result.Add(startPair.Right.AssertNotNull());
                            break;

                        case BcEndPair endPair:
                            result.Add(endPair.Right.AssertNotNull());
                            break;

                        default:
                            throw new InvalidCaseException(group);
                    }
                }
            }

            return result;
        }

        //NOTE: any BlockContentContainer, not just the container inheriting HtmlContainer
        private static IEnumerable<IBlockContent> ConvertContainerToChildren(IBlockContentContainer container)
        {
            // Each enumeration re-reads the container's elements, so skipped elements are logged
            // once per pass.
            foreach (var element in container.Elements())
            {
                switch (element)
                {
                    case IBlockContent blockContent: //Only elements that need to be compared
                        yield return blockContent;
                        break;

                    default:
                        Log.Warn("Unhandled child element: " + element.TagName);
                        break;
                }
            }
        }

        /// <summary>
        /// True only for one child per side with identical runtime types; a paragraph facing a
        /// table, for example, goes through alignment instead.
        /// </summary>
        private static bool OneElementForEach(List<IBlockContent> leftChildren, List<IBlockContent> rightChildren)
        {
            return leftChildren.Count == 1 && rightChildren.Count == 1 && leftChildren[0].GetType() == rightChildren[0].GetType();
        }

        /// <summary>
        /// StringDiffMatching turns the two weight arrays into bipartite edges and zero-cost edges
        /// are added between matches. BlockContentAligner then picks the alignment, whose pairs are
        /// grouped by connected components, so children linked through shared alignments land in
        /// one group.
        /// </summary>
        private List<IBlockContentGroup> GroupedChildren(List<IBlockContent> leftChildren,
            List<IBlockContent> rightChildren)
        {
            var leftWeights = leftChildren.Select(GetWeight).ToArray();
            var rightWeights = rightChildren.Select(GetWeight).ToArray();

            return BlockContentAligner.FindOptimalAlignment(
                    StringDiffMatching.AddZeroCostEdgesBetweenMatches(
                        StringDiffMatching.GetBipartiteEdges(leftWeights, rightWeights).ToList(), leftWeights,
                        rightWeights), leftChildren, rightChildren)
                .ToAlignmentPairs(leftWeights.Length, rightWeights.Length)
                .GroupByConnectedComponents()
                .ToGroups(leftChildren, rightChildren)
                .ToList();

        }


        /// <summary>
        /// Tables and start/end markers weigh their marker characters plus any inner text. Any
        /// other non-paragraph type makes BlockContentWeights.GetWeight throw. Paragraphs are
        /// handled separately so blank ones share one fixed weight.
        /// </summary>
        private string GetWeight(IBlockContent blockContent)
        {
            var textContent = blockContent is HtmlContainer container ? container.GetInnerText() : string.Empty;

            if (blockContent is not HtmlParagraph)
            {
                return _weights.GetWeight(blockContent) + textContent;
            }

            var noParagraphWeight = _weights.EmptyParagraphWeight;
            if (string.IsNullOrWhiteSpace(textContent))
            {
                return noParagraphWeight;
            }

            // With the three-character empty weight, text "ab" gives padding 1: one paragraph
            // character, a space, then "ab". Every non-blank text of up to three characters thus
            // yields a four-character weight.
            if (textContent.Length <= _weights.EmptyParagraphWeight.Length)
            {
                var paddingLength = _weights.EmptyParagraphWeight.Length - textContent.Length;
                return new string(_weights.NonEmptyParagraphChar, paddingLength) + " " + textContent;
            }

            // Longer texts get only a leading space, so they carry no paragraph marker characters.
            return " " + textContent;
        }



    }
}
