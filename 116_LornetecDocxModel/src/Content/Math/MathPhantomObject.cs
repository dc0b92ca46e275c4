namespace Lornetec.Docx.Model.Content.Math;

public class MathPhantomObject : StyledMathElement
{
    /// <summary>
    /// Throws unless the phantom holds exactly one argument.
    /// </summary>
    public MathArgument Argument => Elements<MathArgument>().Single();
    
    public MathPhantomObject(MathPhantomObject other) : base(other)
    {
        Revision = other.Revision;
    }
    
    public override DocxContent Clone() => new MathPhantomObject(this);
}
