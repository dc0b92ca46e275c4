/*
 * Exercises the HTML compare API end to end: Compare redlines two HTML documents,
 * AnnotateRevisions numbers the revisions, and AcceptAll, RejectAll, AcceptRevision,
 * RejectRevision and ClearAnnotations then work on that annotated redline. Results are read back
 * through small regex helpers that pull out the text of struck and underlined spans and the plain
 * text of a document. The native libraries are set up once in the static constructor, before any
 * test in the class runs.
 */
using System;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Lornetec.BipartiteMatching;
using Lornetec.Html.Compare;
using Lornetec.Utilities.NetCore;
using Xunit;

namespace Lornetec.Formats.Tests;

public class HtmlCompareApiTests
{
    /// <summary>
    /// The two documents differ by one word: brown in the original, red in the modified text.
    /// </summary>
    private const string Original =
        "<html><body><p>The quick brown fox jumps over the lazy dog.</p></body></html>";

    private const string Modified =
        "<html><body><p>The quick red fox jumps over the lazy dog.</p></body></html>";

    /// <summary>
    /// xUnit builds a new instance per test, so each test has its own cache, shared by every API
    /// call within that test.
    /// </summary>
    private readonly ImageVariantCache _cache = new();

    static HtmlCompareApiTests()
    {
        // The compare diffs text through the CDiff and bipartite matching native libraries.
        CompareNativeLibraries.Initialize(new NativeLibraryLoader());
    }

    private static string[] Struck(string html) => Runs(html, "line-through");

    private static string[] Underlined(string html) => Runs(html, "underline");

    /// <summary>
    /// Matches only a span whose style attribute contains text-decoration-line followed by the
    /// given value and whose content holds no nested tag, and returns that content with entities
    /// decoded; a changed word wrapped in inner markup would not be found.
    /// </summary>
    private static string[] Runs(string html, string decoration) =>
        Regex.Matches(html, "<span style=\"[^\"]*text-decoration-line:" + decoration + "[^\"]*\"\\s*>([^<]*)</span>")
            .Select(m => WebUtility.HtmlDecode(m.Groups[1].Value))
            .ToArray();

    /// <summary>
    /// Strips every tag, decodes entities and turns non-breaking spaces into plain spaces, so
    /// "brown&amp;nbsp;fox" compares equal to "brown fox".
    /// </summary>
    private static string Text(string html) =>
        WebUtility.HtmlDecode(Regex.Replace(html, "<[^>]*>", string.Empty)).Replace('\u00A0', ' ');

    /// <summary>
    /// AcceptRevision and RejectRevision name a revision by its data-revision-id, which
    /// AnnotateRevisions adds to the compared document; this helper chains the two calls with the
    /// same cache.
    /// </summary>
    private async Task<string> AnnotatedRedline(string original, string modified)
    {
        var compared = await HtmlCompareApi.Compare(new HtmlCompareData(original, modified, "TaskPane"), _cache);
        return HtmlCompareApi.AnnotateRevisions(new HtmlAnnotationData(compared.Document), _cache).Document;
    }

    [Fact]
    public async Task Compare_MarksDeletedAndInsertedWords()
    {
        var response = await HtmlCompareApi.Compare(new HtmlCompareData(Original, Modified, "TaskPane"), _cache);

        Assert.Equal(new[] { "brown" }, Struck(response.Document));
        Assert.Equal(new[] { "red" }, Underlined(response.Document));
        // A single word swap gives these counts; the plain-text and selection compares below
        // expect the same triple for their one-word swaps.
        Assert.Equal(new HtmlChangeCounts(1, 1, 1), response.ChangeCounts);
    }

    [Fact]
    public async Task AcceptAll_KeepsInsertionsAndDropsDeletions()
    {
        var redline = await AnnotatedRedline(Original, Modified);

        var accepted = HtmlCompareApi.AcceptAll(new HtmlAcceptAllData(redline), _cache).Document;

        Assert.Equal("The quick red fox jumps over the lazy dog.", Text(accepted));
        Assert.Empty(Struck(accepted));
        Assert.Empty(Underlined(accepted));
    }

    [Fact]
    public async Task RejectAll_RestoresTheOriginalText()
    {
        var redline = await AnnotatedRedline(Original, Modified);

        var rejected = HtmlCompareApi.RejectAll(new HtmlAcceptAllData(redline), _cache).Document;

        Assert.Equal("The quick brown fox jumps over the lazy dog.", Text(rejected));
        Assert.Empty(Struck(rejected));
        Assert.Empty(Underlined(rejected));
    }

    [Fact]
    public async Task AcceptAndRejectRevision_ChangeOnlyTheNamedRevision()
    {
        const string modified =
            "<html><body><p>The quick red fox jumps over the lazy dog.</p><p>It was a sunny Sunday morning in June.</p></body></html>";
        const string original =
            "<html><body><p>The quick brown fox jumps over the lazy dog.</p><p>It was a rainy Sunday morning in June.</p></body></html>";
        var redline = await AnnotatedRedline(original, modified);
        // The assertions below rely on id 1 being the brown/red change in the first paragraph.
        Assert.Contains("data-revision-id=\"1\"", redline);
        Assert.Contains("data-revision-id=\"2\"", redline);

        var accepted = HtmlCompareApi.AcceptRevision(new HtmlAcceptData(redline, "1"), _cache).Document;
        var rejected = HtmlCompareApi.RejectRevision(new HtmlAcceptData(redline, "1"), _cache).Document;

        // Revision 1 is resolved; revision 2 (rainy/sunny) keeps its redline either way.
        Assert.Equal(new[] { "rainy" }, Struck(accepted));
        Assert.Equal(new[] { "sunny" }, Underlined(accepted));
        Assert.StartsWith("The quick red fox", Text(accepted));
        Assert.Equal(new[] { "rainy" }, Struck(rejected));
        Assert.Equal(new[] { "sunny" }, Underlined(rejected));
        Assert.StartsWith("The quick brown fox", Text(rejected));
    }

    [Fact]
    public async Task AcceptRevision_UnknownIdThrows()
    {
        var redline = await AnnotatedRedline(Original, Modified);

        // An id that names no revision throws, and the message includes the id that was asked for.
        var error = Assert.Throws<ArgumentException>(
            () => HtmlCompareApi.AcceptRevision(new HtmlAcceptData(redline, "42"), _cache));
        Assert.Contains("42", error.Message);
    }

    [Fact]
    public async Task ClearAnnotations_RemovesRevisionIdsButKeepsTheRedline()
    {
        var redline = await AnnotatedRedline(Original, Modified);

        // ClearAnnotations takes no cache; it drops the revision ids but keeps both sides of the
        // change, deleted text then inserted, so the plain text reads "brownred".
        var cleared = HtmlCompareApi.ClearAnnotations(new HtmlAnnotationData(redline)).Document;

        Assert.DoesNotContain("data-revision-id", cleared);
        Assert.Contains("<s>", cleared);
        Assert.Contains("<u>", cleared);
        Assert.Equal("The quick brownred fox jumps over the lazy dog.", Text(cleared));
    }

    [Fact]
    public async Task ComparePlainText_RedlinesOnlyTheChangedLine()
    {
        // Each line becomes a paragraph; only the first line differs, so the unchanged second line
        // comes out as a plain span in its own paragraph.
        var response = await HtmlCompareApi.ComparePlainText("alpha beta\ngamma", "alpha delta\ngamma");

        Assert.Equal(new[] { "beta" }, Struck(response.Document));
        Assert.Equal(new[] { "delta" }, Underlined(response.Document));
        Assert.Contains("<p><span>gamma</span></p>", response.Document);
        Assert.Equal(new HtmlChangeCounts(1, 1, 1), response.ChangeCounts);
    }

    [Fact]
    public async Task CompareSelection_RedlinesTheSelectedParagraphWithinTheWholeDocument()
    {
        const string original =
            "<html><body><p>First paragraph stays exactly the same here.</p><p>The quick brown fox jumps over the lazy dog.</p></body></html>";
        const string modified =
            "<html><body><p>First paragraph stays exactly the same here.</p><p>The quick red fox jumps over the lazy dog.</p></body></html>";
        // The selection is the modified document's second paragraph alone; the first paragraph is
        // the same on both sides.
        const string selection = "<html><body><p>The quick red fox jumps over the lazy dog.</p></body></html>";

        var response = await HtmlCompareApi.CompareSelection(
            new HtmlSelectionCompareData(original, modified, selection, "TaskPane"), _cache);

        Assert.Equal(HtmlSelectionCompareStatus.Success, response.Status);
        // SelectionHtml carries the redline of just the selected paragraph, while RightHtml holds
        // the whole document, unchanged first paragraph included.
        Assert.Equal("The quick brownred fox jumps over the lazy dog.", Text(response.SelectionHtml!));
        Assert.StartsWith("First paragraph stays exactly the same here.", Text(response.RightHtml!));
        Assert.Equal(new[] { "brown" }, Struck(response.RightHtml!));
        Assert.Equal(new HtmlChangeCounts(1, 1, 1), response.ChangeCounts);
    }

    [Fact]
    public void CreateSelectionErrorResponse_CarriesTheErrorCode()
    {
        // No compare runs here; the response is built from the exception's code and message.
        var response = HtmlCompareApi.CreateSelectionErrorResponse(
            new HtmlSelectionCompareException(HtmlSelectionCompareErrorCode.SelectionTooShort, "too short"));

        Assert.Equal(HtmlSelectionCompareStatus.SelectionError, response.Status);
        Assert.Equal(HtmlSelectionCompareErrorCode.SelectionTooShort, response.ErrorCode);
        Assert.Equal("too short", response.ErrorMessage);
    }
}
