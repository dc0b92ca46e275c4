namespace Lornetec.Docx.Model.Content
{
    /// <summary>
    /// The element name is engineered to hold any elements "q" that are expndend to "q:smartTag" by the "Macros.ExpandQsTags"
    /// </summary>
    public interface IReadOnlySmartTag : IReadOnlyDocxContentContainer
    {
        /// <summary>
        /// Name as written, so an expanded smart tag keeps its original element name.
        /// </summary>
        string ElementName { get; }
        /// <summary>
        /// Namespace URI of the smart tag.
        /// </summary>
        string Uri { get; }
    }
}
