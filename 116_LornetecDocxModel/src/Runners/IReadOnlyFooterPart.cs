using Lornetec.Docx.Model.Content;

namespace Lornetec.Docx.Model.Runners
{
    /// <summary>
    /// One footer part of the document.
    /// </summary>
    public interface IReadOnlyFooterPart
    {
        /// <summary>
        /// Document sub tree containing content that spans over a single page toward the bottom margin.
        /// </summary>
        IReadOnlyFooter Root { get; }
    }
}
