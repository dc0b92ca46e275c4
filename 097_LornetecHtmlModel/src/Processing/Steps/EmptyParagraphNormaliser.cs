/*
 * Treats a paragraph holding only a single non-breaking space as empty. Preprocess removes that
 * content but keeps attributes, and Postprocess adds an empty-paragraph marker to every paragraph
 * reported empty.
 */
using System.Linq;
using Lornetec.Html.Model.Elements;
using Lornetec.Utilities.NetStandard.ExceptionHandling;

namespace Lornetec.Html.Model.Processing.Steps;

internal class EmptyParagraphNormaliser : IProcessingStep
{
    public void Preprocess(HtmlDocument document)
    {
        foreach (HtmlParagraph empty in document.Body.Descendants<HtmlParagraph>().Where(IsEmptyIncludingWhitespaceOnly).ToList())
        {
            //NOTE: Attributes are not cleared here.
            empty.Elements().Remove();
        }

        static bool IsEmptyIncludingWhitespaceOnly(HtmlParagraph a)
        {
            HtmlElement? firstChild = a.FirstChild;
            
            // Exactly one child is required: a null first child means none, and a different last
            // child means more than one.
            if (firstChild is null || !ReferenceEquals(firstChild, a.LastChild)) return false;
            
            // A lone text of one U+00A0 qualifies; a space plus U+00A0, or two U+00A0, does not.
            return firstChild is HtmlTextElement { Value.Length: 1 } text && text.Value[0] is '\u00A0';
        }
    }

    public void Postprocess(HtmlDocument document)
    {
        foreach (HtmlParagraph emptyParagraph in document.Body.Descendants<HtmlParagraph>().Where(p => p.IsEmpty).ToList())
        {
            HtmlEmptyParagraphMarker marker = new HtmlEmptyParagraphMarker();
            emptyParagraph.Add(marker);
        }
    }
}
