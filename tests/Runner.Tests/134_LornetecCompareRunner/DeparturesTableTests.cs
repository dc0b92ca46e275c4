/*
 * Builds change lists by chaining three runner requests, each taking a path from the previous
 * response: a Word compare of two .docx files, a redline from its revision, then the change list
 * from the redline base. The departures requests render those change lists and their clauses files
 * into Word, HTML and combined Word tables. Every table starts from the same left clause of 60
 * days against a right clause of 30 or 45 days.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Lornetec.CompareRunner.Messages;
using Lornetec.Docx.ChangeList.DeparturesTable;
using Lornetec.Docx.Common.Settings;
using Lornetec.Utilities.NetStandard.Files;
using Xunit;

namespace Lornetec.Runner.Tests;

/// <summary>
/// The departures tables the desktop asks for after a compare, with no template of the user's own: the runner renders
/// them into 006's built-in Word, web and combined templates.
/// </summary>
[Collection(RunnerCollection.Name)]
public sealed class DeparturesTableTests(RunnerHarness runner)
{
    /// <summary>
    /// Left paragraph of every compare; the right texts change only the number of days.
    /// </summary>
    private const string Left = "1. Payment. Invoices are paid within 60 days.";

    /// <summary>
    /// RedlineTests.Compare adds the same unchanged second paragraph to both files, which lets the
    /// tests check it is left out of the tables.
    /// </summary>
    private DocxRedlineChangeListResponse ChangeList(string rightText)
    {
        var redline = runner.Run<DocxRedlineResponse>(new DocxRedlineRequest(RunnerHarness.NewContext())
        {
            DocxRevisionFilePath = RedlineTests.Compare(runner, Left, rightText),
            RedlineSettings = RedlineSettings.Default,
        });
        return runner.Run<DocxRedlineChangeListResponse>(new DocxRedlineChangeListRequest(RunnerHarness.NewContext())
        {
            RedlineBaseFilePath = redline.RedlineBaseFilePath,
            RedlineSettings = RedlineSettings.Default,
        });
    }

    private FilePath Departures(FileExtension format)
    {
        var changes = ChangeList("1. Payment. Invoices are paid within 30 days.");
        // ClausesPath is nullable on the change-list response, and the ! assumes the change-list
        // step filled it.
        return runner.Run<RedlineDeparturesTableResponse>(new RedlineDeparturesTableRequest(RunnerHarness.NewContext())
        {
            OutputFormat = format,
            LeftFileDisplayName = FileName.Parse("terms-v1.docx"),
            RightFileDisplayName = FileName.Parse("terms-v2.docx"),
            RedlineSettings = RedlineSettings.Default,
            ChangeListPath = changes.ChangeListPath,
            ClausesPath = changes.ClausesPath!,
        }).DeparturesTablePath;
    }

    [Fact]
    public void WordDeparturesTableWithTheBuiltInTemplateListsTheChangedClause()
    {
        var path = Departures(FileExtension.Docx);
        var text = RunnerFiles.BodyText(path);

        Assert.Contains("Invoices are paid within", text);
        Assert.Contains("30", text);
        Assert.Contains("terms-v1.docx → terms-v2.docx", text);
        // A leftover brace would mean a template field was not replaced.
        Assert.DoesNotContain("{", text);
        // The unchanged paragraph must not appear as a departure.
        Assert.DoesNotContain("stays the same", text);
        // Word's colour and fill values are hex digits alone
        using var doc = DocumentFormat.OpenXml.Packaging.WordprocessingDocument.Open(path.ToString(), false);
        // Searches the main part's XML for any attribute value that begins with #.
        Assert.DoesNotContain("=\"#", doc.MainDocumentPart!.Document.OuterXml);
    }

    [Fact]
    public void WebDeparturesTableWithTheBuiltInTemplateListsTheChangedClause()
    {
        var html = XElement.Load(Departures(FileExtension.Html).ToString());

        // Only rows with td cells count, so rows without one, such as a header row, are skipped
        // and exactly one data row must remain.
        var row = Assert.Single(html.Descendants("tr").Where(tr => tr.Elements("td").Any()));
        Assert.Contains("Invoices are paid within", row.Value);
        // The row holds both the old 60 and the new 30.
        Assert.Contains("60", row.Value);
        Assert.Contains("30", row.Value);
        Assert.Contains("terms-v1.docx → terms-v2.docx", html.Value);
        Assert.DoesNotContain("{", html.Value);
    }

    /// <summary>The desktop sends the built-in combined template (028's DeparturesTableTemplateResolver) when the user keeps none.</summary>
    [Fact]
    public void CombinedDeparturesTableWithTheBuiltInTemplateHasAColumnForEachFile()
    {
        // Two compares against the same left text give one change list per right file, passed
        // below in the same order as RightFileDisplayNames and ClausesPaths.
        var first = ChangeList("1. Payment. Invoices are paid within 30 days.");
        var second = ChangeList("1. Payment. Invoices are paid within 45 days.");

        var output = runner.Run<CombinedDeparturesTableResponse>(new OneToManyCombinedDeparturesTableRequest(RunnerHarness.NewContext())
        {
            OutputFormat = CombinedDeparturesTableFormat.Docx,
            LeftFileDisplayName = FileName.Parse("terms-v1.docx"),
            RightFileDisplayNames = [FileName.Parse("buyer.docx"), FileName.Parse("seller.docx")],
            RedlineSettings = RedlineSettings.Default,
            ChangeListPaths = [first.ChangeListPath, second.ChangeListPath],
            ClausesPaths = [first.ClausesPath!, second.ClausesPath!],
            DeparturesTableTemplateDocx = DeparturesExporter.ResolveDefaultCombinedDocxTemplate(),
        }).OutputPath;

        using var doc = DocumentFormat.OpenXml.Packaging.WordprocessingDocument.Open(output.ToString(), false);
        var rows = doc.MainDocumentPart!.Document.Body!.Descendants<DocumentFormat.OpenXml.Wordprocessing.TableRow>().ToList();
        // One header row plus one row for the single changed clause.
        Assert.Equal(2, rows.Count);
        var header = rows[0].Elements<DocumentFormat.OpenXml.Wordprocessing.TableCell>().Select(c => c.InnerText).ToList();
        // Of the five header cells, two must be the right files' display names; the test does not
        // check the others.
        Assert.Equal(5, header.Count);
        Assert.Contains("buyer.docx", header);
        Assert.Contains("seller.docx", header);
        Assert.Contains("30", rows[1].InnerText);
        Assert.Contains("45", rows[1].InnerText);
        Assert.DoesNotContain("{", doc.MainDocumentPart.Document.Body.InnerText);
    }
}
