namespace Lornetec.Docx.Model.Content.Math;

public class MathSSup : StyledMathElement
{
    /// <summary>
    /// Base and superscript must occur once each; Single() throws otherwise.
    /// </summary>
    public MathArgument Argument => Elements<MathArgument>().Single();
    public MathSup Sup => Elements<MathSup>().Single();

    public MathSSup(MathSSup other) : base(other)
    {
        Revision = other.Revision;
    }

    public override DocxContent Clone() => new MathSSup(this);
}
