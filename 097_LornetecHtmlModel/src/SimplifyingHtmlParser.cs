/*
 * Parses an HTML string that must contain a single html element with a single body, maps the list
 * definitions onto the body, strips its whitespace, and converts the body into a new document.
 */
#nullable enable

using Lornetec.Html.Model.Converters;

namespace Lornetec.Html.Model;

using HtmlAgilityPack;
using Lornetec.Html.Model.Lists;
using Processing;

/// <summary>
///     Parses HTML into a simplified document structure.
/// </summary>
internal class SimplifyingHtmlParser
{
    private readonly Converters.NodeConverter converter;
    private readonly bool collapseWhitespaceAcrossInlineBoundaries;

    public SimplifyingHtmlParser(ProcessingOptions options)
    {
        converter = new NodeConverter(options);
        collapseWhitespaceAcrossInlineBoundaries = options.InlineBoundaryWhitespace == InlineBoundaryWhitespace.Collapse;
    }

    public HtmlDocument Parse(string html)
    {
        // Non-breaking spaces become U+00A0 before parsing; the stripper does not treat this
        // character as whitespace, so it survives collapsing and trimming.
        var preFilteredHtml = html.Replace("&nbsp;", "\u00A0");

        var document = new HtmlAgilityPack.HtmlDocument { BackwardCompatibility = false };
        document.LoadHtml(preFilteredHtml);

        // Single throws unless there is exactly one top-level element, and the body lookup below
        // likewise needs exactly one body.
        var doc = document.DocumentNode.ChildNodes.Single(n => n.NodeType == HtmlNodeType.Element);
        if (doc.Name != H.html)
        {
            throw new ArgumentException("expected an html tag");
        }
        var body = doc.ChildNodes.Single(n => n.Name == "body");
        WordListDefinitions.FromDocument(doc).LowerOnto(body);

        // Stripping must follow the list mapping and come before conversion, because the converter
        // reads the stripped body.
        HtmlWhitespaceStripper.Strip(body, collapseWhitespaceAcrossInlineBoundaries);
        var newDoc = new HtmlDocument();
        converter.Convert(body, newDoc);

        return newDoc;
    }
}
