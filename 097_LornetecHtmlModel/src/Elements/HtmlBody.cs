
/*
 * Models the body element as a container that holds block content.
 */
namespace Lornetec.Html.Model.Elements
{
    [HtmlTag("body")]
    public sealed class HtmlBody : HtmlContainer, IBlockContentContainer
    {
        /// <summary>
        /// The public constructor passes null attributes to the base class.
        /// </summary>
        public HtmlBody() :
            base(null)
        {
        }

        internal HtmlBody(Attributes attributes) :
            base(attributes)
        {
        }
    }
}
