/*
 * Immutable record pairing a right-side TokenStream with a SelectionRange.
 */
#pragma warning disable
#nullable disable

namespace Lornetec.Html.Compare.Selection
{
    internal sealed record TokenAlignmentResult(
        TokenStream RightTokens,
        SelectionRange Range);
}
