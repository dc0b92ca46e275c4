using System.Collections.Generic;
using Lornetec.Docx.Schema;
namespace Lornetec.Docx.Model.Content.Math;

public class MathSPre : StyledMathElement
{
    /// <summary>
    /// Pre-scripts need exactly one Sub and one Sup, or Single() throws.
    /// </summary>
    public MathSub Sub => Elements<MathSub>().Single();
    public MathSup Sup => Elements<MathSup>().Single();
    
    public MathArgument Argument => Elements<MathArgument>().Single();

    /// <summary>
    /// Revision is copied so the cloned pre-script keeps its revision mark.
    /// </summary>
    public MathSPre(MathSPre other) : base(other)
    {
        Revision = other.Revision;
    }

    /// <summary>
    /// Children are added in schema order (m:sPre); the properties are written ahead of them.
    /// </summary>
    public MathSPre(MathSub sub, MathSup sup, MathArgument argument, MathElementProperties properties)
        : base(XNames.M.sPre, properties)
    {
        Add(sub);
        Add(sup);
        Add(argument);
    }

    /// <summary>
    /// Copies the name, properties and revision; the children only when withChildren is set.
    /// </summary>
    private MathSPre(MathSPre other, bool withChildren)
        : base(other, withChildren)
    {
    }

    public override DocxContentContainer CloneWithoutChildren() => new MathSPre(this, withChildren: false);

    public override DocxContent Clone() => new MathSPre(this);
}
