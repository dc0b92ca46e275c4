using System;
using System.Collections.Generic;
using System.Linq;

namespace Lornetec.Docx.Model.Content.Math;

public class MathEqArray : StyledMathElement
{
    /// <summary>
    /// Re-queried on each access; the order follows the children.
    /// </summary>
    public IReadOnlyList<MathArgument> Arguments => Elements<MathArgument>().ToList();

    public MathEqArray(MathEqArray other) : base(other)
    {
        // Keeps the tracked-change mark on the copy.
        Revision = other.Revision;
    }

    public override DocxContent Clone()
    {
        return new MathEqArray(this);
    }
}
