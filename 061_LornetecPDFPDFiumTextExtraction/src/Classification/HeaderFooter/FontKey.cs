/*
 * Reduces a font's family name, face name and size to a normalised key and compares keys loosely.
 * Equality means either family name starts the other and the sizes lie within a relative
 * tolerance. A stricter test needs the same face name and almost the same size. Keys can only be
 * made through FromFontSettings, which normalises the names before storing them.
 */
using System;
using System.Linq;
using Lornetec.PDF.PDFium;
using Lornetec.Utilities.NetStandard.Extensions;
using StringExtensions = Lornetec.Utilities.NetStandard.Extensions.StringExtensions;

namespace Lornetec.PDF.PDFiumTextExtraction.Classification.HeaderFooter
{
    public class FontKey : IEquatable<FontKey>
    {
        private readonly string _familyName;
        private readonly string _fontName;
        private readonly float _fontSize;
        
        public string FamilyName => _familyName;
        public string FontName => _fontName;
        public float FontSize => _fontSize;

        private FontKey(FontSettings fontSettings)
        {
            // Missing names fall back to "Untitled", which normalises to "untitled", so all
            // unnamed fonts match one another on name.
            _familyName = PreprocessFontString(fontSettings.FamilyName ?? "Untitled");
            _fontName = PreprocessFontString(fontSettings.FontName ?? "Untitled");
            _fontSize = fontSettings.FontSize;
        }
        
        public static FontKey FromFontSettings(FontSettings fontSettings)
        {
            return new FontKey(fontSettings);
        }

        public bool IsApproximatelyEqualTo(FontKey other)
        {
            // Face names must be equal after normalisation and sizes closer than 0.1, so 10 and
            // 10.05 match but 10 and 10.2 do not.
            return FontName == other.FontName && Math.Abs(FontSize - other.FontSize) < 0.1;
        }

        public static bool IsApproximatelyEqualTo(FontKey fontKey0, FontKey fontKey1)
        {
            return fontKey0.IsApproximatelyEqualTo(fontKey1);
        }

        public bool IsSimilarTo(FontKey other)
        {
            // Tolerance is the larger of 1 and a tenth of the smaller size: 12 and 12.9 match
            // (limit 1.2), 20 and 21.5 match (limit 2), 8 and 9.5 do not (limit 1).
            return 
                (FamilyName.StartsWithMatchingCase(other.FamilyName)
                 || other.FamilyName.StartsWithMatchingCase(FamilyName))
                && Math.Abs(FontSize - other.FontSize) <= Math.Max(1.0, 0.1 * Math.Min(FontSize, other.FontSize));
        }

        public static bool IsSimilarTo(FontKey fontKey0, FontKey fontKey1)
        {
            return fontKey0.IsSimilarTo(fontKey1);
        }

        private static string PreprocessFontString(string str)
        {
            // Example: "Arial-BoldMT" lowers to "arial-boldmt" and strips to "arialboldmt"; with
            // 11 of 12 characters kept, the stripped form is used.
            var strLwr = StringExtensions.ToLowerInvariantQuiet(str);
            var strLwrAlNum = strLwr.Where(char.IsLetterOrDigit).StringConcat();
            
            // For some fonts, we might not be able to read characters correctly - in that case, use the lowercased
            // name rather than the alphanumeric version
            return strLwrAlNum.Length < 0.5 * strLwr.Length ? strLwr : strLwrAlNum;
        }

        public bool Equals(FontKey? other)
        {
            if (other == null)
                return false;
            
            if (ReferenceEquals(this, other))
                return true;

            // Because every key hashes alike, a HashSet<FontKey> treats a new key as present when
            // it is similar to any stored key.
            return this.IsSimilarTo(other);
        }

        public override bool Equals(object? obj)
        {
            if (obj == null)
                return false;
            
            if (ReferenceEquals(this, obj))
                return true;
            
            // Requires the exact same runtime type, so a subclass instance never equals a plain
            // FontKey.
            return obj.GetType() == GetType() && Equals((FontKey)obj);
        }

        public override int GetHashCode()
        {
            // Equality is the loose similarity test (prefix family names, tolerant sizes), so no
            // field can be hashed without separating keys that compare equal; all keys share one hash.
            return 0;
        }
    }
}
