namespace Lornetec.Docx.Model.Content.Math;

public class MathSSub : StyledMathElement
{
    /// <summary>
    /// Both base and subscript must occur once; Single() throws otherwise.
    /// </summary>
    public MathArgument Argument => Elements<MathArgument>().Single();
    public MathSub Sub => Elements<MathSub>().Single();

    public MathSSub(MathSSub other) : base(other)
    {
        Revision = other.Revision;
    }

    public override DocxContent Clone() => new MathSSub(this);
}
