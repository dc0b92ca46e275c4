/*
 * Read-only lookup of headers by HeaderId, offered as a direct get and a try-get.
 */
using System.Diagnostics.CodeAnalysis;
using Lornetec.Docx.Model.Content;
using Lornetec.Docx.Model.Ids;

namespace Lornetec.Docx.Model.Runners
{
    public interface IReadOnlyHeaderParts
    {
        IReadOnlyHeader GetHeader(HeaderId id);
        /// <summary>
        /// NotNullWhen(true) tells nullable analysis the out header is non-null whenever this
        /// returns true.
        /// </summary>
        bool TryGetHeader(HeaderId id, [NotNullWhen(true)] out IReadOnlyHeader header);
    }
}
