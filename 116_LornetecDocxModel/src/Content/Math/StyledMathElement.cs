/*
 * Extends a math element with a set of properties. The properties are set on construction or
 * copied from another element, and they are written first when the element is turned into XML.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Model.Ids;
using Lornetec.Docx.Model.Packaging;
using Lornetec.Docx.Model.Styles;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Content.Math
{
    public abstract class StyledMathElement : MathElement
    {
        protected StyledMathElement(XName name, MathElementProperties properties)
            : base(name)
        {
            Properties = properties;
        }

        /// <summary>
        /// Copies the properties along with what <see cref="MathElement"/> copies.
        /// </summary>
        protected StyledMathElement(StyledMathElement other, bool withChildren = true)
            : base(other, withChildren)
        {
            Properties = other.Properties;
        }

        /// <summary>
        /// Has a public setter, so callers can replace the properties after construction.
        /// </summary>
        public MathElementProperties Properties { get; set; }

        public override IEnumerable<XElement> ToXElement(IModelPartContext part)
        {
            // Yields exactly one element. Its children are the properties, serialised with this
            // element's revision, followed by each child element's output in order.
            yield return new XElement(this.Name,
                Properties.ToXElement(this.Revision),
                Elements().Select(e => e.ToXElement(part)).ToArray());
        }
    }
}
