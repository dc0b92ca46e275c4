using System.Collections.Generic;
using Lornetec.Docx.Schema;
namespace Lornetec.Docx.Model.Content.Math;

public class MathSSubSup : StyledMathElement
{
    /// <summary>
    /// Each of argument, sub and sup must occur exactly once, or reading throws.
    /// </summary>
    public MathArgument Argument => Elements<MathArgument>().Single();
    public MathSub Sub => Elements<MathSub>().Single();
    public MathSup Sup => Elements<MathSup>().Single();

    /// <summary>
    /// The clone keeps the source's revision mark for comparison output.
    /// </summary>
    public MathSSubSup(MathSSubSup other) : base(other)
    {
        Revision = other.Revision;
    }

    /// <summary>
    /// Children are added in schema order (m:sSubSup); the properties are written ahead of them.
    /// </summary>
    public MathSSubSup(MathArgument argument, MathSub sub, MathSup sup, MathElementProperties properties)
        : base(XNames.M.sSubSup, properties)
    {
        Add(argument);
        Add(sub);
        Add(sup);
    }

    /// <summary>
    /// Copies the name, properties and revision; the children only when withChildren is set.
    /// </summary>
    private MathSSubSup(MathSSubSup other, bool withChildren)
        : base(other, withChildren)
    {
    }

    public override DocxContentContainer CloneWithoutChildren() => new MathSSubSup(this, withChildren: false);

    public override DocxContent Clone() => new MathSSubSup(this);
}
