/*
 * Bundles one side's style data: font ranges keyed by font, a font array with its font-to-index
 * dictionary, and a string array of styles. The constructor stores the given references as they
 * are, and the properties are get-only.
 */
using System.Collections.Generic;

namespace Lornetec.PDF.Compare.StylesDiff
{
    internal class SideStylesData
    {
        public SideStylesData(
            Dictionary<FontDataLite, StyleRange> fontRanges,
            FontDataLite[] fonts,
            Dictionary<FontDataLite, int> fontsToIndices,
            string[] stylesMap) 
        {
            FontRanges = fontRanges;
            Fonts = fonts;
            FontsToIndices = fontsToIndices;
            StylesMap = stylesMap;
        }

        public Dictionary<FontDataLite, StyleRange> FontRanges { get; }
        public FontDataLite[] Fonts { get; }
        public Dictionary<FontDataLite, int> FontsToIndices { get; }
        public string[] StylesMap { get; }
    }
}
