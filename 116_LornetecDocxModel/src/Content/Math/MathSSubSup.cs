namespace Lornetec.Docx.Model.Content.Math;

public class MathSSubSup : StyledMathElement
{
    /// <summary>
    /// Each of argument, sub and sup must occur exactly once, or reading throws.
    /// </summary>
    public MathArgument Argument => Elements<MathArgument>().Single();
    public MathSub Sub => Elements<MathSub>().Single();
    public MathSup Sup => Elements<MathSup>().Single();

    /// <summary>
    /// The clone keeps the source's revision mark for comparison output.
    /// </summary>
    public MathSSubSup(MathSSubSup other) : base(other)
    {
        Revision = other.Revision;
    }

    public override DocxContent Clone() => new MathSSubSup(this);
}
