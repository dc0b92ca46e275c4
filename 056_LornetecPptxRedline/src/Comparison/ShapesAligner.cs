using System;
using System.Collections.Generic;
using System.Linq;
using Aspose.Slides;
using Lornetec.BipartiteMatching.Graph;
using Lornetec.CDiff;
using Lornetec.Pptx.Redline.Extensions;
using Lornetec.Utilities.NetStandard.Algorithms;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Pptx.Redline.Comparison
{
    /// <summary>
    /// Pairs old and new slide shapes by similarity, then fills in unmatched shapes with null and
    /// orders everything by z-order.
    /// </summary>
    internal static class ShapesAligner
    {
        /// <summary>
        /// Acquire the full alignment of the provided lists of shapes. Shapes that cannot
        /// be aligned at all with another shape will be paired with null.
        /// </summary>
        /// <param name="left">Left (old) slide shape list</param>
        /// <param name="right">Right (new) slide shape list</param>
        /// <returns>A complete list of (optionally nullable) pairs of shapes representing the alignment</returns>
        public static IEnumerable<(IShape? left, IShape? right)> Align(IList<IShape> left, IList<IShape> right)
            => AlignPartial(left, right).Select(p => (p.Left is {} l ? left[l] : null, p.Right is {} r ? right[r] : null));

        /// <summary>
        /// Get a mini-score for two shapes. The score is a relative measurement that
        /// should increase for shapes that are more likely to be the same across bodies
        /// of text, images, or tables.
        /// </summary>
        /// <param name="shape1">A shape to compare to shape 2.</param>
        /// <param name="shape2">A shape to compare to shape 1.</param>
        /// <returns>A similarity score where higher scores are more likely to the same shape.</returns>
        private static int GetShapeSimilarityScore(IShape shape1, IShape shape2)
        {            
            // Shapes of different runtime types never pair, so a picture replaced by a text box
            // shows as one deletion plus one insertion.
            if (shape1.GetType() != shape2.GetType())
                return 0;
                        
            // The most each part adds is content 100, name 5 and placeholder 5. Identical pictures
            // with the same name and placeholder therefore score 110 before distance is applied.
            var score = GetShapeContentScore(shape1, shape2) 
                + GetNameMatchScore(shape1, shape2)
                + GetPlaceholderMatchScore(shape1, shape2);

            // individual shapes do better than grouped element shapes
            score = (int) (score * GetDistanceFactor(shape1, shape2));
            
            // don't provide a match if the content is too different
            return score >= 5 ? score : 0;
        }

        private static int GetNameMatchScore(IShape shape1, IShape shape2)
        {
            return shape1.Name == shape2.Name ? 5 : 0;
        }

        private static int GetPlaceholderMatchScore(IShape shape1, IShape shape2)
        {
            // Both shapes must have a placeholder. Two shapes without one get nothing here, even
            // though they are alike in that respect.
            return shape1.Placeholder != null && shape2.Placeholder != null
                && shape1.Placeholder.Type == shape2.Placeholder.Type
                && shape1.Placeholder.Size == shape2.Placeholder.Size
                && shape1.Placeholder.Orientation == shape2.Placeholder.Orientation
                ? 5
                : 0;
        }

        private static int GetShapeContentScore(IShape shape1, IShape shape2)
        {
            switch (shape1, shape2)
            {
                // autoshapes, groups and tables of the same kind are compared by their text
                case (IAutoShape, IAutoShape) or (IGroupShape, IGroupShape) or (ITable, ITable):
                    var text1 = shape1.ExtractText();
                    var text2 = shape2.ExtractText();
                    // Two empty text bodies count as a modest match of 10. This lets empty boxes
                    // pair by name or position instead of scoring nothing.
                    if (text1.IsNullOrEmpty() && text2.IsNullOrEmpty())
                        return 10;
                    var textScore = GetRawTextScore(text1, text2);
                    // A text overlap of 10 or less counts as no content match. This keeps short
                    // chance overlaps from pulling unrelated shapes together.
                    return textScore > 10 ? textScore : 0;
                case (IPictureFrame pic1, IPictureFrame pic2):
                    // Pictures match on byte-identical image data only. Any re-encode or crop
                    // scores 0 for content.
                    return pic1.GetImageData().SequenceEqual(pic2.GetImageData()) ? 100 : 0;
                default:
                    return 0;
            }
        }

        private static double GetDistanceFactor(IShape shape1, IShape shape2)
        {
            // Distance is measured in steps of 50. For example, 150 apart gives 3, so the factor
            // is 1/3 and a score of 30 drops to 10.
            var distance = shape1.GetDistanceFrom(shape2) / 50;
            // Within 50 units the score is not reduced at all.
            return distance <= 1 ? 1 : 1 / distance;
        }

        private static int GetRawTextScore(string? shape1, string? shape2)
        {
            // A one-sided empty text scores 0, so a box that was emptied or newly filled does not
            // match on content.
            if (shape1.IsNullOrEmpty() || shape2.IsNullOrEmpty())
                return 0;
            
            if (shape1 == shape2)
                return 100;
            
            var stats = SuffixAutomaton.GetDiffStats(shape1, shape2);
            var maxLen = Math.Max(shape1.Length, shape2.Length);
            // This is the percentage of the longer text that is shared. For example, 60 equal
            // characters out of max(80, 70) gives 75.
            return 100 * stats.EqLength / maxLen;
        }

        private static List<AlignmentPair> AlignPartial(IList<IShape> left, IList<IShape> right)
        {
            // First compute the alignment that we're able to. Shapes that don't
            // meet a minimum similarity score for any logical level of comparison
            // will be left out.
            var alignment = AlignShapes(left, right);
            
            // Now, find all indexes in the shape list that haven't been aligned with anything.
            // Shapes that couldn't be aligned with anything are still important because
            // they represent an insertion or removal, so we need to add them to the alignment
            // with a null value in the unaligned position.
            var unalignedLeft = Enumerable.Range(0, left.Count)
                .Except(alignment.Select(x => x.Left!.Value)).ToList();
            
            // Indexes that are not in the matching are the shapes to mark as deleted (left) or
            // inserted (right).
            var unalignedRight = Enumerable.Range(0, right.Count)
                .Except(alignment.Select(x => x.Right!.Value)).ToList();
            
            // The positions used here only give an initial order. EnforceBytZOrder re-sorts the
            // list, and because OrderBy is stable, pairs with the same key keep the order from
            // this step.
            foreach (var unalignedIndex in unalignedRight)
                alignment.Insert(unalignedIndex, new (null, unalignedIndex));

            foreach (var unalignedIndex in unalignedLeft)
                alignment.Insert(unalignedIndex, new (unalignedIndex, null));
            
            // We've got a complete list of alignment indexes now, but they're not ordered properly.
            // We'll first enforce ordering by z-order, e.g. use the z position of the right index
            // where available and use the left index where it's not. This way shapes being deleted
            // won't "swap" z orders with shapes being inserted in their place
            alignment = EnforceBytZOrder(left, right, alignment);
            
            return alignment;
        }

        private static List<AlignmentPair> EnforceBytZOrder(IList<IShape> left, IList<IShape> right, List<AlignmentPair> alignment)
        {
            // The key is the right shape's z-order when there is one, otherwise the left shape's.
            // A deleted shape therefore sorts by its old z-position among the new shapes.
            var aligned = alignment.OrderBy(pair => (pair.Right is {} r ? right[r].ZOrderPosition : (int?)null)
                ?? (pair.Left is {} l ? left[l].ZOrderPosition : (int?)null) ?? default);

            return aligned.ToList();
        }

        private static List<AlignmentPair> AlignShapes(IList<IShape> left, IList<IShape> right)
        {
            // With either side empty there is nothing to match. AlignPartial then turns every
            // shape into an unpaired entry.
            if (left.IsNullOrEmpty() || right.IsNullOrEmpty())
                return Enumerable.Empty<AlignmentPair>().ToList();
            
            // score matrix has a row for each shape on the left
            // and a column for each shape on the right
            // and each element contains a mini-similarity score
            // for the two shapes for easier lookup
            var scores = ListAligner.GetScores(left.AsList(), right.AsList(), GetShapeSimilarityScore, 10000, 100);
            
            // Rows are left shapes and columns are right shapes.
            var leftLength = scores.GetLength(0);
            var rightLength = scores.GetLength(1);
            
            // make sqaure with no scores if needed for easier processing
            var length = Math.Max(leftLength, rightLength);

            // while the score matrix represents "similarity", the hungarian algorithm
            // expects penalty edge weights, so invert any to values in the edge weights
            // so the same logic can be applied
            var edges = new List<BipartiteEdge>();
            // The matrix is padded to a square so that a perfect matching always exists. For
            // example, with 3 left and 5 right, rows 3 and 4 are dummies whose edges all weigh
            // 100.
            for (var l = 0; l < length; l++)
            {
                for (var r = 0; r < length; r++)
                {
                    // Padded cells score 0, which gives the highest cost of 100. Real pairs are
                    // preferred whenever they have any score.
                    var score = l >= leftLength || r >= rightLength ? 0 : scores[l, r];
                    // Turning similarity into cost makes a minimum-weight matching equal to a
                    // maximum-similarity matching. For example, a score of 75 costs 25.
                    edges.Add(new BipartiteEdge(l, r, 100 - score));
                }
            }
            
            // compute best 1:1 matching
            return (Lornetec.BipartiteMatching.Algorithms.Hungarian.MinimumWeightPerfectMatching(length, edges)
                   ?? throw new InvalidOperationException("Perfect matching must exist on a complete bipartite graph"))
                   // Each entry's position is the left index and its value the matched right index.
                   .Select((r, l) => new AlignmentPair(l, r)) 
                   // Then gets rid of anything that might map to an index in the padded area
                   // or that has no similarity at all.
                   .Where(pair => pair.Left < leftLength && pair.Right < rightLength && scores[pair.Left!.Value, pair.Right!.Value] > 0)
                   .ToList();
        }
    }
}
