namespace Lornetec.Docx.Model.Content.Math
{
    /// <summary>
    /// Read-only view of a math radical degree (m:deg) argument.
    /// </summary>
    public interface IReadOnlyMathDegree : IReadOnlyMathArgument
    {
    }
}
