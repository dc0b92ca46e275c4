/*
 * Flattens an element into plain text. A text element gives its value, and any other non-container
 * throws. A container joins the text of its descendants in order, puts one space before every
 * paragraph after the first, and adds the last five characters of each image source.
 */
using System.Text;
using Lornetec.Html.Model.Elements;
using Lornetec.Utilities.NetStandard.ExceptionHandling;

namespace Lornetec.Html.Compare;

internal static class HtmlElementExtensions
{
    public static string GetInnerText(this HtmlElement element)
    {
        return element is HtmlContainer container
            ? GetInnerText(container)
            : element is HtmlTextElement textElement
                ? textElement.Value
                : throw new InvalidCaseException(element);
    }

    private static string GetInnerText(HtmlContainer container)
    {
        // This becomes true at the first paragraph, so the space is added only before later
        // paragraphs.
        var firstParagraph = false;
        var result = new StringBuilder();
        foreach (var descendant in container.Descendants())
        {
            if (descendant is HtmlParagraph)
            {
                if (firstParagraph)
                {
                    result.Append(' ');
                }

                firstParagraph = true;
            }
            else if (descendant is HtmlTextElement text)
            {
                result.Append(text.Value);
            }
            else if (descendant is HtmlImage image)
            {
                var source = image.Src ?? string.Empty;
                // A source of "photo.png" (length 9) starts at 4 and adds "o.png". A source
                // shorter than five characters is added whole, and a null source adds nothing.
                var start = Math.Max(0, source.Length - 5);
                result.Append(source.AsSpan(start));
            }
        }

        return result.ToString();
    }
}
