using System.Collections.Generic;
using Lornetec.Docx.Schema;
using System;
using System.Linq;

namespace Lornetec.Docx.Model.Content.Math;

public class MathLimLow : StyledMathElement
{
    /// <summary>
    /// Single throws when the argument child is missing or repeated.
    /// </summary>
    public MathArgument Argument => Elements<MathArgument>().Single(e => e is not MathLim);
    public MathLim Lim => Elements<MathLim>().Single();

    public MathLimLow(MathLimLow other) : base(other)
    {
        // The copy keeps the source's revision mark.
        Revision = other.Revision;
    }

    /// <summary>
    /// Children are added in schema order (m:limLow); the properties are written ahead of them.
    /// </summary>
    public MathLimLow(MathArgument argument, MathLim lim, MathElementProperties properties)
        : base(XNames.M.limLow, properties)
    {
        Add(argument);
        Add(lim);
    }

    /// <summary>
    /// Copies the name, properties and revision; the children only when withChildren is set.
    /// </summary>
    private MathLimLow(MathLimLow other, bool withChildren)
        : base(other, withChildren)
    {
    }

    public override DocxContentContainer CloneWithoutChildren() => new MathLimLow(this, withChildren: false);

    public override DocxContent Clone()
    {
        return new MathLimLow(this);
    }
}
