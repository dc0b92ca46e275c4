/*
 * Turns labeled text elements into per-font style tables for the compare output. Each entry point
 * first flattens the elements into one character list, then BuildRanges groups character indices
 * into spans per font, and GetRanges writes those spans as text. BuildForDelete and BuildForInsert
 * fill one side only, while BuildForMatch builds both sides, diffs their style ranges and converts
 * the diff into style changes. _previousRealCharacter is shared across the flattening step, so one
 * builder must not run two builds at once.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Text;
using Lornetec.PDF.PDFium;
using Lornetec.PDF.PDFiumTextExtraction;

namespace Lornetec.PDF.Compare.StylesDiff
{
    public class StylesInfoBuilder
    {
        readonly StylesDiffToChangeOutputConverter stylesDiffToChangeOutputConverter;
        /// <summary>
        /// Last character taken from a word or character separator; phantom separator text borrows
        /// its font.
        /// </summary>
        private PDFiumDocument.TextCharacter _previousRealCharacter;

        public StylesInfoBuilder(StylesDiffToChangeOutputConverter stylesDiffToChangeOutputConverter){
            this.stylesDiffToChangeOutputConverter = stylesDiffToChangeOutputConverter;
        }
        public StylesInfo BuildForDelete(IEnumerable<LabeledTextElement> textElements)
        {
            var(fonts , ranges) = Setup(textElements);

            return new StylesInfo
            {
                StylesLeft = fonts.Select(FontSettingsToOutputConverter.Convert).ToArray(),
                StylesMapLeft = ranges
            };
        }

        public StylesInfo BuildForInsert(IEnumerable<LabeledTextElement> textElements)
        {
            var(fonts , ranges) = Setup(textElements);


            return new StylesInfo
            {
                StylesRight = fonts.Select(FontSettingsToOutputConverter.Convert).ToArray(),
                StylesMapRight = ranges
            };
        }

        /// <summary>
        /// Both lists must be non-empty, because each side's page index is read from element 0.
        /// </summary>
        public StylesInfo BuildForMatch(IReadOnlyList<LabeledTextElement> leftElements, IReadOnlyList<LabeledTextElement> rightElements)
        {
            var leftChars = GetTextCharacters(leftElements);
            var rightChars = GetTextCharacters(rightElements);

            var left = Initialize(leftChars.AsReadOnly());
            var right = Initialize(rightChars.AsReadOnly());

            //diff
            var diff = new StylesDiffBuilderCore(left.GetStyleRanges(), right.GetStyleRanges()).Build().ToArray();

            //changes
            var changes = stylesDiffToChangeOutputConverter.Build(
                diff,
                leftElements,
                rightElements,
                left.GetFontIndices(),
                right.GetFontIndices(),
                leftElements[0].Page.PageIndex,
                rightElements[0].Page.PageIndex,
                leftChars).ToArray();


            // Fonts, labels and font indices come from the same FontStyleTable for each side, so
            // style i in StylesLeft matches entry i in StylesMapLeft.
            return new StylesInfo
            {
                StylesLeft = left.GetFonts().Select(FontSettingsToOutputConverter.Convert).ToArray(),
                StylesRight = right.GetFonts().Select(FontSettingsToOutputConverter.Convert).ToArray(),
                StylesMapLeft = left.GetLabels(),
                StylesMapRight = right.GetLabels(),
                StyleChanges = changes
            };
        }

        private List<StylesTextCharacter> GetTextCharacters(IEnumerable<LabeledTextElement> c)
        { 
            // The reset keeps phantom text at the start of this side from inheriting a font left
            // over from an earlier call.
            _previousRealCharacter = null;
            // ToList is required: GetStylesTextCharacters is a lazy iterator that updates
            // _previousRealCharacter as it runs, and materializing it here does that work now, in
            // order, after the reset.
            return c.Select(x => x.TextElement).SelectMany(GetStylesTextCharacters)
                .ToList();
        }

        private static FontStyleTable Initialize(ReadOnlyCollection<StylesTextCharacter> c)
        {
            var chars = BuildRanges(c);
            // The order of these keys fixes each font's index; the font map and the range strings
            // are both built from this same array.
            var fonts = chars.Keys.ToArray();
            var fontMap = GetFontMap(fonts);
            var ranges = GetRanges(fonts, chars).ToArray();
            return new FontStyleTable(chars, fonts, fontMap, ranges);
        }

        private static Dictionary<FontDataLite, int> GetFontMap(IReadOnlyList<FontDataLite> fonts)
        {
            var fontMap = new Dictionary<FontDataLite, int>();
            for(var i = 0; i < fonts.Count; i++)
            {
                fontMap[fonts[i]] = i;
            }

            return fontMap;
        }

        private (FontDataLite[], string[]) Setup(IEnumerable<LabeledTextElement> c)
        {
            var chars = BuildRanges(GetTextCharacters(c).AsReadOnly());

            var fonts = chars.Keys.ToArray();
            var ranges = GetRanges(fonts, chars).ToArray();

            return (fonts, ranges);
        }

        private static IEnumerable<string> GetRanges(IEnumerable<FontDataLite> fonts, IReadOnlyDictionary<FontDataLite, StyleRange> ranges)
        {
            foreach (var font in fonts)
            {
                var sb = new StringBuilder();
                for (var i = 0; i < ranges[font].Ranges.Count; i++)
                {
                    var range = ranges[font].Ranges[i];
                    if (i > 0)
                    {
                        sb.Append(',');
                    }

                    // The invariant culture keeps the numbers free of locale formatting; a font
                    // with spans 0-2 and 5-7 yields "0-2,5-7".
                    sb.Append(CultureInfo.InvariantCulture, $"{range[0]}-{range[1]}");
                }

                yield return sb.ToString();
            }
        }

        private static Dictionary<FontDataLite, StyleRange> BuildRanges(IReadOnlyList<StylesTextCharacter> c)
        {
            var processingMap = new Dictionary<FontSettings, StyleRange>();
            FontSettings? previousFont = null;

            for (var i = 0; i < c.Count; i++)
            {
                // Example: characters a, b, space, c with fonts A, A, none, B. Index 0 opens A at
                // 0; index 1 changes nothing; index 2 is whitespace and inherits A; index 3 opens
                // B at 3 and closes A at 2. After the loop B is closed at 3, giving A 0-2 and B
                // 3-3.
                var currentFont = GetCurrentFontSettings(previousFont, c[i], i, c);
                if (currentFont == null)
                {
                    continue;
                }

                if (!processingMap.TryGetValue(currentFont, out var fontRange))
                {
                    processingMap.Add(currentFont, new StyleRange(currentFont));
                    processingMap[currentFont].Open(i);
                    if (previousFont != null)
                    {
                        processingMap[previousFont].Close(i - 1);
                    }
                }
                else if (previousFont != null && currentFont != previousFont)
                {
                    // A font seen before gets a new span rather than a new entry: the current run
                    // closes one index back, and the existing range opens again at i.
                    processingMap[previousFont].Close(i - 1);
                    fontRange.Open(i);
                }

                previousFont = currentFont;
            }

            if (previousFont != null)
            {
                processingMap[previousFont].Close(c.Count - 1);
            }

            // If two FontSettings convert to equal FontDataLite values, ToDictionary throws on the
            // duplicate key.
            return processingMap.ToDictionary(kvp => FontSettingsToFontDataLiteConverter.Convert(kvp.Key), kvp => kvp.Value);
        }

        private static FontSettings GetCurrentFontSettings(FontSettings previousFont, StylesTextCharacter styleTextCharacter, int index, IReadOnlyList<StylesTextCharacter> chars)
        {

            // Whitespace and characters without a font name take the surrounding style, so they do
            // not split a run.
            if (styleTextCharacter.IsWhitespace() || styleTextCharacter.FontSettings?.FontName == null)
            {
                if (previousFont != null)
                {
                    return previousFont;
                }

                // With no previous font, as at the start, the next character's font is used as it
                // is, even if that is also blank or null.
                if (index + 1 < chars.Count)
                {
                    return chars[index + 1].FontSettings;
                }
            }

            return styleTextCharacter.FontSettings;
        }
        private IEnumerable<StylesTextCharacter> GetStylesTextCharacters(TextElement te)
        {
            // TextElement kinds other than these three yield no characters.
            if (te is Word word)
            {
                foreach (var character in word.Characters)
                {
                    _previousRealCharacter = character;
                    yield return new StylesTextCharacter(character.Character, character.FontSettings);
                }
            }
            else if (te is SeparatorFromCharacter separatorFromCharacter)
            {
                var character = separatorFromCharacter.TextCharacter;
                _previousRealCharacter = character;
                yield return new StylesTextCharacter(character.Character, character.FontSettings);
            }
            else if(te is SeparatorFromPhantomText separatorFromPhantomText)
            {
                var text = separatorFromPhantomText.Text;
                // Each phantom character takes the font of the last real character, or null if
                // none has come yet, and does not update _previousRealCharacter.
                foreach (var c in text)
                {
                    yield return new StylesTextCharacter(c, _previousRealCharacter?.FontSettings);
                }
            }
        }
    }
}
