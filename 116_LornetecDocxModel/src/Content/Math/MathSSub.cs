using System.Collections.Generic;
using Lornetec.Docx.Schema;
namespace Lornetec.Docx.Model.Content.Math;

public class MathSSub : StyledMathElement
{
    /// <summary>
    /// Both base and subscript must occur once; Single() throws otherwise.
    /// </summary>
    public MathArgument Argument => Elements<MathArgument>().Single();
    public MathSub Sub => Elements<MathSub>().Single();

    public MathSSub(MathSSub other) : base(other)
    {
        Revision = other.Revision;
    }

    /// <summary>
    /// Children are added in schema order (m:sSub); the properties are written ahead of them.
    /// </summary>
    public MathSSub(MathArgument argument, MathSub sub, MathElementProperties properties)
        : base(XNames.M.sSub, properties)
    {
        Add(argument);
        Add(sub);
    }

    /// <summary>
    /// Copies the name, properties and revision; the children only when withChildren is set.
    /// </summary>
    private MathSSub(MathSSub other, bool withChildren)
        : base(other, withChildren)
    {
    }

    public override DocxContentContainer CloneWithoutChildren() => new MathSSub(this, withChildren: false);

    public override DocxContent Clone() => new MathSSub(this);
}
