using System;
using System.Linq;

namespace Lornetec.Docx.Model.Content.Math;

public class MathGroupChr : StyledMathElement
{
    /// <summary>
    /// Throws unless exactly one argument child exists.
    /// </summary>
    public MathArgument Argument => Elements<MathArgument>().Single();

    public MathGroupChr(MathGroupChr other) : base(other)
    {
        // Clone keeps the revision mark.
        Revision = other.Revision;
    }

    public override DocxContent Clone()
    {
        return new MathGroupChr(this);
    }
}
