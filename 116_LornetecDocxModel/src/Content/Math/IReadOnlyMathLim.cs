namespace Lornetec.Docx.Model.Content.Math
{
    /// <summary>
    /// Read-only view of a math limit (m:lim) argument.
    /// </summary>
    public interface IReadOnlyMathLim : IReadOnlyMathArgument
    {
    }
}
