/*
 * Represents an element marking where a block container ends. It carries a Guid Id and no
 * attributes.
 */
using System;

namespace Lornetec.Html.Model.Elements
{
    public class HtmlBlockContainerEnd : HtmlElement, IBlockContent, IBlockContainerMarker
    {
        private readonly Guid _id;

        public Guid Id => _id;

        public HtmlBlockContainerEnd(Guid id) : base(null)
        {
            _id = id;
        }

        /// <summary>
        /// The clone keeps the same Id, so it stays matched with markers that share that Id.
        /// </summary>
        public override HtmlElement Clone()
        {
            return new HtmlBlockContainerEnd(Id);
        }
    }
}
