using System;
using System.Linq;

namespace Lornetec.Docx.Model.Content.Math;

public class MathFunc : StyledMathElement
{
    /// <summary>
    /// Single throws if the function does not have exactly one name child.
    /// </summary>
    public MathFuncName FuncName => Elements<MathFuncName>().Single();
    public MathArgument Argument => Elements<MathArgument>().Single();

    public MathFunc(MathFunc other) : base(other)
    {
        // The revision mark is carried onto the clone.
        Revision = other.Revision;
    }

    public override DocxContent Clone()
    {
        return new MathFunc(this);
    }
}
