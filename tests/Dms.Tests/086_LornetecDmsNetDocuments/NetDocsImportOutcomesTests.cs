/*
 * Checks that NetDocsImportOutcomes.Reconcile pairs each requested item with a reported result,
 * first by full path, then by bare file name only when exactly one request has that name.
 */
using System.Collections.Generic;
using Lornetec.Dms.NetDocuments.NdItems;
using NetDocuments.Client.COM;
using Xunit;

namespace Lornetec.Dms.Tests;

/// <summary>
/// How the results NetDocuments reports for a bulk import are matched back to the requested files.
/// </summary>
public sealed class NetDocsImportOutcomesTests
{
    [Fact]
    public void Reconcile_MatchesByPath_ThenByAnUnambiguousFileName()
    {
        var requested = new[]
        {
            new NetDocsImportItem("/out/a/redline.docx", "Redline"),
            new NetDocsImportItem("/out/b/summary.pdf", "Summary"),
        };
        // The second result is keyed by bare file name, so it can only match through the name
        // fallback.
        var reported = new Dictionary<string, ExtensibilityResult>
        {
            ["/out/a/redline.docx"] = ExtensibilityResult.Success,
            ["summary.pdf"] = ExtensibilityResult.Failure,
        };

        var outcomes = NetDocsImportOutcomes.Reconcile(requested, reported);

        Assert.True(outcomes[0].Success);
        Assert.False(outcomes[1].Success);
        // A failed result is reported as "NetDocuments import failed: " plus the result name and a
        // period.
        Assert.Equal("NetDocuments import failed: Failure.", outcomes[1].Error);
    }

    [Fact]
    public void Reconcile_DoesNotGuessBetweenTwoRequestedFilesOfTheSameName()
    {
        var requested = new[]
        {
            new NetDocsImportItem("/out/a/result.docx", "First"),
            new NetDocsImportItem("/out/b/result.docx", "Second"),
        };
        // Both requests are named "result.docx", so this name-only key matches neither. Both get
        // NoResultReported although the reported result is Success.
        var reported = new Dictionary<string, ExtensibilityResult> { ["result.docx"] = ExtensibilityResult.Success };

        var outcomes = NetDocsImportOutcomes.Reconcile(requested, reported);

        Assert.All(outcomes, outcome =>
        {
            Assert.False(outcome.Success);
            Assert.Equal(NetDocsImportOutcomes.NoResultReported, outcome.Error);
        });
    }
}
