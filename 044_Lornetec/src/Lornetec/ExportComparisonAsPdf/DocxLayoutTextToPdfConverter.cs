/*
 * Converts plain text to a PDF by way of a temporary DOCX. Both public overloads wrap their input
 * in a StreamReader and pass it to GenerateFromReader. That method reads the whole text, unifies
 * line endings, builds the DOCX in the working directory with the requested font, and renders it
 * to the caller's output path.
 */
using System;
using System.IO;
using Lornetec.Docx.Processor;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Files;
using PdfRendering;
using Directory = Lornetec.Utilities.NetStandard.Files.Directory;

namespace Lornetec.ExportComparisonAsPdf;

/// <summary>
/// <see cref="ITextToPdfConverter"/> implementation that builds a DOCX via
/// <see cref="DocumentBuilder.CreateDocxFromText"/> and renders it to PDF.
/// </summary>
public sealed class DocxLayoutTextToPdfConverter(ITempFileFactory tempFileFactory)
    : ITextToPdfConverter
{
    public void GeneratePdfForTxtFile(FilePath originalFile, FilePath outputFilePath, string fontFamily = "Calibri",
        Directory? workingDir = null)
    {
        // StreamReader with a path detects a byte-order mark and otherwise reads as UTF-8.
        using var rdr = new StreamReader((string)originalFile);
        GenerateFromReader(rdr, outputFilePath, fontFamily, workingDir);
    }

    public void GeneratePdfForTxtFile(byte[] inputBytes, FilePath outputFilePath, string fontFamily = "Calibri",
        Directory? workingDir = null)
    {
        using var ms = new MemoryStream(inputBytes);
        using var rdr = new StreamReader(ms);
        GenerateFromReader(rdr, outputFilePath, fontFamily, workingDir);
    }

    private void GenerateFromReader(StreamReader reader, FilePath outputFilePath, string fontFamily,
        Directory? workingDir)
    {
        workingDir = ResolveTempDir(workingDir);
        var raw = reader.ReadToEnd();
        // Text is normalised before building the DOCX, so any mix of line-ending styles produces
        // the same paragraphs.
        var text = NormalizeLineEndings(raw);

        var docxName = FileName.Create($@"txt-{GuidExtensions.Identifier(8)}", FileExtension.Docx);
        var docxPath = workingDir / docxName;

        DocumentBuilder.CreateDocxFromText(docxPath, text, fontFamily);

        PdfExporter.RenderToPdf(docxPath, outputFilePath);
    }

    private Directory ResolveTempDir(Directory? workingDir)
    {
        return workingDir ?? tempFileFactory.GetNewTempDirectory().EnsureWritable();
    }

    private static string NormalizeLineEndings(string text)
    {
        // The order matters. "a\r\nb\rc" becomes "a\nb\nc". Replacing lone '\r' first would turn
        // "\r\n" into "\n\n" and add an empty line.
        return text.Replace("\r\n", "\n").Replace('\r', '\n');
    }
}
