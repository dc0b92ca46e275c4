/*
 * Read-only lookup of footnotes by FootnoteId, offered as a direct get and a try-get.
 */
using System.Diagnostics.CodeAnalysis;
using Lornetec.Docx.Model.Content;
using Lornetec.Docx.Model.Ids;

namespace Lornetec.Docx.Model.Notes
{
    public interface IReadOnlyFootnotesPart
    {
        IReadOnlyFootnote GetFootnote(FootnoteId id);
        /// <summary>
        /// NotNullWhen(true) tells nullable analysis the out footnote is non-null whenever this
        /// returns true.
        /// </summary>
        bool TryGetFootnote(FootnoteId id, [NotNullWhen(true)] out IReadOnlyFootnote footnote);
    }
}
