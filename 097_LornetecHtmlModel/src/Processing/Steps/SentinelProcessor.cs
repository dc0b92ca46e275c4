using Lornetec.Html.Model.Elements;

namespace Lornetec.Html.Model.Processing.Steps;

/// <summary>
///   A document processing step that removes any text elements that have a value
///   of our end-of-document sentinel character.
/// </summary>
internal class SentinelProcessor : IProcessingStep
{
    private static readonly string Sentinel = $"{'¶'}";

    public void Preprocess(HtmlDocument document)
    {
        // Only text elements whose whole value is the sentinel are dropped; a sentinel mixed into
        // other text stays.
        document.Descendants<HtmlTextElement>()
            .Where(t => t.Value == Sentinel).Remove();
    }

    public void Postprocess(HtmlDocument document)
    {
    }
}
