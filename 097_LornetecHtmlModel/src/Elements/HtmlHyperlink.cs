/*
 * Anchor element modelled as a revisable container marked as divisible run content, built empty or
 * from given attributes.
 */
namespace Lornetec.Html.Model.Elements
{
    [HtmlTag("a")]
    public class HtmlHyperlink : RevisableContainer, IDivisibleRunContent
    {
        public HtmlHyperlink() : base(null)
        {
            
        }

        internal HtmlHyperlink(Attributes attributes) : base(attributes)
        {
            
        }
    }
}
