/*
 * Read-only views of a loaded document model: its file path, its main part and the header, footer,
 * note, style, numbering and comment parts reached from it, plus saving and cloning.
 */
using System;
using Lornetec.Docx.Model.Comments;
using Lornetec.Docx.Model.Content;
using Lornetec.Docx.Model.Notes;
using Lornetec.Docx.Model.Numbering;
using Lornetec.Docx.Model.Runners;
using Lornetec.Docx.Model.Styles;
using Lornetec.Utilities.NetStandard.Files;
using Lornetec.Xml;

namespace Lornetec.Docx.Model
{
    public interface IReadOnlyDocxModel : IDisposable
    {
        FilePath FilePath { get; }

        IReadOnlyMainDocumentPart MainDocumentPart { get; }

        void Save(FilePath outputPath);

        /// <summary>
        /// Returns the mutable DocxModel type rather than a read-only view.
        /// </summary>
        DocxModel Clone();
    }

    public interface IReadOnlyMainDocumentPart
    {
        IReadOnlyDocument Root { get; }

        IReadOnlyHeaderParts Headers { get; }

        IReadOnlyFooterParts Footers { get; }

        IReadOnlyFootnotesPart Footnotes { get; }

        IReadOnlyEndnotesPart Endnotes { get; }

        /// <summary>
        /// Styles, numbering, comments and the effective style cache are concrete types, so callers
        /// receive those objects without a read-only wrapper.
        /// </summary>
        StylesPart StylesPart { get; }

        NumberingPart NumberingPart { get; }

        CommentParts Comments { get; }

        EffectiveStyleCache EffectiveStyleCache { get; }
    }
}
