/*
 * Groups paragraphs by a coarse formatting signature for heading detection. Bold, italic,
 * underline and caps are each true only when the paragraph's matching proportion is above three
 * quarters. The mode text size and the alignment are passed through unchanged. Equality and
 * hashing use only these six derived values, so paragraphs with different run mixes can share one
 * key. HasLessEmphasisThan and HasMoreEmphasisThan rank two keys by size first and then by bold,
 * underline and caps.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;
using System.Globalization;

namespace Lornetec.Docx.Processor.HeadingDetection
{
    [Serializable]
    [DataContract]
    internal class StyleKey : IEquatable<StyleKey>
    {
        /// <summary>
        /// Every public value is computed from this object each time it is read, so any later
        /// change to it changes the key's equality and hash.
        /// </summary>
        private readonly ParagraphProperties _paragraphProperties;

        /// <summary>
        /// The test is strictly greater than 0.75. A proportion of 0.8 gives true, but exactly 0.75
        /// gives false.
        /// </summary>
        [DataMember]
        public bool IsBold => _paragraphProperties.ProportionBold > 0.75; // 3/4 have to be true

        [DataMember]
        public bool IsItalic => _paragraphProperties.ProportionItalic > 0.75;

        [DataMember]
        public bool IsUnderlined => _paragraphProperties.ProportionUnderlined > 0.75;

        [DataMember]
        public bool IsCaps => _paragraphProperties.ProportionCaps > 0.75;

        [DataMember]
        public int TextSize => _paragraphProperties.ModeTextSize;

        [DataMember]
        public string Justification => _paragraphProperties.Alignment;

        public StyleKey(ParagraphProperties paragraphProperties)
        {
            _paragraphProperties = paragraphProperties;
        }

        /// <summary>
        /// A smaller size always means less emphasis and a larger size never does. When sizes are
        /// equal, this key has less emphasis only if none of bold, underline or caps is higher here
        /// and at least one is lower. Italic is ignored.
        /// </summary>
        public bool HasLessEmphasisThan(StyleKey other)
        {
            if (TextSize < other.TextSize)
            {
                return true;
            }

            if (TextSize > other.TextSize)
            {
                return false;
            }

            var cmp = this.IsBold.CompareTo(other.IsBold);
            var cmpUnderline = this.IsUnderlined.CompareTo(other.IsUnderlined);
            var cmpCaps = this.IsCaps.CompareTo(other.IsCaps);

            // Mixed cases give false both ways: at equal size, a key that is bold but not caps,
            // set against one that is caps but not bold, is neither less nor more emphasised.
            if (cmp > 0 || cmpUnderline > 0 || cmpCaps > 0)
                return false;
            return cmp < 0 || cmpUnderline < 0 || cmpCaps < 0;
        }

        /// <summary>
        /// This mirrors HasLessEmphasisThan with the directions swapped. Two keys that are equal in
        /// size, bold, underline and caps give false from both methods.
        /// </summary>
        public bool HasMoreEmphasisThan(StyleKey other)
        {
            if (TextSize > other.TextSize) return true;
            if (TextSize < other.TextSize) return false;

            var cmp = this.IsBold.CompareTo(other.IsBold);
            var cmpUnderline = this.IsUnderlined.CompareTo(other.IsUnderlined);
            var cmpCaps = this.IsCaps.CompareTo(other.IsCaps);

            if (cmp < 0 || cmpUnderline < 0 || cmpCaps < 0)
                return false;
            return cmp > 0 || cmpUnderline > 0 || cmpCaps > 0;
        }

        /// <summary>
        /// Used for debug purposes.
        /// </summary>
        public override string ToString()
        {
            // A 12-point bold paragraph with no alignment gives
            // "12_Bold_NotItalic_NotUnderlined_NotCaps_None".
            var properties = new List<string>()
            {
                TextSize.ToString(CultureInfo.InvariantCulture),
                IsBold ? "Bold" : "NotBold",
                IsItalic ? "Italic" : "NotItalic",
                IsUnderlined ? "Underlined" : "NotUnderlined",
                IsCaps ? "Caps" : "NotCaps",
                Justification?.ToUpper(CultureInfo.InvariantCulture) ?? "None",
            };

            return string.Join("_", properties);
        }

        public bool Equals(StyleKey other)
        {
            if (other is null)
                return false;
            if (ReferenceEquals(this, other))
                return true;
            // Italic takes part in equality even though the emphasis comparisons ignore it. So two
            // keys can be unequal while neither has more emphasis than the other.
            return Justification == other.Justification
                && IsBold == other.IsBold
                && IsItalic == other.IsItalic
                && IsUnderlined == other.IsUnderlined
                && IsCaps == other.IsCaps
                && TextSize == other.TextSize;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            return obj.GetType() == GetType() && Equals((StyleKey)obj);
        }

        public override int GetHashCode()
        {
            // The hash combines the same six values that Equals compares, using the
            // multiply-by-397-and-XOR pattern. A null Justification adds 0, which keeps the hash
            // consistent with Equals.
            var hashCode = Justification?.GetHashCode() ?? 0;
            hashCode = (hashCode * 397) ^ IsBold.GetHashCode();
            hashCode = (hashCode * 397) ^ IsItalic.GetHashCode();
            hashCode = (hashCode * 397) ^ IsUnderlined.GetHashCode();
            hashCode = (hashCode * 397) ^ IsCaps.GetHashCode();
            hashCode = (hashCode * 397) ^ TextSize;
            return hashCode;
        }

        public static bool operator ==(StyleKey left, StyleKey right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(StyleKey left, StyleKey right)
        {
            return !Equals(left, right);
        }
    }
}
