using System;
using System.Diagnostics.CodeAnalysis;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.PDF.PDFium
{
    /// <summary>
    /// Extensions to the <see cref="PDFiumDocument.TextCharacter"/> class for simple properties.
    /// </summary>
    public static class TextCharacterCoreExtensions
    {
        /// <summary>
        /// Tolerance for comparing float angles in radians against 0 and pi.
        /// </summary>
        private const double FLOAT_PREC = 1e-05;

        /// <summary>
        /// Checked only for Unicode characters; the set covers space, tab, carriage return, line
        /// feed and form feed.
        /// </summary>
        private const string _CharSeparators = " \t\r\n\f";

        /// <summary>
        /// Whether or not the character is a separator (space, tab, newline ...).
        /// </summary>
        public static bool IsWhitespace(this PDFiumDocument.TextCharacter ch)
        {
            // Unlike IsSeparator, this uses the full .NET whitespace definition and ignores
            // IsUnicode.
            return Char.IsWhiteSpace(ch.Character);
        }

        /// <summary>
        /// Whether or not this character is rotated relative to its container or page.
        /// </summary>
        public static bool IsRotated(this PDFiumDocument.TextCharacter ch)
        {
            return IsRotationAngle(ch.Transform.Rotation);
        }

        /// <summary>
        /// The text is upside down in the page coordinates if and only if the character is
        /// rotated by 180 degrees relative to its container. PDFium may still add a separate
        /// rotation transform to both keep a given character's vertical extent as well as its
        /// X-axis extents defined in the font's space.
        /// </summary>
        public static bool IsUpsideDown(this PDFiumDocument.TextCharacter ch)
        {
            /*This must be different from the definition of a rotation angle, since the
             * PDF Transform.Rotation property is sometimes used instead as a proxy for the
             * PDF transform Matrix; see PDFiumCharacterWrapper for more info.*/
            return Math.Abs(ch.Transform.Rotation - Math.PI) <= FLOAT_PREC;
        }
        
        /// <summary>
        /// A character is rotated relative to its container if and only if its rotation
        /// is (approximately) any angle other than zero and pi. Compare this to the separate
        /// state result accessed with the <see cref="IsUpsideDown"/> property.
        /// </summary>
        public static bool IsRotationAngle(float angle)
        {
            // Example: 0.00001 and pi count as unrotated, while pi/2 counts as rotated. A negative
            // pi or 2*pi also counts as rotated, since only 0 and pi are excluded.
            return Math.Abs(angle) > FLOAT_PREC && Math.Abs(angle - Math.PI) > FLOAT_PREC;
        }

        /// <summary>
        /// This can be one of "space", tab", and newline characters.
        /// </summary>
        [SuppressMessage("ReSharper", "ConditionIsAlwaysTrueOrFalse")]
        public static bool IsSeparator(this PDFiumDocument.TextCharacter textCharacter)
        {
            char character = textCharacter.Character;
            // Non-Unicode characters are never separators, whatever their code.
            return textCharacter.IsUnicode && character.IsAnyOf(_CharSeparators);
        }
    }
}
