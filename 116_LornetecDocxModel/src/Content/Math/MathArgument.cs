using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Model.Extensions;
using Lornetec.Docx.Model.Packaging;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Content.Math
{
    /// <summary>
    /// The m:e argument of a maths element, holding its content between optional argument and
    /// control properties.
    /// </summary>
    public class MathArgument : DocxContentContainer, IRevisionPropagator
    {
        public MathElementProperties ArgPr { get; init; }
        public MathElementProperties CtrlPr { get; init; }

        public MathArgument(IEnumerable<IDocxContent> content)
        {
            Add(content);
        }

        /// <summary>
        /// An empty argument, as Word writes for an unused slot (for example an empty m:e).
        /// </summary>
        public MathArgument()
        {
        }

        /// <summary>
        /// Copies the argument and control properties and the children (children that already
        /// have a parent are cloned as they are added).
        /// </summary>
        protected MathArgument(MathArgument other)
            : this(other.Elements())
        {
            ArgPr = other.ArgPr;
            CtrlPr = other.CtrlPr;
        }

        public DocxContent SetRevision(Revision tag)
        {
            // A null tag leaves every child's revision as it is.
            if (tag is null)
            {
                return this;
            }

            // Only children that can take a revision get it; other content is skipped.
            foreach (var item in Elements<IRevisionPropagator>())
            {
                item.SetRevision(tag);
            }
            return this;
        }

        public override DocxContent Clone() => new MathArgument(this);

        /// <summary>
        /// Keeps both property sets so that a rebuilt argument writes the same properties.
        /// </summary>
        public override DocxContentContainer CloneWithoutChildren() => new MathArgument(Array.Empty<IDocxContent>())
        {
            ArgPr = this.ArgPr,
            CtrlPr = this.CtrlPr,
        };

        public override IEnumerable<XElement> ToXElement(IModelPartContext part)
        {
            // Argument properties come first and control properties last, with the content in
            // between.
            yield return new XElement(XNames.M.e,
                ArgPr?.ToXElement(null),
                this.Elements()
                    .SelectMany(e => e.ToXElement(part))
                    .ToArray(),
                CtrlPr?.ToXElement(null)
            );
        }
    }
}
