/*
 * Represents the m:lim argument, the limit slot used by lower-limit elements. It holds content
 * children plus ArgPr and CtrlPr from MathArgument. Clone goes through the protected base
 * constructor. CloneWithoutChildren returns an empty limit with the same properties. ToXElement
 * emits one m:lim element.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Model.Packaging;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Content.Math;

public class MathLim : MathArgument
{
    /// <summary>
    /// An empty argument, as Word writes for an unused slot.
    /// </summary>
    public MathLim()
        : base(System.Array.Empty<IDocxContent>())
    {
    }

    public MathLim(IEnumerable<IDocxContent> content)
        : base(content)
    {
    }

    protected MathLim(MathArgument other)
        : base(other)
    {
    }

    public override DocxContent Clone()
    {
        return new MathLim(this);
    }

    public override DocxContentContainer CloneWithoutChildren()
    {
        // The shell starts with an empty enumerable of content. ArgPr and CtrlPr are copied so
        // only the children differ from this instance.
        return new MathLim(Enumerable.Empty<IDocxContent>())
        {
            ArgPr = ArgPr,
            CtrlPr = CtrlPr
        };
    }

    public override IEnumerable<XElement> ToXElement(IModelPartContext part)
    {
        // Inside m:lim, ArgPr comes first, then all child output flattened by SelectMany, then
        // CtrlPr.
        yield return new XElement(XNames.M.lim,
            ArgPr?.ToXElement(),
            Elements().SelectMany(e => e.ToXElement(part)).ToArray(),
            CtrlPr?.ToXElement());
    }
}
