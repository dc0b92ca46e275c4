/*
 * Internal tbody container that can only be constructed, without attributes, from within the
 * assembly.
 */
namespace Lornetec.Html.Model.Elements
{
    [HtmlTag("tbody")]
    internal sealed class TBody : HtmlContainer
    {
        internal TBody() : base(null) { }
    }
}
