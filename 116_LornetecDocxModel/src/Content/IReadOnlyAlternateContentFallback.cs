namespace Lornetec.Docx.Model.Content
{
    /// <summary>
    /// Read-only view of the fallback branch of mc:AlternateContent.
    /// </summary>
    public interface IReadOnlyAlternateContentFallback : IReadOnlyDocxContentContainer
    {
    }
}
