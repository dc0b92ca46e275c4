/*
 * Turns both documents into token streams and checks the selection's length before searching for
 * its best match in the right document. Null options fall back to the defaults. A selection is
 * rejected when it has fewer tokens than MinSelectionLength and no image token, or when it has
 * more tokens than the right document. Otherwise the right tokens are returned together with the
 * range that SelectionRangeFinder finds.
 */
using Lornetec.Html.Model;

namespace Lornetec.Html.Compare.Selection;

internal static class HtmlSelectionTokenAligner
{
    public static TokenAlignmentResult Align(
        HtmlDocument rightDocument,
        HtmlDocument selectionDocument,
        SelectionRangeFinder.Options? options = null)
    {
        options ??= SelectionRangeFinder.Options.Default;

        var rightTokens = TokenStream.FromDocument(rightDocument);
        var selectionTokens = TokenStream.FromDocument(selectionDocument);
        // An image token exempts the selection from the minimum length, so a selection with only a
        // few tokens that include an image still passes.
        if (selectionTokens.Tokens.Count < options.MinSelectionLength && !selectionTokens.ContainsImageToken)
        {
            throw new HtmlSelectionCompareException(
                HtmlSelectionCompareErrorCode.SelectionTooShort,
                "Selection alignment failed: selection has too few tokens.");
        }

        if (selectionTokens.Tokens.Count > rightTokens.Tokens.Count)
        {
            throw new HtmlSelectionCompareException(
                HtmlSelectionCompareErrorCode.SelectionTooLong,
                "Selection alignment failed: selection is longer than the right document.");
        }

        var range = SelectionRangeFinder.FindBestRange(rightTokens, selectionTokens, options);
        return new TokenAlignmentResult(rightTokens, range);
    }
}
