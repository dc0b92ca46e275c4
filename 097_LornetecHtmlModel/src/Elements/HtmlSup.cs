/*
 * Superscript element: a revisable container that can also be marked cut or pasted, kept as
 * indivisible run content.
 */
namespace Lornetec.Html.Model.Elements
{
    [HtmlTag("sup")]
    public class HtmlSup : MoveableContainer, IIndivisibleRunContent
    {
        public HtmlSup() : base(null)
        {
        }

        internal HtmlSup(Attributes attributes) : base(attributes)
        {
        }
    }
}
