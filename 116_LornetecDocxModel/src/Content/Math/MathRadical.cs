namespace Lornetec.Docx.Model.Content.Math;

public class MathRadical : StyledMathElement
{
    /// <summary>
    /// Degree is required by Single(); a radical with no degree element throws here.
    /// </summary>
    public MathDegree Degree => Elements<MathDegree>().Single();
    public MathArgument Argument => Elements<MathArgument>().Single();

    public MathRadical(MathRadical other) : base(other)
    {
        Revision = other.Revision;
    }

    public override DocxContent Clone() => new MathRadical(this);
}
