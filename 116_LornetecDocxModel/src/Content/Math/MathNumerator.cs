/*
 * Holds a math argument written out as an m:num element, wrapping its children between the ArgPr
 * and CtrlPr properties inherited from MathArgument.
 */
using Lornetec.Docx.Model.Packaging;
using Lornetec.Xml;
using Lornetec.Docx.Schema.XNames;

namespace Lornetec.Docx.Model.Content.Math;

public class MathNumerator : MathArgument
{    
    /// <summary>
    /// An empty argument, as Word writes for an unused slot.
    /// </summary>
    public MathNumerator()
        : base(System.Array.Empty<IDocxContent>())
    {
    }

    public MathNumerator(IEnumerable<IDocxContent> content) : base(content)
    {
    }

    protected MathNumerator(MathArgument other) : base(other)
    {
    }
    
    public override DocxContent Clone() => new MathNumerator(this);
    /// <summary>
    /// The copy starts with no children but keeps ArgPr and CtrlPr, so its serialised wrapper
    /// matches the source.
    /// </summary>
    public override DocxContentContainer CloneWithoutChildren() => new MathNumerator([]){ ArgPr = ArgPr, CtrlPr = CtrlPr };

    public override IEnumerable<XElement> ToXElement(IModelPartContext part)
    {
        // ArgPr comes first and CtrlPr last, with every child's elements flattened between them; a
        // null property adds nothing to the element.
        yield return new XElement(M.num, ArgPr?.ToXElement(), 
            Elements().SelectMany(e => e.ToXElement(part)).ToArray(), 
            CtrlPr?.ToXElement());
    }
}
