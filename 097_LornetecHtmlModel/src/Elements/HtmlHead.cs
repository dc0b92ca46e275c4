/*
 * Models the head element as a container. It can be built with or without attributes.
 */
namespace Lornetec.Html.Model.Elements
{
    [HtmlTag("head")]
    public sealed class HtmlHead : HtmlContainer
    {
        public HtmlHead() :
            base(null)
        {
        }

        internal HtmlHead(Attributes attributes) :
            base(attributes)
        {
        }
    }
}
