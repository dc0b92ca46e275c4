/*
 * Holds the paragraphs where an aligned selection starts and ends.
 */
using Lornetec.Html.Model.Elements;

namespace Lornetec.Html.Compare.Selection;

internal sealed record SelectionAlignmentResult(
    HtmlParagraph StartParagraph,
    HtmlParagraph EndParagraph);
