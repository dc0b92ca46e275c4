/*
 * Recolours VML text-path shapes inside pictures and embedded objects that carry a tracked
 * revision, using the text style that RedlineSettings assigns to that revision kind. Both public
 * methods look up the style and return their input unchanged when there is no style or no text
 * colour. Otherwise they edit the XML through a WithXml callback, and keep the result only if at
 * least one text-path shape was found. When the style has any strikethrough, each text path also
 * gets a line-through decoration.
 */
using System;
using System.Drawing;
using System.Linq;
using Lornetec.Docx.Common.Settings;
using Lornetec.Docx.Schema;
using Lornetec.Xml;
using Lornetec.Docx.Model.Content;
using Lornetec.Utilities.NetStandard.Extensions;



namespace RedlineRendering
{
    internal sealed class RedlineVisualizer
    {
        /// <summary>
        /// Holds one RedlineTextStyle per revision kind and is only read, through
        /// GetRedlineTextStyle.
        /// </summary>
        private readonly RedlineSettings _redlineSettings;

        public RedlineVisualizer(RedlineSettings redlineSettings)
        {
            this._redlineSettings = redlineSettings;
        }

        public Pict? ApplyToPict(Pict pict)
        {
            var style = this.GetRedlineTextStyle(pict.Revision);
            var textColour = style?.TextColor;
            if (style == null || textColour == null)
            {
                return pict;
            }

            // Set inside the callback, because the value WithXml returns does not by itself say
            // whether any shape matched.
            var bTextChanged = false;
            var updated = pict.WithXml(xml =>
                        {
                            bTextChanged = RedlineVisualizer.ChangePictColour(xml, textColour.Value, RedlineVisualizer.HasStrikethrough(style));
                        });

            // When no text-path shape exists, the original pict is returned rather than the edited
            // result.
            return bTextChanged ? updated : pict;
        }

        public WObject? ApplyToWObject(WObject @object)
        {
            var style = this.GetRedlineTextStyle(@object.Revision);
            var textColour = style?.TextColor;
            if (style == null || textColour == null)
            {
                return @object;
            }

            var bTextChanged = false;
            var updated = @object.WithXml(xml =>
                        {
                            bTextChanged = RedlineVisualizer.ChangePictColour(xml, textColour.Value, RedlineVisualizer.HasStrikethrough(style));
                        });

            if (bTextChanged == false)
            {
                return @object;
            }

            return updated;
        }

        private static bool ChangePictColour(XElement vml, Color colour, bool isStrikethrough)
        {
            // The colour as a hex RGB string with a leading hash, used for both fill and stroke.
            var cssColour = colour.ToHexRgb(leadingHash: true);
            // Update the fill and stroke of every text path shape to the intended colour.
            var elements = vml.Descendants(XNames.VML.shape)
                            .Where(RedlineVisualizer.IsTextPathShape).ToList();
            // The query is materialised with ToList first, so its Count can report afterwards
            // whether anything was recoloured.
            foreach (var shape in elements)
            {
                Pict.SetSolidFill(shape, cssColour);
                shape.SetAttributeValue((XName)"strokecolor", cssColour);
                // Strips the attributes in ImageRelatedAttributes from each stroke child, so the
                // stroke no longer carries its own colour or fill settings next to the new
                // strokecolor.
                foreach (var stroke in shape.Elements(XNames.VML.stroke))
                {
                    foreach (var attr in RedlineVisualizer.ImageRelatedAttributes)
                    {
                        stroke.Attribute(attr)?.Remove();
                    }
                }

                if (isStrikethrough)
                {
                    RedlineVisualizer.ApplyTextPathStrikethrough(shape.Element(XNames.VML.textpath));
                }
            }

            return elements.Count > 0;
        }

        /// <summary>
        /// A shape qualifies when it has a textpath child whose "on" attribute is not "f" or
        /// "false". A missing attribute counts as on, so &lt;v:textpath/&gt; matches but
        /// &lt;v:textpath on="false"/&gt; does not.
        /// </summary>
        private static bool IsTextPathShape(XElement shape) =>
            shape.Element(XNames.VML.textpath) is {} textpath && textpath
                .Attribute((XName)"on")?.Value is not ("f" or "false");

        private static readonly XName[] ImageRelatedAttributes =
        [
            (XName)"color",
            (XName)"color2",
            (XName)"filltype",
            (XName)"src",
        ];

        private static readonly XName Style = XNames.VMLUnprefixed.style;

        private static void ApplyTextPathStrikethrough(XElement? tp)
        {
            // If we're here we should have a <o:textpath> element, but duck out if we don't just to be safe.
            if (tp == null)
            {
                // VML shape doesn't have a o:textpath child
                return;
            }

            // Trailing semicolons are trimmed so the join below never yields ";;". For example,
            // "font:Arial;" becomes "font:Arial;text-decoration:line-through".
            var style = tp.Attribute(Style)?.Value.TrimEnd(';');
            // This is a substring test, so "line-through" anywhere in the style leaves it
            // untouched and repeated calls append nothing.
            if (style?.Contains("line-through") == true)
            {
                // Already line-through no modification required
                return;
            }

            // Update <o:textpath> element style to add "text-decoration:line-through"
            tp.SetAttributeValue(Style, string.IsNullOrEmpty(style)
                ? "text-decoration:line-through"
                : style + ";" + "text-decoration:line-through");
        }

        /// <summary>
        /// Single and double strikethrough both map to the same single line-through decoration in
        /// VML.
        /// </summary>
        private static bool HasStrikethrough(RedlineTextStyle style) => style.Strikethrough != StrikethroughStyle.None;

        /// <summary>
        /// Only the four tracked revision kinds have a style. Any other value yields null, which
        /// makes both public methods return their input unchanged.
        /// </summary>
        private RedlineTextStyle? GetRedlineTextStyle(Revision revision) => revision switch
        {
            Revision.Delete => this._redlineSettings.TextDeletion,
            Revision.Insert => this._redlineSettings.TextInsertion,
            Revision.MoveFrom => this._redlineSettings.TextMoveFrom,
            Revision.MoveTo => this._redlineSettings.TextMoveTo,
            _ => null,
        };
    }
}
