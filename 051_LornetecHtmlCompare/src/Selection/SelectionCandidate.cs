/*
 * Enumerates why a selection candidate search fails, and token kinds: text or image.
 */
using Lornetec.Html.Model.Elements;

namespace Lornetec.Html.Compare.Selection;

internal enum SelectionCandidateFailure
{
    None,
    NoNGrams,
    NoCandidates,
}

internal enum TokenKind { Text, Image }
