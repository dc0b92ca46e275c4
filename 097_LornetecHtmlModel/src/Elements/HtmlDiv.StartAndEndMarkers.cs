/*
 * Start and end markers bracket a run of block elements that DivProcessor later wraps in an
 * HtmlDiv; a pair is matched by its shared Id.
 */
using System;

namespace Lornetec.Html.Model.Elements
{
    public class HtmlDivStart : HtmlElement, IBlockContent, IDivMarker
    {
        public Guid Id { get; }

        public HtmlDivStart(Attributes attributes, Guid id) : base(attributes)
        {
            Id = id;
        }

        public override HtmlElement Clone()
        {
            return new HtmlDivStart(Attributes.Clone(), Id);
        }
    }

    public class HtmlDivEnd : HtmlElement, IBlockContent, IDivMarker
    {
        public Guid Id { get; }

        /// <summary>
        /// Only the start marker carries the div's attributes.
        /// </summary>
        public HtmlDivEnd(Guid id) : base(null)
        {
            Id = id;
        }

        public override HtmlElement Clone()
        {
            return new HtmlDivEnd(Id);
        }
    }
}
