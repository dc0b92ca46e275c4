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

    public override DocxContent Clone()
    {
        return new MathDelimiter(this);
    }
}
