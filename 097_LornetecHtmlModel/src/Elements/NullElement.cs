/*
 * Placeholder container with the tag "null", constructed only empty with null attributes.
 */
namespace Lornetec.Html.Model.Elements
{
    [HtmlTag("null")]
    public sealed class NullElement : HtmlContainer
    {
        public NullElement(): base(null) { }
    }
}
