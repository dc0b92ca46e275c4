/*
 * Fills a cover-page DOCX template and renders it to PDF. GenerateCoverPage picks a working
 * directory and derives two random file names in it. GenerateDocx then loads the embedded template
 * as editable, checks every structured-document tag in the main part, and writes the two document
 * names into the matching slots. The filled DOCX is saved and handed to PdfExporter, and the PDF
 * path is returned. Both the intermediate DOCX and the PDF stay in the working directory.
 */
using System;
using System.Linq;
using System.Reflection;
using Lornetec.Docx.Format;
using Lornetec.Docx.Layout;
using Lornetec.Docx.Layout.Engine;
using Lornetec.Docx.Layout.Fonts;
using Lornetec.Docx.Layout.Parsing;
using Lornetec.Docx.Rendering;
using Lornetec.Docx.Rendering.Pdf;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;
using Lornetec.Xml;
using PdfRendering;

namespace Lornetec.ExportComparisonAsPdf;

/// <summary>
/// <see cref="ICoverPageGenerator"/> implementation that builds the cover page from a single-page
/// DOCX template embedded in this assembly. The template carries two structured-document tags
/// (<c>LeftDocName</c> and <c>RightDocName</c>); this generator fills only their placeholder runs.
/// The template is rendered to PDF exactly once, in <see cref="GenerateCoverPage"/>.
/// </summary>
public sealed class DocxLayoutCoverPageGenerator(ITempFileFactory tempFileFactory) : ICoverPageGenerator
{
    public string GenerateCoverPage(FileName leftDocName, FileName rightDocName, Directory? workingDir = null)
    {
        // When the caller gives no directory, each call gets its own fresh temp directory, made
        // writable before anything is written.
        workingDir ??= tempFileFactory.GetNewTempDirectory().EnsureWritable();

        // The DOCX and PDF names each draw their own 8-character identifier, so they differ in
        // more than the extension.
        var docxPath = workingDir / FileName.Create($@"cover-{GuidExtensions.Identifier(8)}", FileExtension.Docx);

        var outputFileName = FileName.Create($@"cover-{GuidExtensions.Identifier(8)}", FileExtension.Pdf);
        var outputFilePath = workingDir / outputFileName;

        GenerateDocx(docxPath, leftDocName.ToString(), rightDocName.ToString());
        PdfExporter.RenderToPdf(docxPath, outputFilePath);
        return outputFilePath.ToString();
    }

    private static void GenerateDocx(FilePath docxPath, string leftName, string rightName)
    {
        var bytes = ReadTemplateBytes();
        using var doc = DocxDocument.Open(bytes, isEditable: true);

        var main = doc.MainDocxPart;
        var sdtSlots = main.XRoot.Descendants(XNames.W.sdt);
        foreach (var sdt in sdtSlots)
        {
            // TagId returns null for an sdt without a tag. Such an sdt, or one with any other tag,
            // matches no case and is left unchanged.
            switch (TagId(sdt))
            {
                case "LeftDocName":
                    SetSlotText(sdt, leftName);
                    break;
                case "RightDocName":
                    SetSlotText(sdt, rightName);
                    break;
            }
        }

        doc.SaveAs(docxPath.ToString());
    }

    /// <summary>
    /// AssertNotNull fails when no manifest resource has exactly this name.
    /// </summary>
    private static byte[] ReadTemplateBytes()
    {
        using var stream = Assembly.GetExecutingAssembly()
                           .GetManifestResourceStream("Lornetec.ExportComparisonAsPdf.Properties.cover-template.docx")
                           .AssertNotNull();
        return stream.ReadFully();
    }

    private static string? TagId(XElement sdt)
    {
        return sdt.Element(XNames.W.sdtPr)?.Element(XNames.W.tag)?.Attribute(XNames.W.val)?.Value;
    }

    private static void SetSlotText(XElement sdt, string value)
    {
        // The whole value goes into the first w:t element and every later w:t in the slot is
        // removed. A placeholder split over three text elements therefore ends up as one element
        // holding the value, while the enclosing runs stay in place. The slot must contain at
        // least one w:t.
        var content = sdt.Element(XNames.W.sdtContent).AssertNotNull();
        var runs = content.Descendants(XNames.W.t).ToList();
        runs[0].Value = value;

        runs.Skip(1).Remove();
    }
}
