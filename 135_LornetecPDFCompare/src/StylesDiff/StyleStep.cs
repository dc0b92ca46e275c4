/*
 * Pairs a character index span, From to To, with its FontSettings, and gives value equality and
 * hashing over all three.
 */
using System;
using Lornetec.PDF.PDFium;

namespace Lornetec.PDF.Compare.StylesDiff
{
    public class StyleStep : IEquatable<StyleStep>
    {
        private int _from;
        private int _to;
        private FontSettings _font;

        /// <summary>
        /// Only the first two entries of range are read, as From and To; an array shorter than two
        /// throws IndexOutOfRangeException.
        /// </summary>
        public StyleStep(int[] range, FontSettings font)
        {
            Font = font;
            From = range[0];
            To = range[1];
        }

        public int From{
            get => _from;
            set => _from = value;
        }

        public int To{
            get => _to;
            set => _to = value;
        }

        public FontSettings Font{
            get => _font;
            set => _font = value;  
        }

        public bool Equals(StyleStep other)
        {
            if (ReferenceEquals(null, other))
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Fonts are compared through object.Equals, so two null fonts match; otherwise
            // FontSettings' own Equals decides.
            return _from == other._from && _to == other._to && Equals(_font, other._font);
        }

        public override bool Equals(object? obj)
        {
            if (obj is null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            if (obj.GetType() != this.GetType())
            {
                return false;
            }

            return Equals((StyleStep) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // All three fields are settable, so a step must not be changed while it is held in
                // a hash-based set or used as a dictionary key, or it can no longer be found.
                var hashCode = _from;
                hashCode = (hashCode * 397) ^ _to;
                hashCode = (hashCode * 397) ^ (_font != null ? _font.GetHashCode() : 0);
                return hashCode;
            }
        }

        public static bool operator ==(StyleStep left, StyleStep right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(StyleStep left, StyleStep right)
        {
            return !Equals(left, right);
        }
    }
}
