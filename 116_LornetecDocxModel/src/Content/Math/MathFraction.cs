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

    public override DocxContent Clone()
    {
        return new MathFraction(this);
    }
}
