namespace Lornetec.Docx.Model.Content.Math
{
    /// <summary>
    /// Read-only view of a math subscript (m:sub) argument.
    /// </summary>
    public interface IReadOnlyMathSub : IReadOnlyMathArgument
    {
    }
}
