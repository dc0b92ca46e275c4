using System;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

namespace Lornetec.Runner.Tests;

/// <summary>
/// Writes the input files the runner tests send (the .docx through the Word tests' writer) and reads their results.
/// </summary>
internal static class RunnerFiles
{
    public static string Docx(string folder, string name, params string[] paragraphs) =>
        Lornetec.Word.Tests.ComparableDocx.Write(folder, name, paragraphs);

    /// <summary>Inserted and deleted text of a revision document.</summary>
    public static (string inserted, string deleted) Revisions(string path)
    {
        using var doc = WordprocessingDocument.Open(path, false);
        var body = doc.MainDocumentPart!.Document.Body!;
        var inserted = string.Concat(body.Descendants<InsertedRun>().SelectMany(r => r.Descendants<Text>()).Select(t => t.Text));
        var deleted = string.Concat(body.Descendants<DeletedRun>().SelectMany(r => r.Descendants<DeletedText>()).Select(t => t.Text));
        return (inserted, deleted);
    }

    /// <summary>All text of a PDF's pages.</summary>
    public static string PdfText(string path)
    {
        using var pdf = UglyToad.PdfPig.PdfDocument.Open(path);
        return string.Join("\n", pdf.GetPages().Select(p => p.Text));
    }

    /// <summary>The body text of a .docx (inserted and kept text, not deleted text).</summary>
    public static string BodyText(string path)
    {
        using var doc = WordprocessingDocument.Open(path, false);
        return doc.MainDocumentPart!.Document.Body!.InnerText;
    }

    /// <summary>The body text when the file is a .docx; empty otherwise.</summary>
    public static string TryBodyText(string path)
    {
        try { return BodyText(path); }
        catch (Exception) { return string.Empty; }
    }
}
