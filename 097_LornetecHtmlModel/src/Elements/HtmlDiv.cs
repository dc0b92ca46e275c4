
/*
 * Models a div element as a container built from the given attributes.
 */
namespace Lornetec.Html.Model.Elements
{
    [HtmlTag("div")]
    internal class HtmlDiv : HtmlContainer
    {
        public HtmlDiv(Attributes attributes) :
            base(attributes)
        {
        }
    }
}
