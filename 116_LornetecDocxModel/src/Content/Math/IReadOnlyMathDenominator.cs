namespace Lornetec.Docx.Model.Content.Math
{
    /// <summary>
    /// Read-only view of a math denominator (m:den) argument.
    /// </summary>
    public interface IReadOnlyMathDenominator : IReadOnlyMathArgument
    {
    }
}
