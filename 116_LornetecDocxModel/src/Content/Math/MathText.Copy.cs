namespace Lornetec.Docx.Model.Content.Math;

public partial class MathText
{
    /// <summary>
    /// Copies the text, the math and run styles, the revision, the redline-hidden flag and the
    /// run ids.
    /// </summary>
    protected MathText(MathText other)
        : this(other.Value)
    {
        MathStyle = other.MathStyle;
        Style = other.Style;
        Revision = other.Revision;
        RedlineHidden = other.RedlineHidden;
        RunIds = other.RunIds;
    }
}
