namespace Lornetec.Docx.Model.Content.Math;

public class MathLimUpp : StyledMathElement
{    
    /// <summary>
    /// Revision is copied explicitly, so a clone carries the same revision mark.
    /// </summary>
    public MathLimUpp(MathLimUpp other) : base(other)
    {
        Revision = other.Revision;
    }

    /// <summary>
    /// Single() throws unless exactly one MathArgument child exists, so a limit without its base or
    /// with two fails on read.
    /// </summary>
    public MathArgument Argument => Elements<MathArgument>().Single();
    public MathLim Lim => Elements<MathLim>().Single();
    
    public override DocxContent Clone() => new MathLimUpp(this);
}
