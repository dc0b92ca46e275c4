/*
 * Exports a departures table to HTML from a small tracked .docx and checks its rows, and also
 * calls the timeline aligner directly. ExportRows writes the document, opens it as a DocxModel and
 * builds the change list without a layout. It then passes the change list and clauses to
 * DeparturesExporter with an HTML template, parses the output as XML and drops the header row. The
 * scope passed in decides whether only changed clauses appear or all of them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Lornetec.Docx.ChangeList;
using Lornetec.Docx.ChangeList.DeparturesTable;
using Lornetec.Docx.ChangeList.DeparturesTable.Alignment;
using Lornetec.Docx.ChangeList.DeparturesTable.Models;
using Lornetec.Docx.ChangeList.Models;
using Lornetec.Docx.ChangeList.DeparturesTable.Extraction;
using Lornetec.Docx.Common.Settings;
using Lornetec.Docx.Model;
using Lornetec.Utilities.NetStandard.Files;
using Xunit;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Lornetec.Word.Tests;

public class DeparturesTableTests : ChangeListTestBase
{
    public DeparturesTableTests() : base("departures-tests-") { }

    /// <summary>
    /// Preserve space keeps leading and trailing blanks, such as the one at the end of "Invoices
    /// are paid ", so adjacent runs do not run together.
    /// </summary>
    private static W.Run Plain(string text) => new(new W.Text(text) { Space = DocumentFormat.OpenXml.SpaceProcessingModeValues.Preserve });

    /// <summary>Two clauses; the second gains "net 30 days" as a tracked insertion and loses "promptly" as a tracked deletion.</summary>
    private string BuildTrackedDocx()
    {
        // A fixed date keeps the revision attributes the same on every run.
        var date = new DateTime(2024, 1, 1);
        return this.WriteDocx("tracked.docx", new W.Body(
            new W.Paragraph(Plain("The parties agree to these terms.")),
            new W.Paragraph(
                Plain("Invoices are paid "),
                new W.DeletedRun(new W.Run(new W.DeletedText("promptly"))) { Id = "1", Author = "Bob", Date = date },
                new W.InsertedRun(new W.Run(new W.Text("net 30 days"))) { Id = "2", Author = "Ann", Date = date },
                Plain("."))));
    }

    /// <summary>
    /// The template has a header row and a second row of four empty cells, which is the row the
    /// exporter fills.
    /// </summary>
    private string HtmlTemplate()
    {
        string path = Path.Combine(this.Folder, "template.html");
        // No field tokens in the row: the default placement (number, reference, departure, notes) applies.
        File.WriteAllText(path, "<html><body><table><tr><td>Header</td></tr><tr><td/><td/><td/><td/></tr></table></body></html>");
        return path;
    }

    private XElement[] ExportRows(DeparturesExportScope scope)
    {
        string docx = this.BuildTrackedDocx();
        // The model is disposed at the end of ExportRows, after the export has finished with it.
        using var model = DocxModel.Open(new FilePath(docx));
        var (changeList, clauses) = BuildChangeList(model);

        var parameters = new DeparturesExportParameters(
            new DepartureExtractionParameters(RedlineSettings.Default, changeList, clauses!, "Ann", ChangesReportPath: null),
            FileName.Parse("left.docx"),
            FileName.Parse("right.docx"),
            // The Word template is resolved even for HTML output, but never read.
            new FilePath(Path.Combine(this.Folder, "unused-template.docx")),
            new FilePath(this.HtmlTemplate()),
            scope);

        var output = new FilePath(Path.Combine(this.Folder, "departures.html"));
        new DeparturesExporter(parameters).Export(output);

        // XElement.Load needs the exported HTML to be well-formed XML. The first tr is the
        // template's header row, so Skip(1) leaves only departure rows.
        var rows = XElement.Load(output.ToString()).Descendants("tr").ToArray();
        return rows.Skip(1).ToArray();
    }

    [Fact]
    public void DeparturesTableListsTheChangedClauseWithInsertedAndDeletedText()
    {
        XElement[] rows = this.ExportRows(DeparturesExportScope.Changes);

        XElement row = Assert.Single(rows);
        // The third cell is the departure column under the default placement of number, reference,
        // departure and notes.
        string departure = row.Descendants("td").ElementAt(2).Value;
        Assert.Contains("net 30 days", departure);
        Assert.Contains("promptly", departure);
        // With the Changes scope the unchanged first clause must not appear at all.
        Assert.DoesNotContain("The parties agree", departure);
    }

    [Fact]
    public void AllScopeAlsoListsTheUnchangedClause()
    {
        XElement[] rows = this.ExportRows(DeparturesExportScope.All);

        // The All scope gives one row per clause, in document order, so the unchanged clause comes
        // first.
        Assert.Equal(2, rows.Length);
        Assert.Contains("The parties agree", rows[0].Descendants("td").ElementAt(2).Value);
    }

    [Fact]
    public void CombinedRowsPlaceAClauseInsertedInALaterVersionBeforeTheClauseAfterIt()
    {
        // Builds a clause whose only token is its name, with its original and current paragraph
        // indexes. A null original index means the clause is absent from the original.
        static ClauseInfo Clause(int id, string name, int? original, int current) =>
            new(id, null, true, ClauseType.Text, new[] { name }, original, current);
        // Each departure entry wraps exactly one clause and is keyed by that clause's id and
        // original paragraph index.
        static DepartureEntry Departure(ClauseInfo clause) =>
            new(new[] { new ExtendedClauseInfo(clause, [], [], []) }, [], [], 1, clause.Id, clause.OriginalParagraphIndex,
                new HashSet<int> { clause.Id }, null, false);

        // The first comparison keeps clauses A and C; the second inserts B between them.
        var (a, c) = (Clause(1, "A", 0, 0), Clause(2, "C", 1, 1));
        // B reuses id 2, which C has in the first comparison. In the second comparison A is at 0,
        // B at 1 and C moves from index 1 to 2 with id 3. The aligner must therefore place B
        // between A and C, not after C.
        var b = Clause(2, "B", null, 1);
        var rows = TimelineDeparturesAligner.Align(
            new[] { new List<DepartureEntry> { Departure(a), Departure(c) }, new List<DepartureEntry> { Departure(b) } },
            new[]
            {
                new ClausesData { Clauses = new[] { a, c } },
                new ClausesData { Clauses = new[] { Clause(1, "A", 0, 0), b, Clause(3, "C", 1, 2) } },
            });

        // Each aligned row here has one column, and the first token of its first content clause
        // names the clause, so the names give the row order.
        Assert.Equal(new[] { "A", "B", "C" }, rows.Select(row => row.ByColumn.Values.Single().ContentClauses[0].Clause.Tokens[0]));
    }
}
