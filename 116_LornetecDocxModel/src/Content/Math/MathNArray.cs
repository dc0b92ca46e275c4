using System.Collections.Generic;
using Lornetec.Docx.Schema;
namespace Lornetec.Docx.Model.Content.Math;

public class MathNArray : StyledMathElement
{
    /// <summary>
    /// Sub and Sup must each appear exactly once; Single() throws if a limit is missing or doubled.
    /// </summary>
    public MathSub Sub => Elements<MathSub>().Single();
    public MathSup Sup => Elements<MathSup>().Single();
    
    public MathArgument Argument => Elements<MathArgument>().Single();

    public MathNArray(MathNArray other) : base(other)
    {
        Revision = other.Revision;
    }

    /// <summary>
    /// Children are added in schema order (m:nary); the properties are written ahead of them.
    /// </summary>
    public MathNArray(MathSub sub, MathSup sup, MathArgument argument, MathElementProperties properties)
        : base(XNames.M.nary, properties)
    {
        Add(sub);
        Add(sup);
        Add(argument);
    }

    /// <summary>
    /// Copies the name, properties and revision; the children only when withChildren is set.
    /// </summary>
    private MathNArray(MathNArray other, bool withChildren)
        : base(other, withChildren)
    {
    }

    public override DocxContentContainer CloneWithoutChildren() => new MathNArray(this, withChildren: false);

    public override DocxContent Clone() => new MathNArray(this);
}
