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

    public override DocxContent Clone() => new MathMatrixRow(this);
}
