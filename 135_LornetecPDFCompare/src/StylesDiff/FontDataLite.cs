/*
 * FontDataLite is an immutable font description (name, size, color, bold, italic) with value
 * equality, so two instances built from the same settings compare equal and hash alike. It can
 * therefore serve as a dictionary key, as in StyleRangeCollection.
 * FontSettingsToFontDataLiteConverter builds it, and FontSettingsToOutputConverter turns it into a
 * serializable StyleOutput.
 */
using System;
using System.Drawing;

namespace Lornetec.PDF.Compare.StylesDiff
{
    public class FontDataLite : IEquatable<FontDataLite>
    {
        public readonly string FontName;
        public readonly float Size;
        public readonly Color Color;
        public readonly bool IsBold;
        public readonly bool IsItalic;


        public FontDataLite(string fontName, float size, Color color, bool isBold, bool isItalic)
        {
            FontName = fontName;
            Size = size;
            Color = color;
            IsBold = isBold;
            IsItalic = isItalic;
        }


        public bool Equals(FontDataLite other)
        {
            // All five fields must match; float.Equals treats two NaN sizes as equal, unlike ==.
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;
            return
                (FontName == other.FontName)
                && (Size.Equals(other.Size))
                && (Color.Equals(other.Color))
                && (IsBold == other.IsBold)
                && (IsItalic == other.IsItalic);
        }
        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != this.GetType()) return false;
            return Equals((FontDataLite)obj);
        }

        public override int GetHashCode()
        {
            // Each field is folded in by multiplying by 397 and XOR-ing; unchecked lets the
            // multiplication wrap on overflow instead of throwing. A null FontName contributes 0.
            unchecked
            {
                var hashCode = (FontName != null ? FontName.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ Size.GetHashCode();
                hashCode = (hashCode * 397) ^ Color.GetHashCode();
                hashCode = (hashCode * 397) ^ IsBold.GetHashCode();
                hashCode = (hashCode * 397) ^ IsItalic.GetHashCode();
                return hashCode;
            }
        }

        public static bool operator ==(FontDataLite left, FontDataLite right)
        {
            // object.Equals returns true for two nulls and false when only one side is null;
            // otherwise it calls the overridden Equals.
            return Equals(left, right);
        }

        public static bool operator !=(FontDataLite left, FontDataLite right)
        {
            return !Equals(left, right);
        }
    }
}
