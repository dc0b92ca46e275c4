/*
 * ToMarkupScheme reads each change kind's text style and asks ToPaletteKey for a key, falling back
 * to fixed defaults when none comes back. ToPaletteKey maps near-grey colours to Grey or to
 * nothing depending on brightness. Every other colour goes to the candidate whose hue lies closest
 * around the colour wheel.
 */
using ElraVan.WebHost;
using ElraVan.WebHost.ComparisonViewer;
using Lornetec.Docx.Common.Settings;

using System;
using System.Drawing;
using System.Linq;

namespace Lornetec.CompareTool.CompareSelector
{
    // Translates the redline settings' colour choices into viewer markup styling:
    // each change kind gets the palette key nearest to its chosen colour.
    public static class RedlineSideBySideColors
    {
        public static SideBySideMarkupScheme ToMarkupScheme(RedlineSettings redline)
        {
            var deletion = PaletteKeyOf(redline.TextDeletion) ?? ESideBySideColorPaletteKey.Red;
            var insertion = PaletteKeyOf(redline.TextInsertion) ?? ESideBySideColorPaletteKey.Green;

            // Replacement halves and modifications reuse the deletion and insertion keys, so they
            // always match plain deletes and inserts.
            return new SideBySideMarkupScheme
            {
                Delete = deletion,
                ReplaceDelete = deletion,
                Insert = insertion,
                ReplaceInsert = insertion,
                Modify = insertion,
                MoveFrom = PaletteKeyOf(redline.TextMoveFrom) ?? ESideBySideColorPaletteKey.Blue,
                MoveTo = PaletteKeyOf(redline.TextMoveTo) ?? ESideBySideColorPaletteKey.Blue,
                Match = ESideBySideColorPaletteKey.Grey,
                Ignore = ESideBySideColorPaletteKey.Grey,
            };
        }

        // The text colour decides the key, the highlight colour is the fallback;
        // with neither set the caller's default applies.
        private static ESideBySideColorPaletteKey? PaletteKeyOf(RedlineTextStyle style)
        {
            return ToPaletteKey(style.TextColor) ?? ToPaletteKey(style.HighlightColour);
        }

        public static ESideBySideColorPaletteKey? ToPaletteKey(Color? color)
        {
            // A null or fully transparent colour carries no choice and gives null.
            if (color is not { A: > 0 } set)
            {
                return null;
            }

            if (IsNeutral(set))
            {
                var brightness = set.GetBrightness();
                // GetBrightness is (max + min) / 2 on a 0 to 1 scale: (100, 110, 120) gives about
                // 0.43, so Grey. Pure black or pure white gives null, which passes the decision to
                // the next fallback.
                return brightness is > 0.15f and < 0.85f ? ESideBySideColorPaletteKey.Grey : null;
            }

            var hue = set.GetHue();
            // OrderBy is stable, so on equal distance the earlier candidate wins; Purple appears
            // twice, giving it two hue targets.
            return Candidates.OrderBy(candidate => HueDistance(hue, candidate.Colour.GetHue())).First().Key;
        }

        private static bool IsNeutral(Color color)
        {
            var max = Math.Max(color.R, Math.Max(color.G, color.B));
            var min = Math.Min(color.R, Math.Min(color.G, color.B));
            // For example (200, 180, 190) spans 20 and counts as neutral, while any span of 32 or
            // more does not.
            return max - min < 32;
        }

        private static float HueDistance(float a, float b)
        {
            var difference = Math.Abs(a - b) % 360f;
            // Distance wraps around the wheel: hues 350 and 10 are 20 apart, not 340.
            return Math.Min(difference, 360f - difference);
        }

        // Each kind's palette colour contributes its hue as a candidate target.
        private static readonly (ESideBySideColorPaletteKey Key, Color Colour)[] Candidates =
        {
            (ESideBySideColorPaletteKey.Red, TextColorPalette.DarkRed.ToColor()),
            (ESideBySideColorPaletteKey.Purple, TextColorPalette.PastelIndigo.ToColor()),
            (ESideBySideColorPaletteKey.Blue, TextColorPalette.Blue.ToColor()),
            (ESideBySideColorPaletteKey.Green, TextColorPalette.Green.ToColor()),
            (ESideBySideColorPaletteKey.Purple, TextColorPalette.Violet.ToColor()),
        };
    }
}
