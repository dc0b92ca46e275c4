/*
 * Reads the document-wide page background colour from the main document part's background element,
 * or null when there is none. Before any colour is read, DeferredFillKind checks the element's
 * children for a non-solid VML fill or a DrawingML drawing; if one is found, an Info diagnostic is
 * added and the page stays unfilled. Otherwise a direct hex colour wins, and a theme colour
 * adjusted by tint and shade is the fallback.
 */
using System.Collections.Generic;
using DocumentFormat.OpenXml.Packaging;
using Lornetec.Docx.Layout.Drawing;
using Lornetec.Docx.Layout.Model;
using DocumentFormat.OpenXml.Wordprocessing;

namespace Lornetec.Docx.Layout.Parsing
{
    /// <summary>
    /// Section-independent page background from document.xml <c>w:background</c>.
    /// A simple solid <c>w:background w:color</c> is the carrier. Richer fills (VML image or gradient, DrawingML) are surfaced
    /// as a diagnostic and rendered without a fill.
    /// </summary>
    internal static class PageBackgroundReader
    {
        public static ColorRgb? Read(MainDocumentPart? mainPart, ThemeColors themeColors, List<Diagnostic> diagnostics)
        {
            DocumentBackground? background = mainPart?.Document?.GetFirstChild<DocumentBackground>();
            if (background == null)
            {
                return null;
            }

            // The fill check runs before the colour attribute, so a background that has both a
            // colour and a picture or gradient is left unfilled rather than painted with the
            // colour.
            string? richFill = DeferredFillKind(background);
            if (richFill != null)
            {
                diagnostics.Add(new Diagnostic(
                    "page-background-fill-unsupported",
                    DiagnosticSeverity.Info,
                    "Page background fill '" + richFill + "' is not yet supported; the page is left unfilled.",
                    "document/background"));
                return null;
            }

            ColorRgb? direct = ColorRgb.FromHex(DrawingXml.Attr(background, "color"));
            if (direct != null)
            {
                return direct;
            }

            // w:themeColor resolved through w:themeTint/w:themeShade (ST_UcharHexNumber).
            string? slot = ThemeColors.SlotKeyForThemeColor(DrawingXml.Attr(background, "themeColor"));
            // The slot is null when themeColor is absent or not recognised, and then no colour is
            // returned.
            ColorRgb? baseColor = slot == null ? null : ColorRgb.FromHex(themeColors.Resolve(slot));
            return baseColor == null
                ? null
                : ThemeTintShade.Apply(baseColor.Value, DrawingXml.Attr(background, "themeTint"), DrawingXml.Attr(background, "themeShade"));
        }

        private static string? DeferredFillKind(DocumentBackground background)
        {
            // Only the first child named background or drawing decides the result; any later
            // children are not inspected.
            foreach (DocumentFormat.OpenXml.OpenXmlElement child in background.ChildElements)
            {
                if (child.LocalName == "background")
                {
                    // A fill type of "gradient" gives "vml-gradient". With no type, the result is
                    // "vml-picture" only when an image relationship id is present; otherwise null.
                    return DrawingXml.Attr(DrawingXml.DirectChild(child, "fill"), "type") switch
                    {
                        "solid" => null,
                        string other => "vml-" + other,
                        null => DrawingXml.VmlFillImageRelationshipId(child) != null ? "vml-picture" : null,
                    };
                }

                if (child.LocalName == "drawing")
                {
                    return "drawingml";
                }
            }

            return null;
        }
    }
}
