using System.Collections.Generic;
using Lornetec.Docx.Schema;
namespace Lornetec.Docx.Model.Content.Math;

public class MathLimUpp : StyledMathElement
{    
    /// <summary>
    /// Revision is copied explicitly, so a clone carries the same revision mark.
    /// </summary>
    public MathLimUpp(MathLimUpp other) : base(other)
    {
        Revision = other.Revision;
    }

    /// <summary>
    /// Single() throws unless exactly one MathArgument child exists, so a limit without its base or
    /// with two fails on read.
    /// </summary>
    public MathArgument Argument => Elements<MathArgument>().Single();
    public MathLim Lim => Elements<MathLim>().Single();

    /// <summary>
    /// Children are added in schema order (m:limUpp); the properties are written ahead of them.
    /// </summary>
    public MathLimUpp(MathArgument argument, MathLim lim, MathElementProperties properties)
        : base(XNames.M.limUpp, properties)
    {
        Add(argument);
        Add(lim);
    }

    /// <summary>
    /// Copies the name, properties and revision; the children only when withChildren is set.
    /// </summary>
    private MathLimUpp(MathLimUpp other, bool withChildren)
        : base(other, withChildren)
    {
    }

    public override DocxContentContainer CloneWithoutChildren() => new MathLimUpp(this, withChildren: false);

    public override DocxContent Clone() => new MathLimUpp(this);
}
