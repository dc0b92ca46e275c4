using System;
using System.Drawing;
using Lornetec.Utilities.NetStandard.Diagnostics;

namespace Lornetec.PDF.PDFium
{
    [Serializable]
    public class FontSettings : IEquatable<FontSettings>
    {
        /// <summary>
        /// Shared instance with no descriptor; font details read as null and FontId as -1.
        /// </summary>
        public static readonly FontSettings Empty = new FontSettings(null, 1, 1, Color.Black);

        public FontSettings(PDFiumDocument.FontDescriptor fontDescriptor, float fontSize, float verticalScaleFontSize, Color color)
        {
            // Negative sizes are rejected; zero is allowed.
            Assert.That(fontSize >= 0, "fontSize >= 0");
            Assert.That(verticalScaleFontSize >= 0, "verticalScaleFontSize >= 0");

            this._descriptor = fontDescriptor;
            this._fontSize = fontSize;
            this._verticalScaleFontSize = verticalScaleFontSize;
            this._color = color;
        }

        /// <summary>
        /// pdfium-provided font descriptor.
        /// May be null, refer to <see cref="Ascent" />, <see cref="Descent" /> and other member properties. 
        /// </summary>
        public PDFiumDocument.FontDescriptor Descriptor => _descriptor;

        private readonly PDFiumDocument.FontDescriptor _descriptor;

        /// <summary>
        /// The actual size of text, measured in points.
        /// </summary>
        // This is the actual size, this is the width of e.g. 'q'
        public float FontSize => _fontSize;

        private readonly float _fontSize;

        /// <summary>
        /// How much tall is the glyph 'e', in points. This may be used to scale up the font size and consequently make text larger in the Y-axis for visibility.
        /// </summary>
        public float VerticalScaleFontSize => _verticalScaleFontSize;

        private readonly float _verticalScaleFontSize;

        public Color Color => _color;
        private readonly Color _color;


        /// <summary>
        /// -1 stands for no descriptor, since a null Descriptor has no id.
        /// </summary>
        public int FontId => Descriptor?.FontId ?? -1;
        public string FontName => Descriptor?.FontName;
        public string FamilyName => Descriptor?.FontFamily;
        public int? Ascent => Descriptor?.Ascent;
        public int? Descent => Descriptor?.Descent;
        public bool? IsBold => Descriptor?.IsBold;
        public bool? IsItalic => Descriptor?.IsItalic;
        public bool? IsEmbedded => Descriptor?.IsEmbedded;
        public bool? IsStandard => Descriptor?.IsStandard;

        public bool Equals(FontSettings other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;

            // Vertical scale size is not compared, so two settings differing only there are equal.
            // Colors compare by ARGB value, so a named color equals the same unnamed ARGB.
            return
                Descriptor == other.Descriptor &&
                FontSize.Equals(other.FontSize) &&
                Color.ToArgb() == other.Color.ToArgb();
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;

            return obj.GetType() == GetType() && Equals((FontSettings) obj);
        }

        public override int GetHashCode()
        {
            // Hashes use FontId instead of the descriptor itself; equal settings share a
            // descriptor, so they hash the same.
            return (((Descriptor?.FontId ?? 0)*397) ^
                   FontSize.GetHashCode())*397 ^
                   Color.ToArgb();
        }

        public static bool operator ==(FontSettings left, FontSettings right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(FontSettings left, FontSettings right)
        {
            return !Equals(left, right);
        }
    }
}
