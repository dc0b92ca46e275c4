using System;
using System.Linq;

namespace Lornetec.Docx.Model.Content.Math;

public class MathLimLow : StyledMathElement
{
    /// <summary>
    /// Single throws when the argument child is missing or repeated.
    /// </summary>
    public MathArgument Argument => Elements<MathArgument>().Single();
    public MathLim Lim => Elements<MathLim>().Single();

    public MathLimLow(MathLimLow other) : base(other)
    {
        // The copy keeps the source's revision mark.
        Revision = other.Revision;
    }

    public override DocxContent Clone()
    {
        return new MathLimLow(this);
    }
}
