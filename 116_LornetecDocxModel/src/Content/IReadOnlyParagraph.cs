using System.Collections.Generic;
using Lornetec.Docx.Model.Styles;
using Lornetec.Docx.Model.Styles.PropertyContainers;

namespace Lornetec.Docx.Model.Content
{
    /// <summary>
    /// Read-only view of a paragraph; numbering and the paragraph mark are held apart from its
    /// content.
    /// </summary>
    public interface IReadOnlyParagraph : IReadOnlyDocxContentContainer, IReadOnlyBlockContent
    {
        /// <summary>
        /// Content in this paragraph excluding the numbering and the paragraph mark.
        /// </summary>
        new IEnumerable<IReadOnlyParagraphContent> Content { get; }

        /// <summary>
        /// Revision carried by the paragraph mark itself, kept apart from the revisions of the
        /// content it ends.
        /// </summary>
        Revision ParagraphMarkerRevision { get; }
        Style<ParagraphProperties> Style { get; }
        /// <summary>
        /// Style of the paragraph mark.
        /// </summary>
        Style<RunProperties> ParagraphMarkerStyle { get; }
        Style<SectionProperties> SectionStyle { get; }

        /// <summary>
        /// Previous and Current pairs hold the numbering state on each side of the comparison.
        /// </summary>
        string PreviousNumberingValue { get; }
        string CurrentNumberingValue { get; }
        string PreviousAbstractNumId { get; }
        string CurrentAbstractNumId { get; }
        /// <summary>
        /// The numId and ilvl combined to indicate the possible position of this paragraph in the numbering hierarchy.
        /// </summary>
        string PreviousNumPath { get; }
        /// <summary>
        /// <inheritdoc cref="PreviousNumPath"/>
        /// </summary>
        string CurrentNumPath { get; }

        /// <summary>
        /// Both indexes are nullable, so a paragraph may exist on only one side of the comparison.
        /// </summary>
        int? OriginalParagraphIndex { get; }
        int? CurrentParagraphIndex { get; }
    }
}
