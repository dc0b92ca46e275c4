namespace Lornetec.Docx.Model.Content.Custom
{
    /// <summary>
    /// Marks content that may be left out of redlines.
    /// </summary>
    public interface IReadOnlyRedlineHiddenAnnotation
    {
        /// <summary>
        /// Whether or not this content should be hidden from redlines.
        /// </summary>
        bool RedlineHidden { get; }
    }
}
