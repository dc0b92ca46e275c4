/*
 * Represents the m:den argument of a math fraction. It holds content children, plus ArgPr and
 * CtrlPr from MathArgument. Clone copies through the protected base constructor.
 * CloneWithoutChildren starts empty but keeps both properties. ToXElement writes a single m:den
 * element.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Model.Packaging;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Content.Math;

public class MathDenominator : MathArgument
{
    /// <summary>
    /// An empty argument, as Word writes for an unused slot.
    /// </summary>
    public MathDenominator()
        : base(System.Array.Empty<IDocxContent>())
    {
    }

    public MathDenominator(IEnumerable<IDocxContent> content)
        : base(content)
    {
    }

    protected MathDenominator(MathArgument other)
        : base(other)
    {
    }

    public override DocxContent Clone()
    {
        return new MathDenominator(this);
    }

    public override DocxContentContainer CloneWithoutChildren()
    {
        // The empty instance receives ArgPr and CtrlPr, so a later caller can refill the children
        // without losing properties.
        return new MathDenominator(Array.Empty<IDocxContent>())
        {
            ArgPr = ArgPr,
            CtrlPr = CtrlPr
        };
    }

    public override IEnumerable<XElement> ToXElement(IModelPartContext part)
    {
        // Output order is argument properties, then the flattened child elements, then control
        // properties. ToArray evaluates the children before the element is built.
        yield return new XElement(XNames.M.den,
            ArgPr?.ToXElement(),
            Elements().SelectMany(e => e.ToXElement(part)).ToArray(),
            CtrlPr?.ToXElement());
    }
}
