using System.Collections.Generic;
using Lornetec.Docx.Schema;
using System;
using System.Linq;

namespace Lornetec.Docx.Model.Content.Math;

public class MathFraction : StyledMathElement
{
    /// <summary>
    /// Single throws unless exactly one numerator child exists.
    /// </summary>
    public MathNumerator Numerator => Elements<MathNumerator>().Single();
    public MathDenominator Denominator => Elements<MathDenominator>().Single();

    public MathFraction(MathFraction other) : base(other)
    {
        // The copy keeps the source's revision mark.
        Revision = other.Revision;
    }

    /// <summary>
    /// Children are added in schema order (m:f); the properties are written ahead of them.
    /// </summary>
    public MathFraction(MathNumerator num, MathDenominator den, MathElementProperties properties)
        : base(XNames.M.f, properties)
    {
        Add(num);
        Add(den);
    }

    /// <summary>
    /// Copies the name, properties and revision; the children only when withChildren is set.
    /// </summary>
    private MathFraction(MathFraction other, bool withChildren)
        : base(other, withChildren)
    {
    }

    public override DocxContentContainer CloneWithoutChildren() => new MathFraction(this, withChildren: false);

    public override DocxContent Clone()
    {
        return new MathFraction(this);
    }
}
