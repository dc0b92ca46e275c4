namespace Lornetec.Docx.Model.Content.Math
{
    /// <summary>
    /// Read-only view of a math structure (accent, fraction, radical...) inside a math zone.
    /// </summary>
    public interface IReadOnlyMathElement : IReadOnlyDocxContentContainer, IReadOnlyRevisable
    {
    }
}
