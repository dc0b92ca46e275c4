/*
 * Holds a math argument written out as an m:sub element, placing its children between the ArgPr
 * and CtrlPr properties inherited from MathArgument.
 */
using Lornetec.Docx.Model.Packaging;
using Lornetec.Xml;
using Lornetec.Docx.Schema.XNames;

namespace Lornetec.Docx.Model.Content.Math;

public class MathSub : MathArgument
{
    /// <summary>
    /// An empty argument, as Word writes for an unused slot.
    /// </summary>
    public MathSub()
        : base(System.Array.Empty<IDocxContent>())
    {
    }

    public MathSub(IEnumerable<IDocxContent> content) : base(content)
    {
    }

    protected MathSub(MathArgument other) : base(other)
    {
    }

    public override DocxContent Clone() => new MathSub(this);

    /// <summary>
    /// Starts from an empty child list while carrying over ArgPr and CtrlPr, so the empty copy
    /// still serialises with the source's properties.
    /// </summary>
    public override DocxContentContainer CloneWithoutChildren() => new MathSub([]) { ArgPr = ArgPr, CtrlPr = CtrlPr };

    public override IEnumerable<XElement> ToXElement(IModelPartContext part)
    {
        // Order is fixed: ArgPr, then each child's output in sequence, then CtrlPr; either
        // property being null simply omits it.
        yield return new XElement(M.sub, ArgPr?.ToXElement(), 
            Elements().SelectMany(e => e.ToXElement(part)).ToArray(), 
            CtrlPr?.ToXElement());
    }
}
