using Lornetec.Docx.Schema;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lornetec.Docx.Model.Content.Math;

public class MathEqArray : StyledMathElement
{
    /// <summary>
    /// Re-queried on each access; the order follows the children.
    /// </summary>
    public IReadOnlyList<MathArgument> Arguments => Elements<MathArgument>().ToList();

    public MathEqArray(MathEqArray other) : base(other)
    {
        // Keeps the tracked-change mark on the copy.
        Revision = other.Revision;
    }

    /// <summary>
    /// Children are added in schema order (m:eqArr); the properties are written ahead of them.
    /// </summary>
    public MathEqArray(IEnumerable<MathArgument> arguments, MathElementProperties properties)
        : base(XNames.M.eqArr, properties)
    {
        Add(arguments);
    }

    /// <summary>
    /// Copies the name, properties and revision; the children only when withChildren is set.
    /// </summary>
    private MathEqArray(MathEqArray other, bool withChildren)
        : base(other, withChildren)
    {
    }

    public override DocxContentContainer CloneWithoutChildren() => new MathEqArray(this, withChildren: false);

    public override DocxContent Clone()
    {
        return new MathEqArray(this);
    }
}
