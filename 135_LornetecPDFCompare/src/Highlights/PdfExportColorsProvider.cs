/*
 * Resolves colors for highlight kinds and annotation edit types. A hex string from the custom
 * Colors is used when one is set; otherwise a value from the default palette is used. Highlight
 * colors are wrapped in fill settings with the winding fill mode.
 */
using System;
using System.Drawing;
using Lornetec.PDF.Common.Drawing;
using Lornetec.PDF.Common.Exports;


namespace Lornetec.PDF.Compare.Highlights
{
    public class PdfExportColorsProvider
    {
        /// <summary>
        /// May be null, in which case every lookup falls back to the palette.
        /// </summary>
        private readonly Colors _customColors;

        public PdfExportColorsProvider(Colors customColors)
        {
            _customColors = customColors;
        }

        /// <summary>
        /// Replace kinds fall back to the same defaults as plain Delete and Insert, and both move
        /// kinds share a single default; custom colors can still set each kind separately. Any
        /// other kind throws ArgumentException.
        /// </summary>
        public FillSettings ResolveHighlightsColor(ExportHighlightKind kind)
        {
            switch (kind)
            {
                case ExportHighlightKind.Delete:
                    return FillSettings(PickValue(() => _customColors?.Delete,
                        () => PdfExportDefaultColorPalette.DeleteHighlightColor));
                case ExportHighlightKind.Insert:
                    return FillSettings(PickValue(() => _customColors?.Insert,
                        () => PdfExportDefaultColorPalette.InsertHighlightColor));
                case ExportHighlightKind.ReplaceDelete:
                    return FillSettings(PickValue(() => _customColors?.ReplaceDelete,
                        () => PdfExportDefaultColorPalette.DeleteHighlightColor));
                case ExportHighlightKind.ReplaceInsert:
                    return FillSettings(PickValue(() => _customColors?.ReplaceInsert,
                        () => PdfExportDefaultColorPalette.InsertHighlightColor));
                case ExportHighlightKind.MoveFrom:
                    return FillSettings(PickValue(() => _customColors?.MoveFrom,
                        () => PdfExportDefaultColorPalette.MoveHighlightColor));
                case ExportHighlightKind.MoveTo:
                    return FillSettings(PickValue(() => _customColors?.MoveTo,
                        () => PdfExportDefaultColorPalette.MoveHighlightColor));
                default:
                    throw new ArgumentException("Unsupported change type");
            }
        }

        /// <summary>
        /// The custom MoveFrom and MoveTo strings color the Move and MoveTarget annotations, but
        /// their defaults come from annotation-specific palette entries rather than the highlight
        /// ones.
        /// </summary>
        public Color ResolveAnnotationsColor(MoveCapableEditType editType)
        {
            switch (editType)
            {
                case MoveCapableEditType.Delete:
                    return PickValue(() => _customColors?.Delete,
                        () => PdfExportDefaultColorPalette.DeletionMarkColor);
                case MoveCapableEditType.Insert:
                    return PickValue(() => _customColors?.Insert,
                        () => PdfExportDefaultColorPalette.UnderlineColor);
                case MoveCapableEditType.Move:
                    return PickValue(() => _customColors?.MoveFrom,
                        () => PdfExportDefaultColorPalette.MoveDeletionMarkColor);
                case MoveCapableEditType.MoveTarget:
                    return PickValue(() => _customColors?.MoveTo,
                        () => PdfExportDefaultColorPalette.MoveUnderlineColor);
                default:
                    throw new ArgumentException("Unsupported change type");
            }
        }

        private static FillSettings FillSettings(Color c) => new FillSettings(c, FillMode.Winding);

        /// <summary>
        /// The custom-color getter is called twice: once to test it for null and once to parse it.
        /// </summary>
        private Color PickValue(Func<string> f, Func<Color> defaultColor) =>
            ShouldPickCustomColor(f) ? ParseHex(f()) : defaultColor();

        private bool ShouldPickCustomColor(Func<string> f) => _customColors != null && f() != null;

        /// <summary>
        /// Accepts "#RRGGBB" or "#RRGGBBAA" and throws ArgumentException for any other length or a
        /// missing '#'. For example, "#FF8000" gives R=255, G=128, B=0 with full alpha, and
        /// "#FF800080" adds alpha 128. The alpha is read last in the string but passed first to
        /// FromArgb.
        /// </summary>
        private static Color ParseHex(string colorHex)
        {
            if (colorHex[0] != '#')
            {
                throw new ArgumentException("Invalid color format - we expect it to be #RRGGBBAA or #RRGGBB");
            }
            bool withoutAlpha = colorHex.Length == 7;
            bool withAlpha = colorHex.Length == 9;
            if (!withoutAlpha && !withAlpha)
            {
                throw new ArgumentException("Invalid color format - we expect it to be #RRGGBBAA or #RRGGBB");
            }

            string hexR = colorHex.Substring(1, 2);
            string hexG = colorHex.Substring(3, 2);
            string hexB = colorHex.Substring(5, 2);

            if (withoutAlpha)
            {
                return Color.FromArgb(
                    FromHex(hexR),
                    FromHex(hexG),
                    FromHex(hexB));
            }

            string hexA = colorHex.Substring(7, 2);
            return Color.FromArgb(
                FromHex(hexA),
                FromHex(hexR),
                FromHex(hexG),
                FromHex(hexB));
        }

        /// <summary>
        /// Non-hex characters make Convert.ToInt32 throw FormatException; two hex digits always
        /// yield a value from 0 to 255.
        /// </summary>
        private static int FromHex(string text) => Convert.ToInt32(text, 16);
    }
}
