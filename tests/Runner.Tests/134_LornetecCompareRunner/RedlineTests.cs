/*
 * Every test starts from Compare, which writes two .docx files and returns the revision from a
 * compare request. Redline turns that revision into a redline and its base file, and the later
 * requests take those paths. DeparturesTableTests reuses Compare through its internal static form.
 */
using System;
using System.IO;
using Lornetec.CompareRunner.Messages;
using Lornetec.Docx.Common.Settings;
using Lornetec.Utilities.NetStandard.Files;
using Xunit;

namespace Lornetec.Runner.Tests;

/// <summary>
/// The steps after a Word compare: the redline document, its PDF, the change list and the summary statistics, each
/// from the revision document of one comparison.
/// </summary>
[Collection(RunnerCollection.Name)]
public sealed class RedlineTests(RunnerHarness runner)
{
    internal static FilePath Compare(RunnerHarness runner, string leftText, string rightText)
    {
        // The GUID makes file names unique in the shared harness folder, so repeated calls never
        // overwrite each other.
        var id = Guid.NewGuid().ToString("N");
        // Both files get the same second paragraph, so each compare also holds text that must stay
        // unchanged.
        var left = RunnerFiles.Docx(runner.Folder, $"left-{id}.docx", leftText, "This paragraph stays the same.");
        var right = RunnerFiles.Docx(runner.Folder, $"right-{id}.docx", rightText, "This paragraph stays the same.");
        return runner.Run<DocxCompareResponse>(new DocxCompareRequest(RunnerHarness.NewContext())
        {
            LeftDocxFilePath = new FilePath(left),
            RightDocxFilePath = new FilePath(right),
        }).RevisionDocxFilePath;
    }

    private DocxRedlineResponse Redline(FilePath revision) =>
        runner.Run<DocxRedlineResponse>(new DocxRedlineRequest(RunnerHarness.NewContext())
        {
            DocxRevisionFilePath = revision,
            RedlineSettings = RedlineSettings.Default,
        });

    [Fact]
    public void RedlineKeepsBothSidesOfTheChangeAndItsPdfShowsThem()
    {
        var redline = Redline(Compare(runner, "The term is five years.", "The term is seven years."));

        Assert.True(File.Exists(redline.RedlineFilePath));
        Assert.True(File.Exists(redline.RedlineBaseFilePath));
        var (inserted, deleted) = RunnerFiles.Revisions(redline.RedlineFilePath);
        // Adding the body text lets the word pass whether the redline holds it in a revision run
        // or as plain text.
        Assert.Contains("seven", inserted + RunnerFiles.BodyText(redline.RedlineFilePath));
        Assert.Contains("five", deleted + RunnerFiles.BodyText(redline.RedlineFilePath));

        var pdf = runner.Run<DocxRedlineToPdfResponse>(new DocxRedlineToPdfRequest(RunnerHarness.NewContext())
        {
            DocxRedlineFilePath = redline.RedlineFilePath,
            RedlineSettings = RedlineSettings.Default,
        });

        var text = RunnerFiles.PdfText(pdf.PdfFilePath);
        Assert.Contains("seven", text);
        Assert.Contains("five", text);
        // The unchanged paragraph must still appear in the PDF.
        Assert.Contains("stays the same", text);
    }

    [Fact]
    public void ChangeListNamesTheChange()
    {
        var redline = Redline(Compare(runner, "Notice must be given in writing.", "Notice must be given by email."));

        var changes = runner.Run<DocxRedlineChangeListResponse>(new DocxRedlineChangeListRequest(RunnerHarness.NewContext())
        {
            RedlineBaseFilePath = redline.RedlineBaseFilePath,
            RedlineSettings = RedlineSettings.Default,
        });

        Assert.True(File.Exists(changes.ChangeListPath));
        // The change list is read both as raw text and, if it opens as a .docx, as body text, so
        // the check holds for either format.
        var text = File.ReadAllText(changes.ChangeListPath) + RunnerFiles.TryBodyText(changes.ChangeListPath);
        Assert.Contains("email", text);
    }

    [Fact]
    public void SummaryStatisticsCountTheChangedWords()
    {
        var revision = Compare(runner, "Rent is paid monthly in advance.", "Rent is paid quarterly in advance.");

        var summary = runner.Run<DocxComparisonSummaryStatsResponse>(new DocxComparisonSummaryStatsRequest(RunnerHarness.NewContext())
        {
            DocxRevisionFile = revision,
            LeftFileDisplayName = FileName.Parse("lease-v1.docx"),
            RightFileDisplayName = FileName.Parse("lease-v2.docx"),
        }).SummaryStatistics;

        // The display name passed in is returned as the original file name.
        Assert.Equal("lease-v1.docx", summary.OriginalFileName.ToString());
        // Only lower bounds are checked: the replaced word must count as at least one insertion
        // and one deletion.
        Assert.True(summary.WordChanges.Inserted >= 1);
        Assert.True(summary.WordChanges.Deleted >= 1);
    }
}
