namespace Lornetec.Docx.Model.Content.Math
{
    /// <summary>
    /// Read-only view of a math superscript (m:sup) argument.
    /// </summary>
    public interface IReadOnlyMathSup : IReadOnlyMathArgument
    {
    }
}
