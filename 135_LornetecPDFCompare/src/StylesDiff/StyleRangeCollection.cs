/*
 * StyleRangeCollection bundles four related structures: StyleRange objects keyed by font, an array
 * of fonts, a map from font to integer, and an array of character strings. The constructor keeps
 * the given references without copying or checking them. Each property returns the same instance,
 * so any change made through a property is seen by every holder.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using Lornetec.Collections;
using Lornetec.PDF.Compare.StylesDiff;
using Lornetec.PDF.Compare.Summaries;
using Lornetec.PDF.PDFiumTextExtraction;


namespace Lornetec.PDF.Compare.StylesDiff
{
    internal sealed class StyleRangeCollection
    {
        /// <summary>
        /// Keys rely on FontDataLite value equality, so equal font data always finds the same
        /// entry.
        /// </summary>
        private readonly Dictionary<FontDataLite, StyleRange> _styleRanges;
        private readonly FontDataLite[] _fonts;
        private readonly Dictionary<FontDataLite, int> _fontsMap;
        private readonly string[] _characters;

        public StyleRangeCollection(
            Dictionary<FontDataLite, StyleRange> styleRanges,
            FontDataLite[] fonts,
            Dictionary<FontDataLite, int> fontsMap,
            string[] characters)
        {
            _styleRanges = styleRanges;
            _fonts = fonts;
            _fontsMap = fontsMap;
            _characters = characters;
        }

        public Dictionary<FontDataLite, StyleRange> StyleRanges => _styleRanges;

        public FontDataLite[] Fonts => _fonts;

        public Dictionary<FontDataLite, int> FontsMap => _fontsMap;

        public string[] Characters => _characters;
    }
}
