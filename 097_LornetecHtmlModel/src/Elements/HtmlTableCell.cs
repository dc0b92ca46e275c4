/*
 * Table data cell as a revisable block container, exposing its colspan attribute as an integer.
 */
using System.Globalization;

namespace Lornetec.Html.Model.Elements
{
    [HtmlTag("td")]
    public sealed class HtmlTableCell : RevisableContainer, IBlockContentContainer
    {
        internal HtmlTableCell(Attributes attributes) : base(attributes) { }

        public int ColSpan
        {
            get
            {
                // A missing attribute gives 1. A present but non-numeric value makes int.Parse
                // throw instead of falling back to 1.
                var colSpan = Attributes["colspan"];

                return colSpan == null
                    ? 1
                    : int.Parse(colSpan, CultureInfo.InvariantCulture);
            }
            set
            {
                Attributes["colspan"] = value.ToString(CultureInfo.InvariantCulture);
            }
        }
    }
}
