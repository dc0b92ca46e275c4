namespace Lornetec.Docx.Model.Content.Math;

public class MathNArray : StyledMathElement
{
    /// <summary>
    /// Sub and Sup must each appear exactly once; Single() throws if a limit is missing or doubled.
    /// </summary>
    public MathSub Sub => Elements<MathSub>().Single();
    public MathSup Sup => Elements<MathSup>().Single();
    
    public MathArgument Argument => Elements<MathArgument>().Single();

    public MathNArray(MathNArray other) : base(other)
    {
        Revision = other.Revision;
    }

    public override DocxContent Clone() => new MathNArray(this);
}
