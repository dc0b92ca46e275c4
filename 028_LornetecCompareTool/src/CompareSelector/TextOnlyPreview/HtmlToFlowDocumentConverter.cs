/*
 * Turns the same narrow HTML shape into a WPF FlowDocument for on-screen preview. Convert parses
 * the body, WriteChildren makes one Paragraph per <p>, and WriteParagraph recurses through <s>,
 * <u> and <span> while carrying an immutable TextStyle. WriteRun then emits a Run for each direct
 * text node with that style's color and decorations. Unlike the Aspose converter, styles combine
 * here, so text in <u><s>...</s></u> gets both decorations, and any element outside the supported
 * set throws.
 */
using System.Windows;
using System.Net;
using System.Windows.Documents;
using System.Windows.Media;
using HtmlAgilityPack;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.CompareTool.CompareSelector.TextOnlyPreview;

/// <summary>
/// Converts the compare HTML into a <see cref="FlowDocument"/>, keeping the paragraph
/// structure, the <c>&lt;span&gt;</c> text colors, and the <c>&lt;s&gt;</c>/<c>&lt;u&gt;</c>
/// decorations.
/// </summary>
internal static class HtmlToFlowDocumentConverter
{
    public static FlowDocument Convert(string html)
    {
        var document = new FlowDocument();
        
        if (string.IsNullOrWhiteSpace(html))
        {
            return document;
        }
        
        var htmlDocument = new HtmlDocument();
        htmlDocument.LoadHtml(html);
        var body = htmlDocument.DocumentNode.SelectNodes("//body")?.FirstOrDefault();

        if (body == null)
        {
            return document;
        }

        WriteChildren(body, document);

        return document;
    }

    private static void WriteChildren(HtmlNode node, FlowDocument document)
    {
        foreach (var p in node.ChildNodes)
        {
            if (p.NodeType == HtmlNodeType.Element)
            {
                if (p.Name is not "p")
                {
                    throw new InvalidOperationException("Expected a <p>, found a <" + p.Name + ">");
                }
                
                // The paragraph is added to the document first and then filled, so a <p> with no
                // text still yields an empty paragraph.
                var paragraph = new Paragraph();
                document.Blocks.Add(paragraph);
                WriteParagraph(p, paragraph, new TextStyle());
            }
        }
    }

    private static void WriteParagraph(HtmlNode node, Paragraph paragraph, TextStyle style)
    {
        foreach (var child in node.ChildNodes)
        {
            if (child.NodeType == HtmlNodeType.Element)
            {
                switch (child.Name)
                {
                    case "o:p":
                        // This is XML used by Microsoft Word, ignore it
                        break;
                    case "span":
                        // A span without a style attribute gets "" here, ParseColor returns null,
                        // and the copied style then has no color, so the span clears any inherited
                        // color rather than keeping it.
                        var color = ParseColor(child.GetAttributeValue("style", ""));
                        WriteRun(child, paragraph, style with { Color = color });
                        break;
                    case "s":
                        // The with expression copies the style, so the flag reaches only this
                        // element's descendants and leaves its siblings unaffected.
                        WriteParagraph(child, paragraph, style with { Strikethrough = true });
                        break;
                    case "u":
                        WriteParagraph(child, paragraph, style with { Underline = true });
                        break;
                    default:
                        throw new InvalidOperationException("Unexpected inline element <" + child.Name + "> in text-only preview");
                }
            }
        }
    }

    private static void WriteRun(HtmlNode node, Paragraph paragraph, TextStyle style)
    {
        foreach (var child in node.ChildNodes)
        {
            if (child.NodeType == HtmlNodeType.Text)
            {
                var text = WebUtility.HtmlDecode(child.InnerText);
         
                if (!string.IsNullOrEmpty(text))
                {
                    var run = new Run(text);

                    // With no color the Run keeps the foreground inherited from its parents.
                    if (style.Color != null)
                    {
                        run.Foreground = new SolidColorBrush(style.Color.Value);
                    }

                    if (style.Underline || style.Strikethrough)
                    {
                        // A fresh collection is needed to combine both decorations; each
                        // predefined TextDecorations collection holds a single decoration, taken
                        // with [0].
                        var decorations = new TextDecorationCollection();

                        if (style.Underline)
                        {
                            decorations.Add(TextDecorations.Underline[0]);
                        }

                        if (style.Strikethrough)
                        {
                            decorations.Add(TextDecorations.Strikethrough[0]);
                        }

                        run.TextDecorations = decorations;
                    }
                    
                    paragraph.Inlines.Add(run);
                }
            }
        }
    }

    private static readonly char[] StyleSeparators = [';'];
    private static readonly char[] PropertySeparators = [':'];

    /// <summary>
    /// Only the first declaration before ';' is read, and it is split on the first ':' only, so
    /// "color: #FF0000; font-weight: bold" gives "color" and " #FF0000", and the value is trimmed
    /// to "#FF0000" before parsing. The property name itself is not trimmed, so it must be exactly
    /// "color".
    /// </summary>
    private static Color? ParseColor(string style)
    {
        if (style.IsNullOrEmpty())
            return null;
        
        var part = style.Split(StyleSeparators)[0].Split(PropertySeparators, count: 2);
        Assert.That(part.Length == 2, "cannot parse style " + style);
        Assert.That(part[0] == "color", "expected color, found " + part[0]);

        if (ColorExtensions.TryParseColor(part[1].Trim(), out var parsedColor))
        {
            // Only R, G and B are copied, so the resulting color is always fully opaque.
            return Color.FromRgb(parsedColor.R, parsedColor.G, parsedColor.B);
        }

        // A value that TryParseColor rejects leaves the run without a color.
        return null;
    }

    private record TextStyle(
        Color? Color = null,
        bool Strikethrough = false,
        bool Underline = false);
}
