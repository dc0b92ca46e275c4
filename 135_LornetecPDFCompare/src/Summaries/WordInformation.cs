/*
 * WordInformation is the serializable form of one extracted word: its text, its rectangle and the
 * index of its line. ParagraphInformation creates these through FromTextExtractionWord. DataMember
 * Order fixes the serialized order as text, rectangle, lineIndex.
 */
using System;
using Lornetec.Utilities.NetStandard.Extensions;
using System.Runtime.Serialization;
using Lornetec.Json;
using Lornetec.PDF.Compare.Changes;
using Lornetec.PDF.Compare.Summaries;
using Lornetec.PDF.PDFiumTextExtraction;

namespace Lornetec.PDF.Compare.Summaries
{
    [DataContract, Serializable]
    public class WordInformation
    {
        [DataMember(Name = "text", IsRequired = true, EmitDefaultValue = true, Order = 0)]
        public string Text { get; private set; }

        [DataMember(Name = "rectangle", IsRequired = true, EmitDefaultValue = true, Order = 1)]
        public RectangleInformation Rectangle { get; private set; }

        [DataMember(Name = "lineIndex", IsRequired = true, EmitDefaultValue = true, Order = 2)]
        public int LineIndex { get; private set; }

        public WordInformation(string text, RectangleInformation rectangle, int lineIndex)
        {
            Text = text;
            Rectangle = rectangle;
            LineIndex = lineIndex;
        }

        public override string ToString()
        {
            return this.ToJson().AssertNotNull();
        }

        /// <summary>
        /// The rectangle comes from the word's unrotated highlight region through
        /// RectangleInformation.From. The line index is not read from the word; the caller supplies
        /// it.
        /// </summary>
        public static WordInformation FromTextExtractionWord(Word textExtractionWord, int lineIndex)
        {
            return new WordInformation(
                textExtractionWord.Text,
                RectangleInformation.From(textExtractionWord.HighlightRegion.UnrotatedRectangle),
                lineIndex
            );
        }
    }
}
