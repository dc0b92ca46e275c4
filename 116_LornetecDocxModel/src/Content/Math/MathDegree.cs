/*
 * Represents the m:deg argument slot of a math expression: content children, plus ArgPr and CtrlPr
 * inherited from MathArgument. Clone copies through the protected MathArgument constructor.
 * CloneWithoutChildren builds an empty degree and carries both property values over. Serialization
 * emits exactly one m:deg element.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Model.Packaging;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Content.Math;

public class MathDegree : MathArgument
{
    /// <summary>
    /// An empty argument, as Word writes for an unused slot.
    /// </summary>
    public MathDegree()
        : base(System.Array.Empty<IDocxContent>())
    {
    }

    public MathDegree(IEnumerable<IDocxContent> content)
        : base(content)
    {
    }

    protected MathDegree(MathArgument other)
        : base(other)
    {
    }

    public override DocxContent Clone()
    {
        return new MathDegree(this);
    }

    public override DocxContentContainer CloneWithoutChildren()
    {
        // Only the children are left out; ArgPr and CtrlPr are set so the copy keeps this
        // argument's formatting.
        return new MathDegree(Array.Empty<IDocxContent>())
        {
            ArgPr = ArgPr,
            CtrlPr = CtrlPr
        };
    }

    public override IEnumerable<XElement> ToXElement(IModelPartContext part)
    {
        // Within m:deg the order is ArgPr, then the children's output, then CtrlPr. SelectMany
        // flattens children that yield several elements each.
        yield return new XElement(XNames.M.deg,
            ArgPr?.ToXElement(),
            Elements().SelectMany(e => e.ToXElement(part)).ToArray(),
            CtrlPr?.ToXElement());
    }
}
