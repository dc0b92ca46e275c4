using System.Collections.Generic;
using Lornetec.Docx.Schema;
namespace Lornetec.Docx.Model.Content.Math;

public class MathMatrixRow : MathElement
{
    /// <summary>
    /// Cells come back in child order, and a new list is built on every access.
    /// </summary>
    public IReadOnlyList<MathArgument> Values => Elements<MathArgument>().ToList();
    
    public MathMatrixRow(MathMatrixRow other) : base(other)
    {
        Revision = other.Revision;
    }

    /// <summary>
    /// Children are added in schema order (m:mr); the properties are written ahead of them.
    /// </summary>
    /// <summary>
    /// An empty matrix row.
    /// </summary>
    public MathMatrixRow()
        : base(XNames.M.mr)
    {
    }

    public MathMatrixRow(IEnumerable<MathArgument> values)
        : base(XNames.M.mr)
    {
        Add(values);
    }

    /// <summary>
    /// Copies the name, properties and revision; the children only when withChildren is set.
    /// </summary>
    private MathMatrixRow(MathMatrixRow other, bool withChildren)
        : base(other, withChildren)
    {
    }

    public override DocxContentContainer CloneWithoutChildren() => new MathMatrixRow(this, withChildren: false);

    public override DocxContent Clone() => new MathMatrixRow(this);
}
