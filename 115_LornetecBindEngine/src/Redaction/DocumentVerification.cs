/*
 * Positional record bundling a document's identifiers, counts, request hash and two read-only
 * lists.
 */
using System.Collections.Generic;
using Lornetec.Bind.Text;

namespace Lornetec.Bind.Engine.Redaction
{
    internal sealed record DocumentVerification(
        string EntryId,
        string DocumentTitle,
        int MarksRemoved,
        int PageCount,
        string RequestHash,
        IReadOnlyList<VerificationPart> Parts,
        IReadOnlyList<int> CheckByEye)
    {
        /// <summary>
        /// Null unless set through an initializer or with-expression; it is not a constructor
        /// parameter.
        /// </summary>
        public int? Version { get; init; }
    }
}
