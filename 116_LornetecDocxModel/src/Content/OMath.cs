using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Model.Packaging;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Content
{
    /// <summary>
    /// Math.
    /// </summary>
    public class OMath : DocxContentContainer, IParagraphContent, IRevisionPropagator
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="OMath"/> class.
        /// </summary>
        /// <param name="content"><see cref="IDocxContent"/> collection with content.</param>
        /// <summary>
        /// Copies the children (children that already have a parent are cloned as they are added).
        /// </summary>
        protected OMath(OMath other)
            : this(other.Elements())
        {
        }

        public OMath(IEnumerable<IDocxContent> content)
        {
            this.Add(content);
        }

        /// <summary>
        /// Duplicate this instance.
        /// </summary>
        /// <remarks>
        /// For <see cref="DocxContentContainer"/> subclasses, this method also returns all of the children
        /// contained within it.  For clone containers without children, use <see cref="CloneWithoutChildren"/>.
        /// </remarks>
        /// <returns>Returns a clone of the instance.</returns>
        public override DocxContent Clone() => new OMath(this);

        /// <inheritdoc />
        public override DocxContentContainer CloneWithoutChildren() => new OMath(System.Array.Empty<IDocxContent>());

        /// <summary>
        /// The explicit interface member forwards to the public virtual method, so an override in a
        /// subclass also handles calls made through the interface.
        /// </summary>
        DocxContent IRevisionPropagator.SetRevision(Revision tag) => this.SetRevision(tag);

        /// <summary>
        /// Set revision tag on itself and push it down to children if possible.
        /// </summary>
        /// <param name="tag">Revision information.</param>
        /// <returns>This instance with revision set..</returns>
        public virtual OMath SetRevision(Revision tag)
        {
            // Only children that take a revision get the tag; other children are left as they are.
            // The math block keeps no revision of its own.
            foreach (IRevisionPropagator elem in this.Elements<IRevisionPropagator>())
            {
                elem.SetRevision(tag);
            }

            return this;
        }

        /// <inheritdoc />
        public override IEnumerable<XElement> ToXElement(
            IModelPartContext part)
        {
            // The children are serialized first and then wrapped in one m:oMath element, so a
            // block with no children still yields an empty m:oMath.
            XElement xml =
                new XElement(
                    XNames.M.oMath,
                    this.Elements()
                        .Select(e => e.ToXElement(part))
                        .ToArray());

            // Math runs are built as w:r by their own serializer, so after the whole subtree is
            // built every w:r descendant is renamed to m:r to fit inside m:oMath. This catches
            // runs nested at any depth.
            xml.Descendants(XNames.W.r)
                .ToList()
                .ForEach(r => r.Name = XNames.M.r);

            yield return xml;
        }
    }
}
