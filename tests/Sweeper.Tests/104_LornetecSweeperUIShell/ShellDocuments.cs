/*
 * Builds the small sample files the shell tests feed through the handlers, each returned as a byte
 * array. Word, Excel and PowerPoint packages are made with the Open XML SDK, a PDF with PdfPig, a
 * zip wrapping the docx, and a JPEG tagged through exiftool. The Open XML builders write into a
 * MemoryStream and close the package before copying the bytes out, so every part is flushed.
 * ZipEntry and ImageTags read results back for the assertions.
 */
using System;
using System.IO;
using System.IO.Compression;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;
using P = DocumentFormat.OpenXml.Presentation;
using S = DocumentFormat.OpenXml.Spreadsheet;
using W = DocumentFormat.OpenXml.Wordprocessing;
using D = DocumentFormat.OpenXml.Drawing;

namespace Lornetec.Sweeper.Tests;

/// <summary>
/// Small documents for the shell tests: each carries an author ("Alice Author") to be cleaned and
/// body text ("Keep me") that must survive.
/// </summary>
internal static class ShellDocuments
{
    public const string Author = "Alice Author";
    public const string Body = "Keep me";

    public static byte[] MakeDocx()
    {
        using var stream = new MemoryStream();
        // The nested using block disposes the package, which writes its parts, before
        // stream.ToArray copies the bytes out.
        using (var doc = WordprocessingDocument.Create(stream, WordprocessingDocumentType.Document))
        {
            var main = doc.AddMainDocumentPart();
            main.Document = new W.Document(new W.Body(new W.Paragraph(new W.Run(new W.Text(Body)))));
            var comments = main.AddNewPart<WordprocessingCommentsPart>();
            comments.Comments = new W.Comments(new W.Comment(new W.Paragraph(new W.Run(new W.Text("Check this"))))
            {
                Id = "1", Author = "Bob Reviewer", Initials = "BR",
            });
            doc.PackageProperties.Creator = Author;
            doc.PackageProperties.Title = "Quarterly Report";
        }

        return stream.ToArray();
    }

    public static byte[] MakeXlsx()
    {
        using var stream = new MemoryStream();
        using (var doc = SpreadsheetDocument.Create(stream, SpreadsheetDocumentType.Workbook))
        {
            var workbook = doc.AddWorkbookPart();
            workbook.Workbook = new S.Workbook();
            var sheet = workbook.AddNewPart<WorksheetPart>();
            // The text is stored as an inline string rather than in a shared-string table. The
            // worksheet's own inner text therefore equals Body, which the xlsx clean test
            // compares.
            sheet.Worksheet = new S.Worksheet(new S.SheetData(new S.Row(new S.Cell
            {
                CellReference = "A1", DataType = S.CellValues.InlineString, InlineString = new S.InlineString(new S.Text(Body)),
            }) { RowIndex = 1 }));
            workbook.Workbook.AppendChild(new S.Sheets(new S.Sheet { Id = workbook.GetIdOfPart(sheet), SheetId = 1, Name = "Sheet1" }));
            doc.PackageProperties.Creator = Author;
        }

        return stream.ToArray();
    }

    public static byte[] MakePptx()
    {
        using var stream = new MemoryStream();
        using (var doc = PresentationDocument.Create(stream, PresentationDocumentType.Presentation))
        {
            var presentation = doc.AddPresentationPart();
            presentation.Presentation = new P.Presentation();
            // The slide links to a layout, and the layout to a master. master.AddPart(layout) then
            // adds the link from master back to layout, which the master's layout id list refers
            // to by relationship id.
            var slide = presentation.AddNewPart<SlidePart>();
            var layout = slide.AddNewPart<SlideLayoutPart>();
            var master = layout.AddNewPart<SlideMasterPart>();
            master.AddPart(layout);
            master.SlideMaster = new P.SlideMaster(
                new P.CommonSlideData(new P.ShapeTree(GroupProperties())),
                new P.SlideLayoutIdList(new P.SlideLayoutId { Id = 2147483649U, RelationshipId = master.GetIdOfPart(layout) }));
            layout.SlideLayout = new P.SlideLayout(new P.CommonSlideData(new P.ShapeTree(GroupProperties())));
            // The presentation links to the master so the master id list below can name it by
            // relationship id.
            presentation.AddPart(master);
            var shapes = new P.ShapeTree(GroupProperties());
            shapes.Append(new P.Shape(
                new P.NonVisualShapeProperties(new P.NonVisualDrawingProperties { Id = 2, Name = "Text" },
                    new P.NonVisualShapeDrawingProperties(), new P.ApplicationNonVisualDrawingProperties()),
                new P.ShapeProperties(),
                new P.TextBody(new D.BodyProperties(), new D.Paragraph(new D.Run(new D.Text(Body))))));
            slide.Slide = new P.Slide(new P.CommonSlideData(shapes));
            // The notes size is the slide size with width and height swapped.
            presentation.Presentation.Append(
                new P.SlideMasterIdList(new P.SlideMasterId { Id = 2147483648U, RelationshipId = presentation.GetIdOfPart(master) }),
                new P.SlideIdList(new P.SlideId { Id = 256, RelationshipId = presentation.GetIdOfPart(slide) }),
                new P.SlideSize { Cx = 9144000, Cy = 6858000 },
                new P.NotesSize { Cx = 6858000, Cy = 9144000 });
            doc.PackageProperties.Creator = Author;
        }

        return stream.ToArray();

        // Gives each shape tree the group-shape properties it starts with. A fresh array is built
        // on every call because an Open XML element can have only one parent.
        static OpenXmlElement[] GroupProperties() =>
        [
            new P.NonVisualGroupShapeProperties(new P.NonVisualDrawingProperties { Id = 1, Name = "" },
                new P.NonVisualGroupShapeDrawingProperties(), new P.ApplicationNonVisualDrawingProperties()),
            new P.GroupShapeProperties(),
        ];
    }

    public static byte[] MakePdf()
    {
        var builder = new PdfDocumentBuilder();
        builder.DocumentInformation.Title = "Settlement Draft";
        builder.DocumentInformation.Author = Author;
        var font = builder.AddStandard14Font(Standard14Font.Helvetica);
        builder.AddPage(PageSize.A4).AddText(Body, 12, new UglyToad.PdfPig.Core.PdfPoint(50, 700), font);
        return builder.Build();
    }

    /// <summary>A zip holding the .docx above.</summary>
    public static byte[] MakeZip(string entryName = "inner.docx")
    {
        // leaveOpen keeps the MemoryStream usable after the archive is disposed. Disposing the
        // archive at the end of the block writes the zip's directory, so ToArray runs only after
        // that.
        using var stream = new MemoryStream();
        using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, leaveOpen: true))
        {
            // The entry stream is closed at the end of the block, before the archive, so the docx
            // bytes are complete inside the entry.
            using var entry = zip.CreateEntry(entryName).Open();
            entry.Write(MakeDocx());
        }

        return stream.ToArray();
    }

    public static byte[] ZipEntry(byte[] zip, string entryName)
    {
        using var archive = new ZipArchive(new MemoryStream(zip), ZipArchiveMode.Read);
        // A missing entry makes GetEntry return null, and the null-forgiving dereference then
        // throws, failing the test.
        using var entry = archive.GetEntry(entryName)!.Open();
        using var copy = new MemoryStream();
        entry.CopyTo(copy);
        return copy.ToArray();
    }

    /// <summary>A JPEG whose Artist tag is the author; null when exiftool is not on the PATH.</summary>
    public static byte[]? MakeJpeg()
    {
        // A GUID-named temp file avoids clashes, and the finally block deletes it on every path.
        var file = Path.Combine(Path.GetTempPath(), $"shell-{Guid.NewGuid():N}.jpg");
        try
        {
            using (var image = new Image<Rgb24>(16, 16, new Rgb24(200, 30, 30)))
            {
                image.SaveAsJpeg(file);
            }

            // -overwrite_original makes exiftool edit the file in place without keeping a backup
            // copy. The body text goes into ImageDescription so the clean test can check a
            // preserved tag. Null from RunExifTool means exiftool failed or is absent.
            return EngineTestSupport.RunExifTool("-overwrite_original", $"-Artist={Author}", "-ImageDescription=" + Body, file) is null
                ? null
                : File.ReadAllBytes(file);
        }
        finally
        {
            File.Delete(file);
        }
    }

    /// <summary>The tags exiftool reads from the image, as "Name: value" lines.</summary>
    public static string ImageTags(byte[] jpeg)
    {
        var file = Path.Combine(Path.GetTempPath(), $"shell-{Guid.NewGuid():N}.jpg");
        try
        {
            File.WriteAllBytes(file, jpeg);
            // -s gives short tag names. The null-forgiving operator assumes exiftool runs, as it
            // did when the image was made.
            return EngineTestSupport.RunExifTool("-s", "-Artist", "-ImageDescription", file)!;
        }
        finally
        {
            File.Delete(file);
        }
    }
}
