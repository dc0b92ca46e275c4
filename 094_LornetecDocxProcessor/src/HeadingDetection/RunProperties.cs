/*
 * Turns one w:r run element into a flat set of heading heuristics: its text length, whether it has
 * any letters, bold, italic, underline, caps, a whole-number text size and a style name. The
 * static From method is the only way to build an instance. It reads the run's own w:t children for
 * text-based checks, and reads formatting from the effective run properties resolved by the
 * document's style cache. It returns null for runs with no text, so callers must handle a null
 * result. CheckIfUnderlined turns the underline setting into a yes or no answer.
 */
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Lornetec.Utilities.NetStandard.Extensions;

using Lornetec.Docx.Format;
using Lornetec.Docx.Format.Styles;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.Processor.HeadingDetection
{
    /// <summary>
    /// Properties of a run that may help identify whether a run is a heading or part of one. The
    /// better the properties work as heuristics, the better we will be at identifying headings.
    /// </summary>
    internal class RunProperties
    {
        public int TextLength { get; }

        public bool ContainsNoLetters { get; }

        public bool IsBold { get; }

        public bool IsItalic { get; }

        public bool IsUnderlined { get; }

        public bool IsCaps { get; }

        public int TextSize { get; }

        public string PrimaryStyleName { get; }

        private RunProperties(
            int textLength,
            int textSize,
            bool isBold,
            bool isItalic,
            bool isUnderlined,
            bool isCaps,
            bool containsNoLetters,
            string primaryStyleName)
        {
            this.TextLength = textLength;
            this.IsBold = isBold;
            this.IsItalic = isItalic;
            this.IsUnderlined = isUnderlined;
            this.IsCaps = isCaps;
            this.TextSize = textSize;
            this.ContainsNoLetters = containsNoLetters;
            this.PrimaryStyleName = primaryStyleName;
        }

        /// <summary>
        /// Counts characters across every w:t child of the run, gives up early when there are none,
        /// and then reads the style name and formatting flags. The text length and letter checks
        /// use only the run's own w:t elements, never nested or sibling runs.
        /// </summary>
        public static RunProperties From(IReadOnlyXElement run, IReadOnlyDocxDocument document)
        {
            var textLength = run
                .Elements(XNames.W.t)
                .Sum(t => t.Value.Length);

            // A run that holds only tabs, breaks or empty w:t elements sums to zero and gives null
            // rather than an object with a length of zero.
            if (textLength == 0)
            {
                return null;
            }

            // The effective properties come from the cache rather than the run's own w:rPr, so
            // inherited bold, size and similar settings are seen here, while the style name below
            // is read straight from the XML.
            var runProperties = document.MainDocxPart.EffectiveStyleDefinitionsCache.GetEffectiveRunProperties(run);

            // We are prioritising run level properties over paragraph level, because runs can have properties that work on the whole, by accepting this the resulting formatting properties will be trimmed down

            // Paragraph level style
            var paragraphStyle = run.Parent.AssertNotNull().Elements(XNames.W.pPr)
                .Elements(XNames.W.pStyle)
                .Attributes(XNames.W.val)
                .FirstOrDefault()
                ?.Value;

            // Run level style (if present)
            var runStyle = run.Elements(XNames.W.rPr)
                .Elements(XNames.W.rStyle)
                .Attributes(XNames.W.val)
                .FirstOrDefault()
                ?.Value;

            // The precedence is: the run's w:rStyle, then the parent paragraph's w:pStyle, then
            // the literal "Default". A run with neither style gets "Default".
            runStyle ??= paragraphStyle ?? "Default";

            var containsNoLetters = !run.Elements(XNames.W.t)
                .SelectMany(t => t.Value)
                .Any(char.IsLetter);

            // If the property is missing it counts as false, so an unset Bold means not bold.
            var isBold = runProperties.GetValueOrDefault<Bold>()?.IsActive ?? false;
            var isItalic = runProperties.GetValueOrDefault<Italic>()?.IsActive ?? false;
            var hasLetters = run.Elements(XNames.W.t)
                .SelectMany(t => t.Value)
                .Any(char.IsLetter);

            var hasLowercaseLetters = run.Elements(XNames.W.t)
                .SelectMany(t => t.Value)
                .Any(char.IsLower);

            // Text with letters but none of them lowercase counts as caps
            var isCaps = (hasLetters && !hasLowercaseLetters)
                         || (runProperties.GetValueOrDefault<Caps>()?.IsActive ?? false)
                         || (runProperties.GetValueOrDefault<SmallCaps>()?.IsActive ?? false);

            // The w:sz value is parsed as a float with the invariant culture and then cut down to
            // an int, so "23.5" becomes 23. When no Sz is present the size falls back to 12. A
            // value that does not parse throws a FormatException.
            var textSizeString = runProperties.GetValueOrDefault<Sz>()?.Attribute(XNames.W.val)?.Value;
            var textSize = textSizeString == null ? 12 : (int) float.Parse(textSizeString, CultureInfo.InvariantCulture);
            var isUnderlined = CheckIfUnderlined(runProperties);

            return new RunProperties(
                textLength,
                textSize,
                isBold,
                isItalic,
                isUnderlined,
                isCaps,
                containsNoLetters,
                runStyle);
        }

        /// <summary>
        /// Returns false when no Underline property is present. When it is present, a w:val that is
        /// missing counts as underlined, and so do "single" or "double" in any letter case. Every
        /// other value, "none" included, counts as not underlined.
        /// </summary>
        private static bool CheckIfUnderlined(Lornetec.Docx.Format.Styles.RunProperties runProperties)
        {
            if (!runProperties.TryGet<Underline>(out var underline))
            {
                return false;
            }

            var value = (underline.Attribute(XNames.W.val)?.Value)?.ToUpperInvariant();

            return value switch
            {
                null => true,
                "SINGLE" => true,
                "DOUBLE" => true,
                _ => false
            };
        }
    }
}
