using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Model.Content.Math;
using Lornetec.Docx.Model.Packaging;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Content
{
    /// <summary>
    /// Math paragraph.
    /// </summary>
    public class OMathParagraph : DocxContentContainer, IParagraphContent, IRevisionPropagator
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="OMathParagraph"/> class.
        /// </summary>
        /// <param name="content"><see cref="IDocxContent"/> collection with content.</param>
        /// <param name="mathParaPr"><c>MathParaPr</c> configuration.</param>
        /// <summary>
        /// Copies the math paragraph properties and the math zones.
        /// </summary>
        protected OMathParagraph(OMathParagraph other)
            : this(other.Elements<OMath>(), other.MathParaPr)
        {
        }

        public OMathParagraph(IEnumerable<OMath> content, MathElementProperties mathParaPr)
        {
            // MathParaPr has no setter, so it is fixed here; it may be null, and serialization
            // then omits it.
            MathParaPr = mathParaPr;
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
        public override DocxContent Clone() => new OMathParagraph(this.Elements<OMath>(), this.MathParaPr);

        /// <inheritdoc />
        public override DocxContentContainer CloneWithoutChildren() => new OMathParagraph(Enumerable.Empty<OMath>(), this.MathParaPr);

        /// <summary>
        /// Paragraph with equations properties.
        /// </summary>
        public MathElementProperties MathParaPr { get; }

        DocxContent IRevisionPropagator.SetRevision(Revision tag) => this.SetRevision(tag);

        /// <summary>
        /// Set revision tag on itself and push it down to children if possible.
        /// </summary>
        /// <param name="tag">Revision information.</param>
        /// <returns>This instance with revision set..</returns>
        public virtual OMathParagraph SetRevision(Revision tag)
        {
            // The math paragraph keeps no revision of its own; the tag only reaches children that
            // take one, usually OMath blocks, which pass it on further.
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
            // The m:oMathParaPr properties must come before the m:oMath children. When MathParaPr
            // is null, the null content is ignored and only the children are written.
            XElement xml =
                new XElement(
                    XNames.M.oMathPara,
                    this.MathParaPr?.ToXElement(),
                    this.Elements()
                        .Select(e => e.ToXElement(part))
                        .ToArray());

            yield return xml;
        }
    }
}
