/*
 * Finds the most frequent font among text characters. One method works over a set of fragments and
 * returns a font size; the other works within one fragment and returns its FontSettings. Both
 * tally occurrences in a Counter and take the first key that MostCommon() yields.
 */
using System.Collections.Generic;
using System.Linq;

using Lornetec.PDF.PDFium;
using Lornetec.PDF.PDFiumTextExtraction.Fragments;
using Lornetec.Utilities.NetStandard.Collections;

using static Lornetec.PDF.PDFium.PDFiumDocument;

namespace Lornetec.PDF.PDFiumTextExtraction.Classification.HeaderFooter
{
    internal static class FontAnalyser
    {
        public static float FindModeFontSize(IEnumerable<Fragment> fragments)
        {
            // The tally key is the (font id, size) pair, not the size alone. With 3 characters in
            // (A, 10), 2 in (B, 12) and 2 in (C, 12), the result is 10, even though size 12 occurs
            // 4 times.
            var fontFrequencies = new
                Counter<(int Id, float Size)>();

            var trueTextCharacters = fragments.SelectMany(frag => frag.TextCharacters);

            foreach (TextCharacter character in trueTextCharacters)
            {
                var fontKey = (FontId: character.FontSettings.FontId,
                    FontSize: character.FontSettings.FontSize);

                fontFrequencies[fontKey] += 1;
            }

            if (!fontFrequencies.Any())
            {
                // -1 means the fragments held no characters at all.
                return -1f;
            }

            (int fontId, float fontSize) = fontFrequencies.MostCommon().First().Key;
            return fontSize;
        }

        public static FontSettings GetModeFont(Fragment fragment)
        {
            // Needs at least one character, since the first one is read. When every character
            // shares that font id, it is returned without any counting.
            FontSettings fs0 = fragment.TextCharacters[0].FontSettings;
            if (fragment.TextCharacters.All(tc => tc.FontSettings.FontId == fs0.FontId))
            {
                return fs0;
            }

            var fontFrequencies = new
                Counter<int>(fragment.TextCharacters.Select(tc => tc.FontSettings.FontId));
            int modeId = fontFrequencies.MostCommon().First().Key;
            // Returns the settings of the first character with the mode id, so the size is that
            // character's own size.
            FontSettings modeFont = fragment.TextCharacters.First(tc => tc.FontSettings.FontId == modeId).FontSettings;
            return modeFont;
        }
    }
}
