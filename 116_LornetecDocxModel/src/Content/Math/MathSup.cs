/*
 * Holds a math argument written out as an m:sup element, with its children placed between the
 * ArgPr and CtrlPr properties from MathArgument.
 */
using Lornetec.Docx.Model.Packaging;
using Lornetec.Xml;
using Lornetec.Docx.Schema.XNames;

namespace Lornetec.Docx.Model.Content.Math;

public class MathSup : MathArgument
{
    /// <summary>
    /// An empty argument, as Word writes for an unused slot.
    /// </summary>
    public MathSup()
        : base(System.Array.Empty<IDocxContent>())
    {
    }

    public MathSup(IEnumerable<IDocxContent> content) : base(content)
    {
    }

    protected MathSup(MathArgument other) : base(other)
    {
    }

    public override DocxContent Clone() => new MathSup(this);
    /// <summary>
    /// Builds an empty MathSup that shares ArgPr and CtrlPr with this one; children are left for
    /// the caller to add.
    /// </summary>
    public override DocxContentContainer CloneWithoutChildren() => new MathSup([]){ ArgPr = ArgPr, CtrlPr = CtrlPr };

    public override IEnumerable<XElement> ToXElement(IModelPartContext part)
    {
        // ArgPr leads, CtrlPr trails, and the children's elements sit between them in order; null
        // properties contribute nothing.
        yield return new XElement(M.sup, ArgPr?.ToXElement(),  
            Elements().SelectMany(e => e.ToXElement(part)).ToArray(), 
            CtrlPr?.ToXElement());
    }
}
