/*
 * Copies FontSettings into a FontDataLite: a missing Descriptor gives a null font name, and unset
 * bold or italic flags become false.
 */
using Lornetec.PDF.Compare.StylesDiff;
using Lornetec.PDF.PDFium;

namespace Lornetec.PDF.Compare.StylesDiff
{
    public static class FontSettingsToFontDataLiteConverter
    {
        public static FontDataLite Convert(FontSettings input)
        {
            return new FontDataLite(
                input.Descriptor?.FontName,
                input.FontSize,
                input.Color,
                input.IsBold ?? false,
                input.IsItalic ?? false);
        }
    }
}
