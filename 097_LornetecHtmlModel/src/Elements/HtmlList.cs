/*
 * Ordered and unordered list elements, both plain containers marked as list containers. Their
 * attributes are optional and are passed on as null when omitted.
 */
namespace Lornetec.Html.Model.Elements
{
    [HtmlTag("ol")]
    public sealed class HtmlOrderedList : HtmlContainer, IListContainer
    {
        public HtmlOrderedList(Attributes attributes = null) : base(attributes)
        {
            
        }
    }
    
    [HtmlTag("ul")]
    public sealed class HtmlUnorderedList : HtmlContainer, IListContainer
    {
        public HtmlUnorderedList(Attributes attributes = null) : base(attributes)
        {
            
        }
    }
}
