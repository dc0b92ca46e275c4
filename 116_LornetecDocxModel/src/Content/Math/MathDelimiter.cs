using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Model.Packaging;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Content.Math;

public class MathDelimiter : StyledMathElement
{
    /// <summary>
    /// Builds a fresh list on each read, so later changes to the children are not reflected in a
    /// list already taken.
    /// </summary>
    public IReadOnlyList<MathArgument> Arguments => Elements<MathArgument>().ToList();

    public MathDelimiter(MathDelimiter other) : base(other)
    {
        // Copies the revision mark so a clone keeps its tracked-change state.
        Revision = other.Revision;
    }

    /// <summary>
    /// Children are added in schema order (m:d); the properties are written ahead of them.
    /// </summary>
    public MathDelimiter(IEnumerable<MathArgument> arguments, MathElementProperties properties)
        : base(XNames.M.d, properties)
    {
        Add(arguments);
    }

    /// <summary>
    /// A delimiter around a single argument.
    /// </summary>
    public MathDelimiter(MathArgument argument, MathElementProperties properties)
        : this(new[] { argument }, properties)
    {
    }

    /// <summary>
    /// Copies the name, properties and revision; the children only when withChildren is set.
    /// </summary>
    private MathDelimiter(MathDelimiter other, bool withChildren)
        : base(other, withChildren)
    {
    }

    public override DocxContentContainer CloneWithoutChildren() => new MathDelimiter(this, withChildren: false);

    public override DocxContent Clone()
    {
        return new MathDelimiter(this);
    }
}
