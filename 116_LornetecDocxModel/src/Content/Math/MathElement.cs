using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Model.Packaging;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Content.Math;

public abstract class MathElement : DocxContentContainer, IRevisable, IRevisionPropagator
{
    protected readonly XName Name;

    public Revision Revision { get; protected set; }

    protected MathElement(XName name)
    {
        Name = name;
    }

    /// <summary>
    /// Copies the name and revision, and the children when withChildren is set (children that
    /// already have a parent are cloned as they are added).
    /// </summary>
    protected MathElement(MathElement other, bool withChildren = true)
        : this(other.Name)
    {
        Revision = other.Revision;
        if (withChildren)
        {
            Add(other.Elements());
        }
    }

    public DocxContent SetRevision(Revision tag)
    {
        Revision = tag;
        // A null revision clears this element's mark but leaves the marks already set on its
        // children.
        if (tag is null)
        {
            return this;
        }

        // Only direct children of MathArgument children are stamped, not the math element's other
        // children.
        foreach (var revisionPropagator in Elements<MathArgument>().SelectMany(arg => arg.Elements<IRevisionPropagator>()))
        {
            revisionPropagator.SetRevision(tag);
        }

        return this;
    }

    public override IEnumerable<XElement> ToXElement(IModelPartContext part)
    {
        // Each child yields a sequence; XElement flattens those sequences into child nodes.
        yield return new XElement(Name, Elements().Select(e => e.ToXElement(part)).ToArray());
    }
}
