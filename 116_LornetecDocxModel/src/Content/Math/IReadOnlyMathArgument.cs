namespace Lornetec.Docx.Model.Content.Math
{
    /// <summary>
    /// Read-only view of a math argument (m:e and the other argument slots) holding math content.
    /// </summary>
    public interface IReadOnlyMathArgument : IReadOnlyDocxContentContainer
    {
    }
}
