/*
 * Checks the change list built from small .docx files written on the fly: its operations and their
 * authors, its document tokens, its clauses and its comments. BuildTrackedDocx turns arrays of
 * prefixed strings into paragraphs of plain, inserted and deleted runs. Build opens the file as a
 * DocxModel and calls the base class's layout-free BuildChangeList. The asserts then look up
 * operations and match each one's token id against DocumentTokens.
 */
using System;
using System.Linq;
using Lornetec.Docx.ChangeList.Json.DTO;
using Lornetec.Docx.ChangeList.Models.Operations;
using Lornetec.Docx.Model;
using Lornetec.Utilities.NetStandard.Files;
using Xunit;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Lornetec.Word.Tests;

public class DocxChangeListTests : ChangeListTestBase
{
    public DocxChangeListTests() : base("changelist-tests-") { }

    /// <summary>Paragraphs of runs; a run written "+x" is a tracked insertion, "-x" a tracked deletion.</summary>
    private string BuildTrackedDocx(params string[][] paragraphs)
    {
        var body = new W.Body();
        // One counter spans all paragraphs, so revision ids stay unique across the document. For
        // example, ["+a", "-b"] then ["+c"] gives ids 1, 2 and 3.
        int id = 1;
        foreach (string[] runs in paragraphs)
        {
            var paragraph = new W.Paragraph();
            foreach (string run in runs)
            {
                // The first character is the marker and is dropped, so every string needs one. A
                // plain run is written with a leading space, so " Kept " becomes "Kept ".
                string text = run.Substring(1);
                // A deletion must hold DeletedText rather than Text for Word to treat its content
                // as removed. Any marker other than + or - gives an unrevised run.
                paragraph.AppendChild<DocumentFormat.OpenXml.OpenXmlElement>(run[0] switch
                {
                    '+' => new W.InsertedRun(new W.Run(new W.Text(text) { Space = DocumentFormat.OpenXml.SpaceProcessingModeValues.Preserve }))
                        { Id = (id++).ToString(), Author = "Ann", Date = new DateTime(2024, 1, 1) },
                    '-' => new W.DeletedRun(new W.Run(new W.DeletedText(text) { Space = DocumentFormat.OpenXml.SpaceProcessingModeValues.Preserve }))
                        { Id = (id++).ToString(), Author = "Bob", Date = new DateTime(2024, 1, 1) },
                    _ => new W.Run(new W.Text(text) { Space = DocumentFormat.OpenXml.SpaceProcessingModeValues.Preserve }),
                });
            }

            body.AppendChild(paragraph);
        }

        // Every test writes to the same file name, but each test instance has its own temp folder,
        // so the files never collide.
        return this.WriteDocx("tracked.docx", body);
    }

    private static (ChangeListData Data, Lornetec.Docx.ChangeList.Models.ClausesData? Clauses) Build(string path)
    {
        using var model = DocxModel.Open(new FilePath(path));
        return BuildChangeList(model);
    }

    /// <summary>
    /// Single requires exactly one document token with the operation's id and fails if none or
    /// several match.
    /// </summary>
    private static string TokenText(ChangeListData data, string? tokenId) =>
        data.DocumentTokens.Single(t => t.Token.Id == tokenId).Token.Text;

    [Fact]
    public void ChangeListHasAnInsertionAndADeletionWithTheirText()
    {
        var (data, _) = Build(this.BuildTrackedDocx(new[] { " Kept ", "+Added", "-Removed" }));

        var operations = data.Operations.Select(o => o.Operation).ToList();
        // Single also asserts that the change list holds just one insertion and one deletion for
        // the two revised runs.
        var insertion = operations.Single(o => o.Type == OperationType.Insertion);
        var deletion = operations.Single(o => o.Type == OperationType.Deletion);

        Assert.Equal("Added", TokenText(data, insertion.TokenId));
        Assert.Equal("Removed", TokenText(data, deletion.TokenId));
        Assert.Equal("Ann", insertion.Author);
        Assert.Equal("Bob", deletion.Author);
        // Every operation must belong to the main document part, since the file has no headers,
        // footnotes or comments.
        Assert.All(data.Operations, o => Assert.Equal(PartType.Main, o.Part.PartType));
    }

    [Fact]
    public void UnrevisedDocumentHasNoChanges()
    {
        var (data, _) = Build(this.BuildTrackedDocx(new[] { " Nothing changed here." }));

        // Other kinds of operation may exist; only insertions and deletions are ruled out.
        Assert.DoesNotContain(data.Operations, o => o.Operation.Type is OperationType.Insertion or OperationType.Deletion);
        // The leading marker space is stripped, so the whole paragraph's text must appear as one
        // token.
        Assert.Contains(data.DocumentTokens, t => t.Token.Text == "Nothing changed here.");
    }

    [Fact]
    public void ClausesMarkOnlyTheChangedParagraph()
    {
        var (_, clauses) = Build(this.BuildTrackedDocx(
            new[] { " First clause stays." },
            new[] { " Second clause ", "+gains words", "." }));

        Assert.NotNull(clauses);
        // HasChanges follows paragraph order: the first paragraph has no revisions, and the second
        // has an inserted run.
        Assert.Equal(new[] { false, true }, clauses!.Clauses.Select(c => c.HasChanges).ToArray());
    }

    [Fact]
    public void ChangeListKeepsACommentWhoseRangeMarksBothTheDeletedAndTheInsertedText()
    {
        var date = new DateTime(2024, 1, 1);
        // Comment 0 has two range pairs, one around the deleted run and one around the inserted
        // run, and one reference run after them.
        var path = this.WriteDocx("commented.docx", new W.Body(new W.Paragraph(
            new W.Run(new W.Text("Fees are ") { Space = DocumentFormat.OpenXml.SpaceProcessingModeValues.Preserve }),
            new W.CommentRangeStart { Id = "0" },
            new W.DeletedRun(new W.Run(new W.DeletedText("low"))) { Id = "1", Author = "Bob", Date = date },
            new W.CommentRangeEnd { Id = "0" },
            new W.CommentRangeStart { Id = "0" },
            new W.InsertedRun(new W.Run(new W.Text("fixed"))) { Id = "2", Author = "Ann", Date = date },
            new W.CommentRangeEnd { Id = "0" },
            new W.Run(new W.CommentReference { Id = "0" }))));
        // The file is reopened for writing to add the comments part. The using block saves and
        // closes it before Build reads it.
        using (var doc = DocumentFormat.OpenXml.Packaging.WordprocessingDocument.Open(path, true))
        {
            doc.MainDocumentPart!.AddNewPart<DocumentFormat.OpenXml.Packaging.WordprocessingCommentsPart>().Comments =
                new W.Comments(new W.Comment(new W.Paragraph(new W.Run(new W.Text("Check the fees.")))) { Id = "0", Author = "Ann", Date = date });
        }

        var (data, _) = Build(path);

        // Both ranges belong to comment 0, so the change list must keep one comment, not one per
        // range and not none.
        Assert.Single(data.Comments);
    }

    [Fact]
    public void ClausesMergeTheParagraphsOfATableRowInsideAContentControl()
    {
        static W.Paragraph Para(string text) => new(new W.Run(new W.Text(text)));
        // One table row with one cell, holding a block content control with two paragraphs, then a
        // plain paragraph after the table.
        var path = this.WriteDocx("table.docx", new W.Body(
            new W.Table(
                new W.TableGrid(new W.GridColumn { Width = "5000" }),
                new W.TableRow(new W.TableCell(new W.SdtBlock(new W.SdtContentBlock(Para("Alpha"), Para("Beta")))))),
            Para("After the table.")));

        var (_, clauses) = Build(path);

        // The row's two paragraphs make one clause, then the paragraph after the table.
        Assert.NotNull(clauses);
        // Without merging there would be three clauses, one per paragraph. Two shows that the
        // row's paragraphs were joined.
        Assert.Equal(2, clauses!.Clauses.Count);
    }
}
