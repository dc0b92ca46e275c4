/*
 * Marks inserted or deleted drawings visually. The revision kind selects the text colour of the
 * matching redline style. The drawing is then given a set alpha, a background shading and a border
 * in that colour, and a filtered set of extensions. Drawings without a revision come back
 * unchanged.
 */
using System;
using System.Drawing;
using System.Linq;
using Lornetec.Docx.Common.Settings;
using Lornetec.Docx.Model.Content;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.Redline
{
    internal sealed class ImageFormatter
    {
        private const int SourceImageAlpha = 50_000;

        // Roughly 40% opaque
        private const float OverlayAlpha = 0.4f;

        private const int BorderWidth = 15_000;

        private readonly RedlineSettings _redlineSettings;

        public ImageFormatter(RedlineSettings redlineSettings)
        {
            _redlineSettings = redlineSettings;
        }

        public Drawing Format(Drawing drawing)
        {
            Color? borderColor;

            // Only delete and insert revisions are handled here; move-from, move-to or any other
            // revision throws.
            switch (drawing.Revision)
            {
                case null:
                    borderColor = null;
                    break;
                case Revision.Delete _:
                    borderColor = _redlineSettings.TextDeletion.TextColor;
                    break;
                case Revision.Insert _:
                    borderColor = _redlineSettings.TextInsertion.TextColor;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(drawing));
            }

            // Without a border colour nothing is changed, and the original drawing instance is
            // returned.
            if (borderColor == null)
            {
                return drawing;
            }

            // The extension filter gets a predicate that matches extensions holding an SVG blip
            // descendant.
            return drawing
                .SetAlpha(SourceImageAlpha)
                .SetBackgroundShading(borderColor.Value, OverlayAlpha)
                .SetBorder(borderColor.Value, BorderWidth)
                .FilterExtensions(
                    ext => ext.Descendants(XNames.ASVG.svgBlip).Any());
        }
    }
}
