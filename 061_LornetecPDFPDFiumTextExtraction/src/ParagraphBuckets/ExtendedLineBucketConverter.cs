/*
 * Converts line buckets, in order, into extended line buckets, building each one with the analyser
 * and the previously kept extended bucket.
 */
using Lornetec.PDF.PDFium;
using Lornetec.PDF.PDFiumTextExtraction.Fragments;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using System.Collections.Generic;
using System.Linq;

namespace Lornetec.PDF.PDFiumTextExtraction.ParagraphBuckets
{
    public static class ExtendedLineBucketConverter
    {
        public static IEnumerable<ExtendedLineBucket> Run(IList<LineBucket> lineBuckets, CharacterGapAnalyser analyser)
        {
            if (!lineBuckets.Any())
            {
                return new List<ExtendedLineBucket>();
            }

            // The first bucket is always converted, with no predecessor and index 0, even if it
            // holds only whitespace.
            var extended = ExtendedLineBucket.FromLineBucket(lineBuckets.First(), 0, null, analyser);
            var result = new List<ExtendedLineBucket> { extended };

            foreach ((LineBucket current, var i) in lineBuckets.SelectWithIndex().Skip(1))
            {
                // Later whitespace-only lines are skipped, so each bucket's predecessor is the
                // last one kept, while i stays its position in the input list.
                if (current.TextCharacters().All(tc => tc.IsWhitespace()))
                {
                    continue;
                }

                extended = ExtendedLineBucket.FromLineBucket(current, i, result.Last(), analyser);
                result.Add(extended);
            }

            return result;
        }
    }
}
