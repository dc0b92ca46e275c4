/*
 * Turns a document model into an HTML tree of XElement nodes. RenderHtml wraps the rendered
 * top-level elements in body and html. RenderElement picks a tag by content type and recurses
 * through paragraphs, tables and containers, and styled run content becomes spans of text.
 * ToAttributeValue and the ToCss helpers turn style properties into one style attribute per
 * element.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Lornetec.Docx.Model;
using Lornetec.Docx.Model.Content;
using Lornetec.Docx.Model.Styles;
using Lornetec.Docx.Model.Styles.Properties;
using Lornetec.Docx.Model.Styles.PropertyContainers;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Docx.Redline.Html
{
    public static class RedlineHtmlFormatter
    {
        public static XElement RenderHtml(DocxModel document)
        {
            var body = new XElement(H.Body);
            // Content that RenderElement maps to null is skipped, since adding null content to an
            // XElement does nothing.
            foreach (var content in document.MainDocumentPart.Root.Elements())
            {
                var element = RenderElement(content);
                body.Add(element);
            }

            return new XElement(H.Html, body);
        }

        /// <summary>
        /// Arms are tried in order and the first match wins, so tables, rows and cells keep their
        /// own tags before the general container arm makes a div; unknown content gives null.
        /// </summary>
        public static XElement RenderElement(IDocxContent arg) =>
            arg switch
            {
                Paragraph p => new XElement(H.P, p.Style.ToStyleAttribute(), p.Elements().Select(RenderElement)),
                Break _ => new XElement(H.Br),
                IStyledRevisableContent content => Render(content),
                Table table => RenderChildren(H.Table, table, table.Style),
                TableRow row => RenderChildren(H.Tr, row, row.Style),
                TableCell cell => RenderChildren(H.Td, cell, cell.Style),
                DocxContentContainer container => new XElement(H.Div, container.Elements().Select(RenderElement)),
                _ => null,
            };

        /// <summary>
        /// Shared by table, row and cell: the tag, an optional style attribute, then each child
        /// rendered recursively.
        /// </summary>
        private static XElement RenderChildren<TProperties>(string elementName, DocxContentContainer container, Style<TProperties> style) where TProperties : StylePropertyContainer =>
            new XElement(elementName, style.ToStyleAttribute(), container.Elements().Select(RenderElement));

        private static XElement Render(IStyledRunContent content) =>
            new XElement(H.Span, content.Style.ToStyleAttribute(), content.ToString());

        /// <summary>
        /// Returns null rather than an empty attribute when nothing maps to CSS, so the element
        /// gets no style attribute.
        /// </summary>
        private static XAttribute ToStyleAttribute<TProperties>(this Style<TProperties> style)
            where TProperties : StylePropertyContainer
        {
            string value = style.Properties.ToAttributeValue();
            return !value.IsNullOrEmpty() ? new XAttribute(H.Style, value) : null;
        }

        private static string ToAttributeValue(this StylePropertyContainer properties)
        {
            // Each property maps to one CSS declaration, or to null when it is off, unknown or has
            // no effect; nulls are dropped and the rest are joined with "; ", so active Bold and
            // Italic give "font-weight: bold; font-style: italic".
            return properties.Select(p => p switch
                {
                    Bold { IsActive: true } => "font-weight: bold",
                    Italic { IsActive: true } => "font-style: italic",
                    Underline underline when underline.Value != "none" => ToCss(underline),
                    Caps { IsActive: true } => "text-transform: uppercase",
                    SmallCaps { IsActive: true } => "font-variant: small-caps",
                    Color color => $"color: #{color.Value?.TrimStart('#')}",
                    Shd shd => ToCss(shd),
                    Highlight highlight => ToCss(highlight),
                    Strike { IsActive: true } => "text-decoration: line-through",
                    Dstrike { Value: true } => "text-decoration: line-through; text-decoration-style: double",
                    Justification just => $"text-align: {just.Value.ToString().ToLowerInvariant()}",
                    TblJustification tblJust => $"text-align: {tblJust.Value.ToString().ToLowerInvariant()}",
                    Indent indent => FormattableString.Invariant($"text-indent: {indent.Left / 15}px"),
                    TblBorders borders => ToCss(borders.Left, borders.Right, borders.Bottom, borders.Top),
                    PBdr borders => ToCss(borders.Left, borders.Right, borders.Bottom, borders.Top),
                    TcWidth width => FormattableString.Invariant($"width: {width.Width.Width}"),
                    TcBorders borders => ToCss(borders.Left, borders.Right, borders.Bottom, borders.Top),
                    VAlign vAlign => $"vertical-align: {vAlign.Value}",
                    _ => null,
                })
                .WhereNotNull()
                .StringJoin("; ");
        }

        /// <summary>
        /// Joins the declarations for the sides that are present with ";", in left, right, bottom,
        /// top order; an absent side adds nothing.
        /// </summary>
        private static string ToCss(Border? left, Border? right, Border? bottom, Border? top)
        {
            return new[]
                {
                    ToCss("left", left),
                    ToCss("right", right),
                    ToCss("bottom", bottom),
                    ToCss("top", top),
                }
                .WhereNotNull()
                .StringJoin(";");
        }

        /// <summary>
        /// A present side yields its width in px from Size, a solid style, and its color with a
        /// single leading '#'.
        /// </summary>
        private static string? ToCss(string borderType, Border? border) =>
            border != null
                ? FormattableString.Invariant(
                    $"border-{borderType}-width: {border.Size}px;border-{borderType}-style: solid; border-{borderType}-color: #{border.Color?.TrimStart('#')}")
                : null;

        /// <summary>
        /// Fill wins over Color, and each is used only when non-empty and not "auto", so Fill
        /// "auto" with Color "CCCCCC" gives "background-color: #CCCCCC".
        /// </summary>
        private static string? ToCss(Shd shd) =>
            !string.IsNullOrEmpty(shd.Fill) && shd.Fill != "auto" ? $"background-color: #{shd.Fill.TrimStart('#')}"
            : !string.IsNullOrEmpty(shd.Color) && shd.Color != "auto" ? $"background-color: #{shd.Color.TrimStart('#')}"
            : null;

        private static string ToCss(Underline underline)
        {
            // Only "double" gives a double line; every other value, thick included, is solid, and
            // the caller already filters out "none".
            string lineType = underline.Value switch
            {
                "single" => "solid",
                "double" => "double",
                "thick" => "solid",
                _ => "solid",
            };

            return $"text-decoration: underline; text-decoration-style: {lineType}";
        }

        private static string? ToCss(Highlight highlight)
        {
            // Names match case-insensitively; a null value, "none" or any unlisted name yields
            // null, so no background declaration is emitted.
            var value = highlight.Value?.ToLowerInvariant() switch
            {
                "yellow" => "#ffff00",
                "green" => "#00ff00",
                "cyan" => "#00ffff",
                "magenta" => "#ff00ff",
                "blue" => "#0000ff",
                "red" => "#ff0000",
                "darkblue" => "#000080",
                "darkcyan" => "#008080",
                "darkgreen" => "#008000",
                "darkmagenta" => "#800080",
                "darkred" => "#800000",
                "darkyellow" => "#808000",
                "darkgray" => "#808080",
                "lightgray" => "#c0c0c0",
                "black" => "#000000",
                "white" => "#ffffff",
                "none" => null,
                _ => null,
            };
            return value != null ? "background-color: " + value : null;
        }
    }
}
