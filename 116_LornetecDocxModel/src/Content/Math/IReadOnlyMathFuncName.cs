namespace Lornetec.Docx.Model.Content.Math
{
    /// <summary>
    /// Read-only view of a math function name (m:fName) argument.
    /// </summary>
    public interface IReadOnlyMathFuncName : IReadOnlyMathArgument
    {
    }
}
