using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Model.Content;
using Lornetec.Docx.Model.Styles.Properties;
using Lornetec.Docx.Model.Styles.PropertyContainers;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Docx.ChangeList.DeparturesTable
{
    /// <summary>
    /// Helpers for working with structures from the `Lornetec.Docx.Model` library.
    /// </summary>
    internal static class DocxModelExtensions
    {
        public static Paragraph WithIndent(this Paragraph paragraph, int tabCount = 1, bool firstLineHanging = false)
        {
            const int oneTabSize = 709;
            var hangingIndent = 0;
            if(firstLineHanging)
            {
                // A negative hanging value is passed when firstLineHanging is set; otherwise
                // hanging is zero.
                hangingIndent = -oneTabSize;
            }

            // Left indent grows linearly: two tabs give 1418.
            var indentSize = tabCount * oneTabSize;

            return paragraph
                .SetStyle(paragraph.Style.WithProperty(new Indent(left: indentSize, hanging: hangingIndent)));
        }

        /// <summary>
        /// Return an approximately truncated version of the provided text,
        /// adding an ellipsis if truncation occurs.
        /// </summary>
        /// <param name="text">The text to truncate.</param>
        /// <param name="maxWords">The maximum number of words to include.
        /// Attempts to include additional words if doing so will avoid having the
        /// ellipsis appear on its own line.</param>
        /// <returns>Truncated text ending with an ellipsis, or the original text if it is short enough.</returns>
        public static IEnumerable<Text> TruncateWords(this IList<Text> text, int maxWords = 6)
        {
            const string ellipsis = "[...]";
            var truncated = new List<Text>();
            var wordCount = 0;
            var fullText = text.Select(t => t.Value).StringConcat();
            // Text of at most maxWords + 1 words is returned whole, so the ellipsis never stands
            // in for a single word; with the default 6, a 7-word text is kept as is.
            if (fullText.CountWords() <= maxWords + 1)
            {
                return text;
            }

            foreach (var part in text)
            {
                var wordsInPart = part.Value.CountWords();
                wordCount += wordsInPart;
                if (wordCount <= maxWords)
                {
                    truncated.Add(part);
                }
                else
                {
                    // Words this part may still add: with maxWords 6 and 4 words before it, a
                    // 5-word part contributes 2 and the rest is cut.
                    var wordsLeftToInclude = maxWords - (wordCount - wordsInPart);
                    // Splitting on null separators breaks on any whitespace, so runs of spaces
                    // inside the part collapse to single spaces.
                    var trimmedValue = part.Value
                        .Split((char[])null, StringSplitOptions.RemoveEmptyEntries)
                        .Take(wordsLeftToInclude)
                        .StringJoin(" ");
                    var truncatedPart = Text.Create($"{trimmedValue}{ellipsis}");
                    // When no words fit from this part, the ellipsis is left unstyled rather than
                    // taking the part's style.
                    if (!string.IsNullOrWhiteSpace(trimmedValue))
                    {
                        truncatedPart = truncatedPart.SetStyle(part.Style);
                    }

                    truncated.Add(truncatedPart);
                    break;
                }
            }

            return truncated;
        }
    }
}
