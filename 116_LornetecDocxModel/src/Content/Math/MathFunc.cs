using System.Collections.Generic;
using Lornetec.Docx.Schema;
using System;
using System.Linq;

namespace Lornetec.Docx.Model.Content.Math;

public class MathFunc : StyledMathElement
{
    /// <summary>
    /// Single throws if the function does not have exactly one name child.
    /// </summary>
    public MathFuncName FuncName => Elements<MathFuncName>().Single();
    public MathArgument Argument => Elements<MathArgument>().Single(e => e is not MathFuncName);

    public MathFunc(MathFunc other) : base(other)
    {
        // The revision mark is carried onto the clone.
        Revision = other.Revision;
    }

    /// <summary>
    /// Children are added in schema order (m:func); the properties are written ahead of them.
    /// </summary>
    public MathFunc(MathFuncName name, MathArgument argument, MathElementProperties properties)
        : base(XNames.M.func, properties)
    {
        Add(name);
        Add(argument);
    }

    /// <summary>
    /// Copies the name, properties and revision; the children only when withChildren is set.
    /// </summary>
    private MathFunc(MathFunc other, bool withChildren)
        : base(other, withChildren)
    {
    }

    public override DocxContentContainer CloneWithoutChildren() => new MathFunc(this, withChildren: false);

    public override DocxContent Clone()
    {
        return new MathFunc(this);
    }
}
