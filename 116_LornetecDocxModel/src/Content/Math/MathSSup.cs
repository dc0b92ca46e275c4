using System.Collections.Generic;
using Lornetec.Docx.Schema;
namespace Lornetec.Docx.Model.Content.Math;

public class MathSSup : StyledMathElement
{
    /// <summary>
    /// Base and superscript must occur once each; Single() throws otherwise.
    /// </summary>
    public MathArgument Argument => Elements<MathArgument>().Single();
    public MathSup Sup => Elements<MathSup>().Single();

    public MathSSup(MathSSup other) : base(other)
    {
        Revision = other.Revision;
    }

    /// <summary>
    /// Children are added in schema order (m:sSup); the properties are written ahead of them.
    /// </summary>
    public MathSSup(MathArgument argument, MathSup sup, MathElementProperties properties)
        : base(XNames.M.sSup, properties)
    {
        Add(argument);
        Add(sup);
    }

    /// <summary>
    /// Copies the name, properties and revision; the children only when withChildren is set.
    /// </summary>
    private MathSSup(MathSSup other, bool withChildren)
        : base(other, withChildren)
    {
    }

    public override DocxContentContainer CloneWithoutChildren() => new MathSSup(this, withChildren: false);

    public override DocxContent Clone() => new MathSSup(this);
}
