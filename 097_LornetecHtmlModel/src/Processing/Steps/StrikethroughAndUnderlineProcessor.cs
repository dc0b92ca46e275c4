using Lornetec.Html.Model.Elements;

namespace Lornetec.Html.Model.Processing.Steps;

internal class StrikethroughAndUnderlineProcessor : IProcessingStep
{
    public void Preprocess(HtmlDocument document)
    {
    }

    public void Postprocess(HtmlDocument document)
    {
        // The list is materialized first because wrapping moves each element under a new parent
        // while the tree is walked.
        foreach (HtmlTextElement element in document.Body.Descendants<HtmlTextElement>()
                     .Where(p => p.Style.HasStrikethrough || p.Style.HasUnderline)
                     .ToList())
        {
            // Wrap in `<u>`
            while (element.Style.PopUnderline())
            {
                // Each pop adds one more layer, so underline counted twice gives nested u tags; s
                // tags end up outside all u tags.
                WrapWith(element, new HtmlUnderline());
            }

            // Wrap in `<s>`
            while (element.Style.PopStrikeThrough())
            {
                WrapWith(element, new HtmlStrikeThrough());
            }
        }
    }

    /// <summary>
    /// Wraps an HtmlTextElement in an HTML container that has the effect we want
    /// Example: wrapping with an HtmlUnderline will result in &lt;u&gt;text&lt;/u&gt;
    /// </summary>
    private static void WrapWith(HtmlTextElement element, HtmlContainer container)
    {
        // The container must take the element's place before the element is added, or the element
        // has no position to hand over.
        element.ReplaceWith(container);
        container.Add(element);
    }
}
