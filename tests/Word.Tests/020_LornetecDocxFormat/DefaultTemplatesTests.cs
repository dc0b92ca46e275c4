/*
 * Compares a left document carrying LISTNUM fields with a right document stripped of every part
 * but settings. The test then checks that the revision gets its styles, notes, comments and list
 * numbering from embedded default templates. PrependListNum makes the left document's paragraphs
 * start with list-number fields. Deleting parts from the right document leaves the comparer with
 * nothing to take from the inputs. WriteDocx, NewComparer, NewTempFileFactory and NewOutputOptions
 * come from DocxCompareTestBase.
 */
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Lornetec.Docx.Compare.Config;
using Xunit;

namespace Lornetec.Word.Tests;

/// <summary>
/// The comparer takes the parts and list definitions a document lacks from 020's embedded default templates.
/// </summary>
public sealed class DefaultTemplatesTests : DocxCompareTestBase
{
    public DefaultTemplatesTests() : base("docxtemplates-") { }

    /// <summary>
    /// Inserts a complete field at index 0, made of a begin character, the instruction, a
    /// separator, a placeholder result "x" and an end character, so the field comes before the
    /// paragraph's text.
    /// </summary>
    private static void PrependListNum(Paragraph paragraph, string instruction) =>
        paragraph.InsertAt(new Run(new FieldChar { FieldCharType = FieldCharValues.Begin }, new FieldCode(instruction),
            new FieldChar { FieldCharType = FieldCharValues.Separate }, new Text("x"),
            new FieldChar { FieldCharType = FieldCharValues.End }), 0);

    [Fact]
    public void Compare_ListNumFieldsAndRevisionWithoutStylesNotesOrComments_UsesTheTemplates()
    {
        var left = WriteDocx("left.docx", "alpha", "beta");
        var right = WriteDocx("right.docx", "alpha", "beta gamma");
        using (var doc = WordprocessingDocument.Open(left, true))
        {
            var paragraphs = doc.MainDocumentPart!.Document.Body!.Elements<Paragraph>().ToList();
            // The two fields use different list names and levels, so each needs its own list
            // definition.
            PrependListNum(paragraphs[0], "LISTNUM OutlineDefault \\l 1");
            PrependListNum(paragraphs[1], "LISTNUM LegalDefault \\l 2");
        }
        using (var doc = WordprocessingDocument.Open(right, true))
        {
            var main = doc.MainDocumentPart!;
            // ToList materializes the parts before deletion, so the collection being enumerated is
            // not changed while it is walked. Only the settings part remains.
            main.DeleteParts(main.Parts.Select(p => p.OpenXmlPart).Where(p => p is not DocumentSettingsPart).ToList());
        }

        var result = NewComparer(NewTempFileFactory()).Compare(left, right, new DocxCompareConfig { Output = NewOutputOptions() });

        using var revision = WordprocessingDocument.Open(result.RevisionDocxFilePath, false);
        var revised = revision.MainDocumentPart!;
        var body = revised.Document.Body!;
        // Each LISTNUM field shows up as a deleted run holding its list number, in document order.
        Assert.Equal(new[] { "I.", "1.1." }, body.Descendants<DeletedRun>().Select(r => r.InnerText));
        // The inserted runs are joined, so the check holds however the insertion is split into
        // runs.
        Assert.Equal(" gamma", string.Concat(body.Descendants<InsertedRun>().Select(r => r.InnerText)));
        Assert.Contains(revised.StyleDefinitionsPart!.Styles!.Elements<Style>(), s => s.StyleId == "Normal");
        // The footnotes and endnotes parts each hold exactly the notes with ids -1 and 0, in that
        // order, even though the right document has neither part.
        Assert.Equal(new[] { -1L, 0L }, revised.FootnotesPart!.Footnotes!.Elements<Footnote>().Select(f => f.Id!.Value));
        Assert.Equal(new[] { -1L, 0L }, revised.EndnotesPart!.Endnotes!.Elements<Endnote>().Select(e => e.Id!.Value));
        Assert.NotNull(revised.WordprocessingCommentsPart);
    }
}
