/*
 * Font helpers over fragments' text characters: one returns the size of the most counted font id
 * and size pair across fragments, the other picks a fragment's dominant font settings.
 */
using System.Collections.Generic;
using System.Linq;

using Lornetec.Utilities.NetStandard.Collections;
using Lornetec.PDF.PDFium;
using Lornetec.PDF.PDFiumTextExtraction.Fragments;

namespace Lornetec.PDF.PDFiumTextExtraction.Classification.HeaderFooter
{
    internal static class FragmentExtensions
    {
        public static float GetLargestFontSize(this IEnumerable<Fragment> fragments)
        {
            // Each character counts once under its pair, so frequency decides and not size: 40
            // characters at 9 and 3 at 14 yield the size taken from MostCommon's first entry.
            var fsHash = new Counter<(int, float)>();
            foreach (var tc in fragments.SelectMany(frag => frag.TextCharacters))
                fsHash[(tc.FontSettings.FontId, tc.FontSettings.FontSize)]++;

            // With no characters at all, -1 is returned as a value below any real size.
            if (!fsHash.Any())
                return -1;

            var maxFontSize = fsHash.MostCommon().First();
            return maxFontSize.Key.Item2;
        }
        
        public static FontSettings GetCommonFontSettings(this Fragment fragment)
        {
            // Needs at least one character; when all share one font id, the first character's
            // settings are returned without counting.
            var commonFont = fragment.TextCharacters[0].FontSettings;
            if (fragment.TextCharacters.All(tc => tc.FontSettings.FontId == commonFont.FontId))
                return commonFont;
            
            var mostCommonFont = new Counter<int>(fragment.TextCharacters.Select(tc => tc.FontSettings.FontId));
            var mostCommonFontId = mostCommonFont.MostCommon().First().Key;

            // Returns the settings of the first character with the winning id, so its size comes
            // from that character alone.
            return fragment.TextCharacters.First(tc => tc.FontSettings.FontId == mostCommonFontId).FontSettings;
        }
    }
}
