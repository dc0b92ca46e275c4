/*
 * Value key for a picture that combines its normalised markup with an image hash. Two keys are
 * equal only when both strings match under ordinal string equality.
 */
using System;

namespace Lornetec.Docx.Compare.Codecs
{
    internal readonly struct PictKey : IEquatable<PictKey>
    {
        private readonly string _normalisedMarkup;
        private readonly string _imageHash;

        public PictKey(string normalisedMarkup, string imageHash)
        {
            _normalisedMarkup = normalisedMarkup;
            _imageHash = imageHash;
        }

        public bool Equals(PictKey other)
        {
            return _normalisedMarkup == other._normalisedMarkup && _imageHash == other._imageHash;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            if (obj is PictKey)
            {
                var other = (PictKey)obj;
                return Equals(other);
            }

            return false;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // The markup hash is multiplied by 397 before it is XOR-ed with the image hash, so
                // the two fields are not combined symmetrically; a null image hash contributes 0.
                return (_normalisedMarkup.GetHashCode() * 397) ^ (_imageHash != null ? _imageHash.GetHashCode() : 0);
            }
        }
    }
}
