/*
 * Represents an element marking where a block container starts. It holds attributes, a Guid Id and
 * a tag name that can be changed.
 */
using System;

namespace Lornetec.Html.Model.Elements
{
    public class HtmlBlockContainerStart : HtmlElement, IBlockContent, IBlockContainerMarker
    {
        private readonly Guid _id;

        public Guid Id => _id;

        public override string TagName { get; }

        /// <summary>
        /// The tag name is "div" unless a caller passes another one.
        /// </summary>
        public HtmlBlockContainerStart(Attributes attributes, Guid id, string tagNameOverride = "div") : base(attributes)
        {
            _id = id;
            TagName = tagNameOverride;
        }

        /// <summary>
        /// Attributes are cloned, while the Id and tag name are carried over unchanged.
        /// </summary>
        public override HtmlElement Clone()
        {
            return new HtmlBlockContainerStart(Attributes.Clone(), Id, TagName);
        }
    }
}
