/*
 * Read-only lookup of endnotes by EndnoteId, offered as a direct get and a try-get.
 */
using System.Diagnostics.CodeAnalysis;
using Lornetec.Docx.Model.Content;
using Lornetec.Docx.Model.Ids;

namespace Lornetec.Docx.Model.Notes
{
    public interface IReadOnlyEndnotesPart
    {
        IReadOnlyEndnote GetEndnote(EndnoteId id);
        /// <summary>
        /// NotNullWhen(true) tells nullable analysis the out endnote is non-null whenever this
        /// returns true.
        /// </summary>
        bool TryGetEndnote(EndnoteId id, [NotNullWhen(true)] out IReadOnlyEndnote endnote);
    }
}
