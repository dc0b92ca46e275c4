using System.Collections.Generic;
using Lornetec.Docx.Schema;
using System;
using System.Linq;

namespace Lornetec.Docx.Model.Content.Math;

public class MathGroupChr : StyledMathElement
{
    /// <summary>
    /// Throws unless exactly one argument child exists.
    /// </summary>
    public MathArgument Argument => Elements<MathArgument>().Single();

    public MathGroupChr(MathGroupChr other) : base(other)
    {
        // Clone keeps the revision mark.
        Revision = other.Revision;
    }

    /// <summary>
    /// Children are added in schema order (m:groupChr); the properties are written ahead of them.
    /// </summary>
    public MathGroupChr(MathArgument argument, MathElementProperties properties)
        : base(XNames.M.groupChr, properties)
    {
        Add(argument);
    }

    /// <summary>
    /// Copies the name, properties and revision; the children only when withChildren is set.
    /// </summary>
    private MathGroupChr(MathGroupChr other, bool withChildren)
        : base(other, withChildren)
    {
    }

    public override DocxContentContainer CloneWithoutChildren() => new MathGroupChr(this, withChildren: false);

    public override DocxContent Clone()
    {
        return new MathGroupChr(this);
    }
}
