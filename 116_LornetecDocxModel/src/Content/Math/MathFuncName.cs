/*
 * Represents the m:fName argument, the name part of a math function. It holds content children
 * along with ArgPr and CtrlPr from MathArgument. Clone copies via the protected constructor.
 * CloneWithoutChildren yields an empty name carrying the same properties. Serialization writes one
 * m:fName element.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Model.Packaging;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Content.Math;

public class MathFuncName : MathArgument
{
    /// <summary>
    /// An empty argument, as Word writes for an unused slot.
    /// </summary>
    public MathFuncName()
        : base(System.Array.Empty<IDocxContent>())
    {
    }

    public MathFuncName(IEnumerable<IDocxContent> content)
        : base(content)
    {
    }

    protected MathFuncName(MathArgument other)
        : base(other)
    {
    }

    public override DocxContent Clone()
    {
        return new MathFuncName(this);
    }

    public override DocxContentContainer CloneWithoutChildren()
    {
        // Only the children are omitted. ArgPr and CtrlPr are copied over so the shell keeps the
        // original's properties.
        return new MathFuncName(Array.Empty<IDocxContent>())
        {
            ArgPr = ArgPr,
            CtrlPr = CtrlPr
        };
    }

    public override IEnumerable<XElement> ToXElement(IModelPartContext part)
    {
        // Writes m:fName with ArgPr first, then each child's elements flattened in order, then
        // CtrlPr.
        yield return new XElement(XNames.M.fName,
            ArgPr?.ToXElement(),
            Elements().SelectMany(e => e.ToXElement(part)).ToArray(),
            CtrlPr?.ToXElement());
    }
}
