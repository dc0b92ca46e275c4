/*
 * Span element as a plain, non-revisable container, built empty or with given attributes.
 */
namespace Lornetec.Html.Model.Elements
{
    [HtmlTag("span")]
    public sealed class HtmlSpan : HtmlContainer
    {
        public HtmlSpan(Attributes attributes) : base(attributes) { }
        public HtmlSpan() : base(null) { }
    }
}
