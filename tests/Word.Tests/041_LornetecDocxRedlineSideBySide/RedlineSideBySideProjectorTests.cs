/*
 * Tests that a redline revision is projected onto its two source documents. A deletion shows only
 * on the left, an insertion only on the right, and both spans share one change group. Some tests
 * hand-build a revision whose paragraph carries dr: provenance attributes naming the sources'
 * w14:paraId values, then call the static Project. Another runs the real comparer through
 * CompareAndProject and reads back the paraId pair it recorded. The move test weaves raw XML atoms
 * into groups for MoveParts.Apply, and the last test checks that FromPdf mode is refused.
 */
using System;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Lornetec.Docx.Compare;
using Lornetec.Docx.Compare.Config;
using Lornetec.Docx.RedlineSideBySide;
using Lornetec.Utilities.NetStandard.Files;
using Xunit;

namespace Lornetec.Word.Tests;

public sealed class RedlineSideBySideProjectorTests : DocxCompareTestBase
{
    /// <summary>
    /// The prefix names the per-test temp folder that the base class creates here and deletes on
    /// Dispose.
    /// </summary>
    public RedlineSideBySideProjectorTests() : base("redlinesbs-") { }

    private RedlineSideBySideProjector NewProjector()
    {
        // One factory feeds both the comparer and the projector, so every temp file lands in this
        // test's folder.
        var temp = NewTempFileFactory();
        return new RedlineSideBySideProjector(NewComparer(temp), temp);
    }

    /// <summary>
    /// Defaults to no compatibility mode; the output options write revision.docx into the test
    /// folder with validation turned off.
    /// </summary>
    private DocxCompareConfig Config(DocxCompareCompatibilityMode mode = DocxCompareCompatibilityMode.None) => new()
    {
        DocxCompareCompatibilityMode = mode,
        Output = NewOutputOptions(),
    };

    /// <summary>
    /// Namespace of the dr: provenance attributes that WriteRevision puts on the revision
    /// paragraph.
    /// </summary>
    private const string Dr = "https://docdiff.example/2022/docx";
    private const string W14 = "http://schemas.microsoft.com/office/word/2010/wordml";

    /// <summary>
    /// Joins, in span order, the text of one kind of span on one side; gives the empty string when
    /// no span matches, which the tests use to assert that a side shows none of that kind.
    /// </summary>
    private static string Text(SideProjection side, SpanKind kind) =>
        string.Concat(side.Spans.Where(span => span.Kind == kind).Select(span => span.Text));

    // A source as StampedSource leaves it: one paragraph carrying a w14:paraId.
    private string WriteSource(string name, string paraId, string text)
    {
        var path = WriteDocx(name, text);
        using var doc = WordprocessingDocument.Open(path, true);
        // Single holds because WriteDocx was given exactly one paragraph.
        var paragraph = doc.MainDocumentPart!.Document.Body!.Elements<Paragraph>().Single();
        paragraph.SetAttribute(new OpenXmlAttribute("w14", "paraId", W14, paraId));
        doc.MainDocumentPart.Document.Save();
        return path;
    }

    // A revision as the comparer writes it with provenance: the paragraph names both source
    // paragraphs, the changed word is a w:del followed by a w:ins.
    private string WriteRevision(string leftParaId, string rightParaId, string before, string deleted, string inserted, string after)
    {
        // The placeholder only gets a valid package on disk; its paragraph is removed below.
        var path = WriteDocx("revision.docx", "placeholder");
        using var doc = WordprocessingDocument.Open(path, true);
        var body = doc.MainDocumentPart!.Document.Body!;
        // Preserve keeps the trailing and leading spaces of pieces such as "The quick " and "
        // fox." so the joined text reads correctly.
        var paragraph = new Paragraph(
            new Run(new Text(before) { Space = SpaceProcessingModeValues.Preserve }),
            new DeletedRun(new Run(new DeletedText(deleted) { Space = SpaceProcessingModeValues.Preserve })) { Id = "1", Author = "A" },
            new InsertedRun(new Run(new Text(inserted) { Space = SpaceProcessingModeValues.Preserve })) { Id = "2", Author = "A" },
            new Run(new Text(after) { Space = SpaceProcessingModeValues.Preserve }));
        paragraph.SetAttribute(new OpenXmlAttribute("dr", "changeType", Dr, "Match"));
        // "p1" is the key under which RevisionParagraphs stores the source paraId pair, as the
        // CompareAndProject test reads it.
        paragraph.SetAttribute(new OpenXmlAttribute("dr", "revisionParaId", Dr, "p1"));
        paragraph.SetAttribute(new OpenXmlAttribute("dr", "leftParaId", Dr, leftParaId));
        paragraph.SetAttribute(new OpenXmlAttribute("dr", "rightParaId", Dr, rightParaId));
        // Removing every paragraph first leaves the built paragraph as the only one in the body.
        body.RemoveAllChildren<Paragraph>();
        body.Append(paragraph);
        doc.MainDocumentPart.Document.Save();
        return path;
    }

    [Fact]
    public void Project_ChangedWord_DeletionOnLeftInsertionOnRight()
    {
        // Both sources and both sides of the revision use paraId 00000001, so the projector pairs
        // this one paragraph on each side.
        var left = WriteSource("left.docx", "00000001", "The quick brown fox.");
        var right = WriteSource("right.docx", "00000001", "The quick red fox.");
        var revision = WriteRevision("00000001", "00000001", "The quick ", "brown", "red", " fox.");

        // Project is static and needs no comparer; it only reads the three files already written.
        var projection = RedlineSideBySideProjector.Project(revision, left, right, CommentOptions.HideAll);

        Assert.Equal("brown", Text(projection.Left, SpanKind.Delete));
        Assert.Equal("red", Text(projection.Right, SpanKind.Insert));
        // Each side only shows the text it has: no insertion on the left, no deletion on the right.
        Assert.Equal(string.Empty, Text(projection.Left, SpanKind.Insert));
        Assert.Equal(string.Empty, Text(projection.Right, SpanKind.Delete));
        // The deletion and the insertion are one change, so both sides point at the same group.
        var group = Assert.Single(projection.Left.Spans, span => span.Kind == SpanKind.Delete).Group;
        Assert.Equal(group, Assert.Single(projection.Right.Spans, span => span.Kind == SpanKind.Insert).Group);
    }

    [Fact]
    public void CompareAndProject_ChangedWord_PairsTheSourceParagraphs()
    {
        var left = WriteDocx("left.docx", "The quick brown fox.");
        var right = WriteDocx("right.docx", "The quick red fox.");

        // Unlike the test above, the sources carry no paraId here, so the stamping and provenance
        // both come from the comparer.
        var projection = NewProjector().CompareAndProject(left, right, Config());

        // The sources are stamped with w14:paraId values; the comparer carries them onto the revision paragraph.
        Assert.Equal(("00000001", "00000001"), projection.RevisionParagraphs["p1"]);
        Assert.Equal("brown", Text(projection.Left, SpanKind.Delete));
        Assert.Equal("red", Text(projection.Right, SpanKind.Insert));
        var group = Assert.Single(projection.Left.Spans, span => span.Kind == SpanKind.Delete).Group;
        Assert.Equal(group, Assert.Single(projection.Right.Spans, span => span.Kind == SpanKind.Insert).Group);
    }

    [Fact]
    public void MoveParts_DeletionInMoveToRangeNotAlignedWithMoveFrom_IsKept()
    {
        const string w = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";
        // Paragraph one moves "Alpha" out under move1. Paragraph two moves it in, and inside the
        // same move-to range it also deletes "Zeta", which has nothing matching in the move-from
        // paragraph.
        var body = Lornetec.Xml.XDocument.Parse(
            $"<w:body xmlns:w=\"{w}\">" +
            "<w:p><w:moveFromRangeStart w:id=\"1\" w:name=\"move1\"/><w:moveFrom w:id=\"2\"><w:r><w:t>Alpha</w:t></w:r></w:moveFrom><w:moveFromRangeEnd w:id=\"1\"/></w:p>" +
            "<w:p><w:moveToRangeStart w:id=\"3\" w:name=\"move1\"/><w:moveTo w:id=\"4\"><w:r><w:t>Alpha</w:t></w:r></w:moveTo>" +
            "<w:del w:id=\"5\"><w:r><w:delText>Zeta</w:delText></w:r></w:del><w:moveToRangeEnd w:id=\"3\"/></w:p>" +
            "</w:body>").Root!;
        // Every paragraph is tagged with the same part name "part".
        var paragraphs = body.Elements(Lornetec.Xml.XNamespace.Get(w) + "p").Select(p => ("part", p)).ToArray();
        // Mapping each moveFrom and moveTo element to "move1" ties the two paragraphs together as
        // one move.
        var moveNames = body.Descendants()
            .Where(e => e.Name.LocalName is "moveFrom" or "moveTo")
            .ToDictionary(e => e, _ => "move1");
        var groups = new System.Collections.Generic.Dictionary<int, ChangeGroup>();
        var weave = paragraphs.ToDictionary(p => p.p, p => ParagraphAtoms.Read(p.p).Select(atom =>
        {
            // Group ids come from the atom kind, so every atom of one kind shares a group; a kind
            // whose numeric value is 2 gets group 3.
            var group = 1 + (int)atom.Kind;
            // Registering a group on each atom overwrites repeats, leaving one ChangeGroup per
            // kind.
            groups[group] = new ChangeGroup(group, "part", null, null, null);
            return atom with { Group = group };
        }).ToList());

        // The test reads the same weave lists afterwards, so any atom that Apply drops from them
        // would be missing below.
        MoveParts.Apply(paragraphs, weave, groups, moveNames);

        var moveTo = weave[paragraphs[1].p];
        // Atom values are characters, so the Delete atoms of the move-to paragraph join back into
        // the word they spell.
        Assert.Equal("Zeta", new string(moveTo.Where(a => a.Kind == SpanKind.Delete).Select(a => a.Value).ToArray()));
    }

    [Fact]
    public void CompareFromStampedSources_FromPdfMode_IsRefused()
    {
        var left = WriteDocx("left.docx", "Alpha.");
        var right = WriteDocx("right.docx", "Beta.");

        // Only the compatibility mode differs from a normal run, and it must fail with
        // NotSupportedException before any output is produced.
        Assert.Throws<NotSupportedException>(() => NewProjector().CompareFromStampedSources(
            (FilePath)left, (FilePath)right, Config(DocxCompareCompatibilityMode.FromPdf)));
    }
}
