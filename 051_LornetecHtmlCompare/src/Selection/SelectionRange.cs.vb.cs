/*
 * Pairs a start token index with an end token index.
 */
#pragma warning disable
#nullable disable

namespace Lornetec.Html.Compare.Selection
{
    internal readonly record struct SelectionRange(
        int StartTokenIndex,
        int EndTokenIndex);
}
