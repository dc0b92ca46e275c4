using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Xml;

namespace Lornetec.Docx.Format.Styles
{
    /// <summary>
    /// An abstract base class for StyleProperties with attributes that
    /// can be merged easily by overriding just one attribute.
    /// </summary>
    public abstract class MergedAttributeProperty : StyleProperty
    {
        /// <inheritdoc />
        protected MergedAttributeProperty(IEnumerable<IReadOnlyXAttribute> attributes, XName name)
            : base(name, attributes: attributes)
        {
        }

        /// <inheritdoc />
        public override XElement ToXElement()
        {
            return new XElement(XName, Attributes.ToArray());
        }

        /// <summary>
        /// Both sides must share an element name, and other is cast to MergedAttributeProperty, so
        /// a different subtype throws.
        /// </summary>
        internal override StyleProperty Merge(StyleProperty other)
        {
            Assert.That(XName == other.XName, nameof(XName) + " == " + nameof(other.XName));

            var a = ((MergedAttributeProperty)other)._attributes;
            // Merging by attribute name with the flag set lets other's attributes replace this
            // one's when names match.
            var b = _attributes.Merge(a, true);

            // The factory rebuilds the concrete type by name, so any new subclass must be added
            // there.
            return MergedAttributePropertyFactory.Create(XName, b.Values);
        }
    }
}
