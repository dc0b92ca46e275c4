/*
 * Strike-through element as a revisable container marked as divisible run content, publicly
 * constructed empty.
 */
namespace Lornetec.Html.Model.Elements
{
    [HtmlTag("s")]
    public class HtmlStrikeThrough : RevisableContainer, IDivisibleRunContent
    {
        public HtmlStrikeThrough() : base(null) { }

        internal HtmlStrikeThrough(Attributes attributes) : base(attributes) { }
    }
}
