namespace Lornetec.Docx.Model.Content
{
    /// <summary>
    /// Read-only view of a math paragraph (m:oMathPara) holding math zones.
    /// </summary>
    public interface IReadOnlyOMathParagraph : IReadOnlyDocxContentContainer, IReadOnlyParagraphContent
    {
        Math.MathElementProperties MathParaPr { get; }
    }
}
