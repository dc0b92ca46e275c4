using System;
using System.Linq;
using Lornetec.BipartiteMatching.Algorithms;
using Lornetec.Docx.Compare.Codecs;
using Lornetec.Docx.Compare.Utils;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.Tables
{
    /// <summary>
    ///     Class for pairing two tables.
    /// </summary>
    internal static class TableAligner
    {
        /// <summary>
        ///     Assigns a shared encoding char to each pair of matching tables in the original body and revised body,
        ///     so that the document compare algorithm aligns them against each other.
        /// </summary>
        public static void AssignEncodingCharsToAlignTables(
            IReadOnlyXElement leftBody,
            IReadOnlyXElement rightBody,
            State.ComparisonState state)
        {
            var tables = leftBody.Descendants(XNames.W.tbl).ToList();
            var revisedTables = rightBody.Descendants(XNames.W.tbl).ToList();

            // Both bodies together must give at least two candidate pairs; with one table on each
            // side, or none on either, there is nothing to choose between and the default encoding
            // is left alone.
            if (tables.Count * revisedTables.Count <= 1)
            {
                return;
            }

            var pairs = BlockElementAligner.AlignElements(
                tables, revisedTables, Basic,
                // custom cutoff for matching tables
                edge =>
                {
                    var minLength = System.Math.Min(edge.LeftTextLen, edge.RightTextLen);

                    // any 30+% common text with at lest 25 chars
                    var longEnough = System.Math.Max(25, minLength * 0.3f);

                    // Strictly greater, so a match exactly at the threshold is rejected.
                    return edge.MatchingTextLen > longEnough;
                });

            foreach (var match in pairs)
            {
                // Each matched pair takes a fresh char, so two different pairs never share an
                // encoding.
                var matchingChar = state.SpecialCharacterManager.GetNextSpecialCharacter<TableCodec>();
                state.PreAlignedElements.Add(matchingChar, match.Left, match.Right);
            }
        }

        /// <summary>
        /// Text is compared case-insensitively, with one line per paragraph so paragraph boundaries
        /// count as text.
        /// </summary>
        private static string Basic(IReadOnlyXElement a) => (a
            .Descendants(XNames.W.p).Select(p => $"{p.Value.ToLowerInvariant()}\n")
            .StringConcat());
    }
}
