/*
 * ParagraphInformation is the serializable summary of one paragraph: its words, each with text,
 * rectangle and line index. FromTextExtractionParagraph builds it from a text-extraction Paragraph
 * by going through WordInformation. ToString returns the JSON from ToJson.
 */
using System;
using Lornetec.Utilities.NetStandard.Extensions;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Lornetec.Json;
using Lornetec.PDF.Compare.Summaries;
using Lornetec.PDF.PDFiumTextExtraction;

namespace Lornetec.PDF.Compare.Summaries
{
    [DataContract, Serializable]
    public class ParagraphInformation
    {
        [DataMember(Name = "wordCount", IsRequired = true, EmitDefaultValue = true, Order = 0)]
        public int WordCount { get; private set; }

        [DataMember(Name = "words", IsRequired = true, EmitDefaultValue = true, Order = 1)]
        public IReadOnlyList<WordInformation> Words { get; private set; }

        public ParagraphInformation(
            int wordCount,
            IEnumerable<WordInformation> words
        )
        {
            WordCount = wordCount;
            // ToList copies the words, so later changes to the source sequence are not seen.
            Words = words.ToList();
        }

        public override string ToString()
        {
            return this.ToJson().AssertNotNull();
        }

        public static ParagraphInformation FromTextExtractionParagraph(
            Paragraph textExtractionParagraph)
        {
            // Lines are flattened in order and only Word elements are kept. Each word takes its
            // line's ParagraphLineIndex, so two lines of 3 and 2 words give 5 words with indexes
            // from their own lines. ToArray runs the query once and supplies the Length used as
            // WordCount.
            var words = textExtractionParagraph
                .Lines
                .SelectMany(l => l.TextElements.OfType<Word>()
                    .Select(w => WordInformation.FromTextExtractionWord(w, l.ParagraphLineIndex)))
                .ToArray();

            return new ParagraphInformation(
                words.Length,
                words
            );
        }
    }
}
