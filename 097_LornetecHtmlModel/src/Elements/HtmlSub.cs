/*
 * Subscript element: a revisable container that can also be marked cut or pasted, kept as
 * indivisible run content.
 */
namespace Lornetec.Html.Model.Elements
{
    [HtmlTag("sub")]
    public class HtmlSub : MoveableContainer, IIndivisibleRunContent
    {
        public HtmlSub() : base(null)
        {
        }

        internal HtmlSub(Attributes attributes) : base(attributes)
        {
        }
    }
}
