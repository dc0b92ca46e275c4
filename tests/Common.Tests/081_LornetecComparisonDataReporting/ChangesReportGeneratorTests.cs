/*
 * Tests report generation from ideal comparison JSON. IdealJson builds that input by running a
 * small raw docx document through DocxDataConverter and serialising the result: Old replaced by
 * New, a match on Same, and a deletion of Gone. Each test passes this JSON with ReportOptions to
 * ChangesReportGenerator for rows, CSV or JSON, or to AiRedlineMarkdownGenerator for markdown, and
 * checks which operations appear and how they are labelled.
 */
using System.Linq;
using Lornetec.ComparisonData.Converters;
using Lornetec.ComparisonData.Converters.Docx;
using Lornetec.ComparisonData.Converters.Ideal;
using Lornetec.ComparisonData.Reporting;
using Xunit;

namespace Lornetec.Common.Tests;

public class ChangesReportGeneratorTests
{
    // Raw docx output -> ideal comparison JSON, the input the reports are built from.
    private static string IdealJson() => ComparisonDataJson.Serialize(DocxDataConverter.Convert(
        RawInputJson.Deserialize<RawDocxData>("""
        {
          "documentTokens": [
            { "token": { "id": "t1", "type": "text", "text": "Old" }, "regions": [ { "pageIndex": 2 } ] },
            { "token": { "id": "t2", "type": "text", "text": "New" } },
            { "token": { "id": "t3", "type": "text", "text": "Same" } },
            { "token": { "id": "t4", "type": "text", "text": "Gone" } }
          ],
          "operations": [
            { "operation": { "type": "replacement", "deletionTokenId": "t1", "insertionTokenId": "t2" } },
            { "operation": { "type": "match", "tokenId": "t3" } },
            { "operation": { "type": "deletion", "tokenId": "t4" } }
          ]
        }
        """),
        new OperationIdSession()));

    [Fact]
    public void GenerateRows_ExcludingUnchanged_ListsChangesWithTransitionText()
    {
        // Excluding unchanged operations drops the match, leaving the replacement and the
        // deletion, numbered 1 and 2 in order.
        var rows = ChangesReportGenerator.GenerateRows(IdealJson(), new ReportOptions
        {
            ViewType = ReportViewType.Inline,
            ExcludeUnchangedOperations = true,
            UseDisplayLabels = true,
        });

        Assert.Equal(2, rows.Count);
        var replaced = rows[0];
        Assert.Equal("1", replaced.Identifier);
        Assert.Equal("Replaced", replaced.OperationType);
        // UseDisplayLabels gives labels such as Replaced and Deleted; without it, the next test
        // gets the raw type "match".
        Assert.Equal("Text", replaced.ContentType);
        // Page index 2 is shown 1-based.
        Assert.Equal("3", replaced.Location);
        // A replacement's text combines both tokens, with the old and new text in backticks.
        Assert.Equal("`Old` changed to `New`", string.Concat(replaced.TextSegments.Select(s => s.Text)));

        Assert.Equal("2", rows[1].Identifier);
        Assert.Equal("Deleted", rows[1].OperationType);
        Assert.Equal("Gone", string.Concat(rows[1].TextSegments.Select(s => s.Text)));
    }

    [Fact]
    public void GenerateRows_VisibleIdsTakePrecedenceAndStatusIsResolvedFromTags()
    {
        // The visible ids, status map and notes are all keyed by operation id, and "match:t3" is
        // the id the converter gave the match of token t3.
        var rows = ChangesReportGenerator.GenerateRows(IdealJson(), new ReportOptions
        {
            ExcludeUnchangedOperations = true,
            VisibleOperationIds = new System.Collections.Generic.HashSet<string> { "match:t3" },
            OperationStatusMap = new System.Collections.Generic.Dictionary<string, string> { ["match:t3"] = "ok" },
            OperationStatusTags = new[] { new OperationTag { Id = "ok", Label = "Approved", Color = "#00ff00" } },
            OperationNotesMap = new System.Collections.Generic.Dictionary<string, string> { ["match:t3"] = "checked" },
        });

        // The match survives: an explicit visible-id list overrides the unchanged filter.
        var row = Assert.Single(rows);
        Assert.Equal("match", row.OperationType);
        // The status id "ok" is looked up in the tag list to fill in the label.
        Assert.Equal("ok", row.StatusId);
        Assert.Equal("Approved", row.StatusDetails.Label);
        Assert.Equal("checked", row.Notes);
        Assert.Equal("Same", string.Concat(row.TextSegments.Select(s => s.Text)));
    }

    [Fact]
    public void GenerateCsvAndJson_RenderTheSameRows()
    {
        var options = new ReportOptions { ExcludeUnchangedOperations = true, UseDisplayLabels = true };

        var csv = ChangesReportGenerator.GenerateCsv(IdealJson(), options);
        var lines = csv.Split('\n').Where(l => l.Trim().Length > 0).ToList();
        // A header line plus the two change rows gives 3 non-blank lines, with the deletion last.
        Assert.Equal(3, lines.Count);
        Assert.Contains("Deleted", lines[2]);
        Assert.Contains("Gone", lines[2]);

        var json = ChangesReportGenerator.GenerateJson(IdealJson(), options);
        // Token ids are always written in the JSON report; operation ids only on request.
        Assert.Contains("\"t4\"", json);
        Assert.DoesNotContain("deletion:t4", json);
        // IncludeOperationIds adds operation ids such as deletion:t4 to the JSON.
        Assert.Contains("deletion:t4", ChangesReportGenerator.GenerateJson(IdealJson(),
            new ReportOptions { ExcludeUnchangedOperations = true, IncludeOperationIds = true }));
        // The caller's options are not changed by the JSON report.
        Assert.False(options.IncludeTokenIds);
    }

    [Fact]
    public void AiRedline_MarksDeletionsAndInsertions()
    {
        var markdown = AiRedlineMarkdownGenerator.Generate(IdealJson(), new AiRedlineOptions { Title = "T" });

        // Only the replacement and the deletion count as changes; matched text is written plain.
        Assert.Contains("total_changes: 2", markdown);
        // Tokens appear in document order: deleted Old and inserted New, then Same unmarked, then
        // deleted Gone.
        Assert.Contains("{-Old-}{+New+}Same{-Gone-}", markdown);
    }
}
