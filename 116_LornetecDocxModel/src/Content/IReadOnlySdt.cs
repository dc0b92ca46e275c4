using Lornetec.Docx.Model.Styles.PropertyContainers;

namespace Lornetec.Docx.Model.Content
{
    /// <summary>
    /// Read-only view of a structured document tag that can pass its revision on to its content.
    /// </summary>
    public interface IReadOnlySdt : IReadOnlyDocxContentContainer, IRevisable, IRevisionPropagator, IDocxContent
    {
        /// <summary>
        /// Properties of the tag itself, apart from its end properties.
        /// </summary>
        SdtProperties Properties { get; }
        /// <summary>
        /// Properties that applied to the text that comes after the SDT.
        /// </summary>
        SdtEndProperties EndProperties { get; }
    }
}
