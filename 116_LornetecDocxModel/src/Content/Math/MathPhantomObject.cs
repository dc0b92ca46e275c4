using System.Collections.Generic;
using Lornetec.Docx.Schema;
namespace Lornetec.Docx.Model.Content.Math;

public class MathPhantomObject : StyledMathElement
{
    /// <summary>
    /// Throws unless the phantom holds exactly one argument.
    /// </summary>
    public MathArgument Argument => Elements<MathArgument>().Single();
    
    public MathPhantomObject(MathPhantomObject other) : base(other)
    {
        Revision = other.Revision;
    }

    /// <summary>
    /// Children are added in schema order (m:phant); the properties are written ahead of them.
    /// </summary>
    public MathPhantomObject(MathArgument argument, MathElementProperties properties)
        : base(XNames.M.phant, properties)
    {
        Add(argument);
    }

    /// <summary>
    /// Copies the name, properties and revision; the children only when withChildren is set.
    /// </summary>
    private MathPhantomObject(MathPhantomObject other, bool withChildren)
        : base(other, withChildren)
    {
    }

    public override DocxContentContainer CloneWithoutChildren() => new MathPhantomObject(this, withChildren: false);

    public override DocxContent Clone() => new MathPhantomObject(this);
}
