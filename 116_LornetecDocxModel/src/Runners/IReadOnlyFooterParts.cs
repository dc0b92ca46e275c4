/*
 * Read-only lookup of footers by FooterId, offered as a direct get and a try-get.
 */
using System.Diagnostics.CodeAnalysis;
using Lornetec.Docx.Model.Content;
using Lornetec.Docx.Model.Ids;

namespace Lornetec.Docx.Model.Runners
{
    public interface IReadOnlyFooterParts
    {
        IReadOnlyFooter GetFooter(FooterId id);
        /// <summary>
        /// NotNullWhen(true) tells nullable analysis the out footer is non-null whenever this
        /// returns true.
        /// </summary>
        bool TryGetFooter(FooterId id, [NotNullWhen(true)] out IReadOnlyFooter footer);
    }
}
