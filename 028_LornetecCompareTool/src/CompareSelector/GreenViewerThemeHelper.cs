/*
 * Builds the viewer's theme overrides as a JSON string from two fixed shade maps, green and
 * neutral, keyed by shade level. GetViewerThemeOverrides picks single shades from both maps for
 * its viewer and icon sections and also embeds both maps whole. Every call builds fresh
 * dictionaries, so a caller can change what it gets back without affecting later calls.
 * GetSimpleColorCustomization stands apart: it returns a fixed side-by-side markup scheme and does
 * not read the shade maps.
 */
using ElraVan.WebHost.ComparisonViewer;
using ElraVan.WebHost;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Lornetec.CompareTool.CompareSelector
{
    // Provides the green viewer theme as a JSON payload.
    public static class GreenViewerThemeHelper
    {
        public static String GetViewerThemeOverrides()
        {
            // The lookups below use the string keys "100" to "900"; a key missing from these maps
            // would throw KeyNotFoundException.
            var greenColorFamily = GetGreenViewerShade();
            var neutralColorFamily = GetNeutralViewerShade();

            var viewer = new Dictionary<String, String>()
            {
                { "backgroundColor", neutralColorFamily["100"] },
                { "textColor", neutralColorFamily["700"] },
                { "borderColor", neutralColorFamily["300"] },
                { "textDisabledColor", neutralColorFamily["500"] },
                { "itemBackgroundHoveredColor", greenColorFamily["900"] }
            };

            // Icons draw only on the green family, while the viewer section mixes neutral surfaces
            // with a green hover.
            var icons = new Dictionary<String, String>()
            {
                { "iconColor", greenColorFamily["900"] },
                { "backgroundHoveredColor", greenColorFamily["100"] },
                { "backgroundSelectedColor", greenColorFamily["200"] },
                { "textColor", greenColorFamily["900"] }
            };

            // Anonymous member names become the JSON property names, giving an object with
            // "palette", "neutral", "viewer" and "icons" members, the first two holding the full
            // shade maps.
            var payload = new
            {
                palette = GetGreenViewerShade(),
                neutral = GetNeutralViewerShade(),
                viewer = viewer,
                icons = icons
            };

            String json = JsonConvert.SerializeObject(payload);

            return json;
        }

        // Green colour family shades.
        public static Dictionary<string, string> GetGreenViewerShade()
        {
            // Keys are shade levels written as strings, from "100" to "900" in steps of 100.
            var map = new Dictionary<string, String>()
            {
                { "900", "#04877E" },
                { "800", "#35A087" },
                { "700", "#5BC0A4" },
                { "600", "#78D1B8" },
                { "500", "#8ED8BE" },
                { "400", "#AAE0CD" },
                { "300", "#C9ECE0" },
                { "200", "#E9F6F3" },
                { "100", "#F3FAF8" },
            };

            return map;
        }

        // Neutral colour family shades.
        public static Dictionary<string, string> GetNeutralViewerShade()
        {
            var map = new Dictionary<string, String>()
            {
                { "900", "#000000" },
                { "800", "#141414" },
                { "700", "#2A2A2A" },
                { "600", "#585858" },
                { "500", "#8B8B8B" },
                { "400", "#ADADAD" },
                { "300", "#C7C7C7" },
                { "200", "#E8E8E8" },
                { "100", "#FFFFFF" },
            };

            return map;
        }

        public static SideBySideMarkupScheme GetSimpleColorCustomization()
        {
            // Both move kinds share one key, and the replacement halves reuse the plain delete and
            // insert keys.
            return new SideBySideMarkupScheme
            {
                Delete = ESideBySideColorPaletteKey.Red,
                Insert = ESideBySideColorPaletteKey.Blue,
                Match = ESideBySideColorPaletteKey.Grey,
                MoveFrom = ESideBySideColorPaletteKey.Green,
                MoveTo = ESideBySideColorPaletteKey.Green,
                ReplaceDelete = ESideBySideColorPaletteKey.Red,
                ReplaceInsert = ESideBySideColorPaletteKey.Blue,
                Ignore = ESideBySideColorPaletteKey.Grey,
            };
        }
    }
}
