using System.Collections.Generic;
using Lornetec.Docx.Schema;
namespace Lornetec.Docx.Model.Content.Math;

public class MathRadical : StyledMathElement
{
    /// <summary>
    /// Degree is required by Single(); a radical with no degree element throws here.
    /// </summary>
    public MathDegree Degree => Elements<MathDegree>().Single();
    public MathArgument Argument => Elements<MathArgument>().Single();

    public MathRadical(MathRadical other) : base(other)
    {
        Revision = other.Revision;
    }

    /// <summary>
    /// Children are added in schema order (m:rad); the properties are written ahead of them.
    /// </summary>
    public MathRadical(MathDegree deg, MathArgument argument, MathElementProperties properties)
        : base(XNames.M.rad, properties)
    {
        Add(deg);
        Add(argument);
    }

    /// <summary>
    /// Copies the name, properties and revision; the children only when withChildren is set.
    /// </summary>
    private MathRadical(MathRadical other, bool withChildren)
        : base(other, withChildren)
    {
    }

    public override DocxContentContainer CloneWithoutChildren() => new MathRadical(this, withChildren: false);

    public override DocxContent Clone() => new MathRadical(this);
}
