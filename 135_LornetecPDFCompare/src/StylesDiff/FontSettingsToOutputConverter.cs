/*
 * Turns a FontDataLite into a StyleOutput, rendering the color as an HTML hex string and the bold
 * and italic flags as one emphasis word string.
 */
using System.Text;
using Lornetec.PDF.Compare.StylesDiff;
using Lornetec.PDF.PDFium;

namespace Lornetec.PDF.Compare.StylesDiff
{
    public static class FontSettingsToOutputConverter
    {
        public static StyleOutput Convert(FontDataLite input)
        {
            return new StyleOutput
            {
                Color = MakeHtmlColor(input.Color),
                FontName = input.FontName,
                Size = input.Size,
                Emphasis = MakeEmphasize(input)
            };
        }

        private static string MakeHtmlColor(System.Drawing.Color c)
        {
            // Alpha is dropped and each channel is two uppercase hex digits, e.g. R=255, G=0,
            // B=128 gives "#FF0080".
            return $"#{c.R:X2}{c.G:X2}{c.B:X2}";
        }

        private static string MakeEmphasize(FontDataLite c)
        {
            var s = new StringBuilder();

            if (c.IsBold)
            {
                s.Append("bold ");
            }

            if (c.IsItalic)
            {
                s.Append("italics");
            }

            // Trim removes the trailing space left when only bold is set: bold alone gives "bold",
            // both flags give "bold italics", and neither gives an empty string.
            return s.ToString().Trim();
        }
    }
}
