/*
 * StyleOutput is the serializable form of a font style: a hex color, font name, emphasis text and
 * size. FontSettingsToOutputConverter builds it from a FontDataLite. Equality covers all four
 * properties, so identical styles compare equal and can be found in hashed collections.
 */
using System;
using System.Runtime.Serialization;

namespace Lornetec.PDF.Compare.StylesDiff
{
    [DataContract, Serializable]
    public class StyleOutput : IEquatable<StyleOutput>
    {
        [DataMember(Name = "color")]
        public string Color { get; set; }

        [DataMember(Name = "font")]
        public string FontName { get; set; }

        [DataMember(Name = "emphasis")]
        public string Emphasis { get; set; }

        [DataMember(Name = "size")]
        public float Size { get; set; }

        public bool Equals(StyleOutput other)
        {
            // Strings are compared by value with ==, and Size goes through float.Equals, so NaN
            // matches NaN.
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;
            return
                Color == other.Color
                && FontName == other.FontName
                && Emphasis == other.Emphasis
                && Size.Equals(other.Size);
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((StyleOutput)obj);
        }

        public override int GetHashCode()
        {
            // Null strings hash as 0; overflow in the 397-multiply chain wraps because of
            // unchecked.
            unchecked
            {
                // The hash is built from properties with public setters, so an instance must not
                // be changed while it is stored as a key in a hashed collection.
                var hashCode = (Color != null ? Color.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (FontName != null ? FontName.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Emphasis != null ? Emphasis.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ Size.GetHashCode();
                return hashCode;
            }
        }

        public static bool operator ==(StyleOutput left, StyleOutput right)
        {
            // A null on both sides compares equal; a null on only one side compares unequal.
            return Equals(left, right);
        }

        public static bool operator !=(StyleOutput left, StyleOutput right)
        {
            return !Equals(left, right);
        }
    }
}
