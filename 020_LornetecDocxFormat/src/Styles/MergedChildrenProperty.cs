using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using System;
using System.Collections.Generic;
using Lornetec.Xml;

namespace Lornetec.Docx.Format.Styles
{
    /// <summary>
    /// A base class for properties elements that need to be merged by merging
    /// pieces of content by element name.
    /// </summary>
    public abstract class MergedChildrenProperty : StyleProperty
    {
        /// <inheritdoc />
        protected MergedChildrenProperty(IEnumerable<IReadOnlyXElement> elements, XName name)
            : base(name: name, children: elements)
        {
        }

        /// <summary>
        /// A method for re-ordering the elements within an element any used by child classes.
        /// </summary>
        protected virtual IEnumerable<IReadOnlyXElement> Reorder(IEnumerable<IReadOnlyXElement> children)
        {
            return children;
        }

        /// <summary>
        /// The lookup of children of the element indexed by the localName.
        /// </summary>
        protected abstract IDictionary<string, IReadOnlyXElement> IndexedChildren { get; }

        /// <summary>
        /// Children are matched by local name, so a child in other with the same name takes the
        /// place of this one's.
        /// </summary>
        internal override StyleProperty Merge(StyleProperty other)
        {
            if (other is not MergedChildrenProperty otherProp)
                throw new ArgumentOutOfRangeException(nameof(other), other, "expected a MergedChildrenProperty");

            // Merging keeps dictionary order, so subclasses whose schema fixes child order must
            // override Reorder.
            var children = IndexedChildren.Merge(otherProp.IndexedChildren, true);

            // The factory rebuilds the concrete subclass from the element name.
            return MergedChildrenPropertyFactory.Create(XName, Reorder(children.Values));
        }
    }
}
