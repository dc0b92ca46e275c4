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

    public override DocxContent Clone() => new MathMatrix(this);
}
