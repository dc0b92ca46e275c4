namespace Lornetec.Docx.Model.Content.Math
{
    /// <summary>
    /// Read-only view of a math numerator (m:num) argument.
    /// </summary>
    public interface IReadOnlyMathNumerator : IReadOnlyMathArgument
    {
    }
}
