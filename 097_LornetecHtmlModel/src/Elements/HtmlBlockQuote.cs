/*
 * Models a blockquote element as a container built from the attributes it is given.
 */
namespace Lornetec.Html.Model.Elements
{
    [HtmlTag("blockquote")]
    internal class HtmlBlockQuote : HtmlContainer
    {
        public HtmlBlockQuote(Attributes attributes) :
            base(attributes)
        {
        }
    }
}
