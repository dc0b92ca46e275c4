/*
 * Underline element as a revisable container marked as divisible run content, publicly constructed
 * empty.
 */
namespace Lornetec.Html.Model.Elements
{
    [HtmlTag("u")]
    public class HtmlUnderline : RevisableContainer, IDivisibleRunContent
    {
        public HtmlUnderline() : base(null) { }

        internal HtmlUnderline(Attributes attributes) : base(attributes) { }
    }
}
