using System.Collections.Generic;
using Lornetec.Docx.Schema;
namespace Lornetec.Docx.Model.Content.Math;

public class MathMatrix : StyledMathElement
{
    /// <summary>
    /// Each read builds a new list from the current children, so it never reflects later changes.
    /// </summary>
    public IReadOnlyList<MathMatrixRow> Rows => Elements<MathMatrixRow>().ToList();

    /// <summary>
    /// The copy keeps the source's revision so compared documents still show the change.
    /// </summary>
    public MathMatrix(MathMatrix other) : base(other)
    {
        Revision = other.Revision;
    }

    /// <summary>
    /// Children are added in schema order (m:m); the properties are written ahead of them.
    /// </summary>
    public MathMatrix(IEnumerable<MathMatrixRow> rows, MathElementProperties properties)
        : base(XNames.M.m, properties)
    {
        Add(rows);
    }

    /// <summary>
    /// Copies the name, properties and revision; the children only when withChildren is set.
    /// </summary>
    private MathMatrix(MathMatrix other, bool withChildren)
        : base(other, withChildren)
    {
    }

    public override DocxContentContainer CloneWithoutChildren() => new MathMatrix(this, withChildren: false);

    public override DocxContent Clone() => new MathMatrix(this);
}
