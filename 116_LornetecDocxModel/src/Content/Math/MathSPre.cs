namespace Lornetec.Docx.Model.Content.Math;

public class MathSPre : StyledMathElement
{
    /// <summary>
    /// Pre-scripts need exactly one Sub and one Sup, or Single() throws.
    /// </summary>
    public MathSub Sub => Elements<MathSub>().Single();
    public MathSup Sup => Elements<MathSup>().Single();
    
    public MathArgument Argument => Elements<MathArgument>().Single();

    /// <summary>
    /// Revision is copied so the cloned pre-script keeps its revision mark.
    /// </summary>
    public MathSPre(MathSPre other) : base(other)
    {
        Revision = other.Revision;
    }

    public override DocxContent Clone() => new MathSPre(this);
}
