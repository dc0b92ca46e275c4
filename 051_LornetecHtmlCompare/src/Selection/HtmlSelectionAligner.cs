/*
 * Finds where a selection document lies in the right document and returns the paragraphs that
 * enclose that span. Align passes token matching to HtmlSelectionTokenAligner. It then takes the
 * tokens at the range's start and end indexes and looks among each token origin's ancestors for an
 * HtmlParagraph. A range outside the token list and a token with no paragraph ancestor each raise
 * HtmlSelectionCompareException, with different error codes.
 */
using System.Linq;
using Lornetec.Html.Model;
using Lornetec.Html.Model.Elements;

namespace Lornetec.Html.Compare.Selection;

internal static class HtmlSelectionAligner
{
    public static SelectionAlignmentResult Align(
        HtmlDocument rightDocument,
        HtmlDocument selectionDocument,
        SelectionRangeFinder.Options? options = null)
    {
        var alignment = HtmlSelectionTokenAligner.Align(rightDocument, selectionDocument, options);
        var paragraphs = GetBoundingParagraphs(alignment.RightTokens, alignment.Range);
        return new SelectionAlignmentResult(paragraphs.StartParagraph, paragraphs.EndParagraph);
    }

    private static (HtmlParagraph StartParagraph, HtmlParagraph EndParagraph) GetBoundingParagraphs(
        TokenStream rightTokens,
        SelectionRange range)
    {
        var tokens = rightTokens.Tokens;
        // Checks both indexes before they are used below. For example, with 10 tokens an
        // EndTokenIndex of 10 fails here with TokenRangeOutOfBounds instead of failing in the
        // indexer.
        if (range.StartTokenIndex < 0 || range.EndTokenIndex >= tokens.Count)
        {
            throw new HtmlSelectionCompareException(
                HtmlSelectionCompareErrorCode.TokenRangeOutOfBounds,
                "Selection alignment failed: token range out of bounds.");
        }

        var startToken = tokens[range.StartTokenIndex];
        var endToken = tokens[range.EndTokenIndex];
        var startParagraph = GetParagraph(startToken);
        var endParagraph = GetParagraph(endToken);
        return (startParagraph, endParagraph);
    }

    private static HtmlParagraph GetParagraph(Token token)
    {
        // Uses the first HtmlParagraph that Ancestors yields for the token's origin element. A
        // token with no paragraph ancestor makes the alignment fail with ParagraphNotFound.
        return token.Origin.Ancestors<HtmlParagraph>().FirstOrDefault()
            ?? throw new HtmlSelectionCompareException(
                HtmlSelectionCompareErrorCode.ParagraphNotFound,
                "Selection alignment failed: could not locate paragraph for selection.");
    }
}
