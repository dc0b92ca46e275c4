/*
 * An "o:p" container created holding one non-breaking-space text element.
 */
namespace Lornetec.Html.Model.Elements;

[HtmlTag("o:p")]
internal sealed class HtmlEmptyParagraphMarker : HtmlContainer
{
    public HtmlEmptyParagraphMarker()
        : base(null)
    {
        Add(new HtmlTextElement { Value = "\u00A0" });
    }
}
