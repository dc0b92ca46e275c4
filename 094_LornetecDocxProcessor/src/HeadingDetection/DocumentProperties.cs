/*
 * Finds a document's dominant formatting, meaning the run text size and the paragraph style key
 * that cover the most characters. A single static factory aggregates per-paragraph properties into
 * an instance that the heading heuristic compares each paragraph against.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Processor.HeadingDetection;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Docx.Processor.HeadingDetection
{
    [Serializable]
    internal class DocumentProperties
    {
        public int ModeTextSize { get; private set; }
        public StyleKey ModeStyleKey { get; private set; }

        private DocumentProperties(int modeTextSize, StyleKey modeStyleKey)
        {
            ModeTextSize = modeTextSize;
            ModeStyleKey = modeStyleKey;
        }

        /// <summary>
        /// Produce a DocumentProperties instance aggregate for a set of ParagraphProperties.
        /// </summary>
        public static DocumentProperties From(IEnumerable<ParagraphProperties> paraProperties)
        {
            // Reuses an existing list so the sequence is enumerated only once, since it is walked
            // twice below.
            var paraList = paraProperties as List<ParagraphProperties> ?? paraProperties.ToList();

            var runGroups = paraList.SelectMany(p => p.ChildRunProperties)
                .GroupBy(r => r.TextSize)
                .ToList();
            // Runs from all paragraphs are grouped by size, and the size whose runs hold the most
            // characters wins. For example, runs of size 24 with lengths 10 and 5 beat a size-28
            // run of length 12, because 15 > 12. With no runs the size is 0.
            var modeTextSize = runGroups.Count > 0
                ? runGroups.ArgMax(g => g.Sum(r => r.TextLength)).Key
                : default(int);

            // Weighted by paragraph text length, not by paragraph count.
            var modeStyleKey = paraList
                .GroupBy(p => p.StyleKey)
                .ArgMax(g => g.Sum(p => p.TextLength))
                .Key;

            return new DocumentProperties(modeTextSize, modeStyleKey);
        }

    }
}
