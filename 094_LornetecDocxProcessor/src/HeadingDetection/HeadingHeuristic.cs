/*
 * Decides whether one paragraph looks like a heading by weighing its emphasis, style name,
 * alignment and length against the document's dominant style and text size. The checks form an
 * ordered cascade, and the first branch that applies decides the result.
 */
using System.Linq;

namespace Lornetec.Docx.Processor.HeadingDetection
{
    /// <summary>
    /// Collection of methods for predicting whether the given paragraph
    /// is heading or not.
    /// </summary>
    internal static class HeadingHeuristic
    {
        private static readonly string[] HeadingStyleNames = new string[] { "Heading", "Title" };
        private static readonly string[] HeadingAlignments = new string[] { "center" };

        /// <summary>
        /// Predicts whether the given paragraph is a heading or not by
        /// comparing it to the document properties.
        /// </summary>
        public static bool IsHeader(ParagraphProperties paraProperties, DocumentProperties docProperties)
        {
            var hasBold = paraProperties.StyleKey.IsBold;
            var hasCaps = paraProperties.StyleKey.IsCaps;
            var hasItalic = paraProperties.StyleKey.IsItalic;
            var hasUnderlined = paraProperties.StyleKey.IsUnderlined;
            var hasEmphasis = hasCaps || hasItalic || hasUnderlined;

            var isMathParagraph = paraProperties.IsMathParagraph;
            var hasListNumbering = paraProperties.HasListNumbering;
            var moreEmphasis = paraProperties.HasMoreEmphasisThanNextPara;
            var isNewFormat = paraProperties.StyleKeyChanged;
            var hasModeStyle = paraProperties.StyleKey == docProperties.ModeStyleKey;

            var hasHeadingStyle = HeadingStyleNames
                .Any(s => paraProperties.PrimaryStyle.Contains(s, System.StringComparison.InvariantCultureIgnoreCase));
            var hasCenterAlignment = HeadingAlignments
                .Any(s => paraProperties.Alignment?.Contains(s, System.StringComparison.InvariantCultureIgnoreCase) ?? false);

            // The length limits of 69 and 124 characters split paragraphs into short, long and
            // very long.
            var isEmpty = paraProperties.TextLength == 0;
            var isLong = paraProperties.TextLength > 69;
            var isVeryLong = paraProperties.TextLength > 124;
            var hasNoLetters = paraProperties.ContainsNoLetters;
            var hasSmallerText = paraProperties.ModeTextSize < docProperties.ModeTextSize;

            // A paragraph that shares the document's dominant style key counts as body text and is
            // rejected before any emphasis is considered.
            if (isEmpty || hasNoLetters || isMathParagraph || hasModeStyle)
                return false;

            // With no extra emphasis, bold or italic, only a capitalised, centred paragraph that
            // starts a new format qualifies.
            if (!moreEmphasis && !hasBold && !hasItalic)
                return hasCaps && hasCenterAlignment && isNewFormat;

            // An italic but not bold paragraph without extra emphasis needs a style name
            // containing Heading or Title.
            if (!moreEmphasis && !hasBold)
                return hasHeadingStyle;

            // A bold paragraph without extra emphasis qualifies with caps, italic, underline, a
            // heading style or list numbering.
            if (!moreEmphasis)
                return hasEmphasis || hasHeadingStyle || hasListNumbering;

            // With extra emphasis, up to 124 characters and no heading style, a bold paragraph
            // must be at most 69 characters or centred. For example, an uncentred bold paragraph
            // of 80 characters is rejected.
            if (!isVeryLong && !hasHeadingStyle)
                return hasBold ? !isLong || hasCenterAlignment : hasCenterAlignment || hasEmphasis;

            // Heading-styled paragraphs up to 124 characters pass. Very long ones pass only if
            // their text is smaller than the document's mode size.
            return !isVeryLong || hasSmallerText;
        }
    }
}
