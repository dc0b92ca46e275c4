/*
 * Converts a PDF to DOCX by cutting it into runs of adjacent pages, split by whether each page has
 * text elements. Each run is saved as a temporary PDF, converted separately by the wrapped
 * converter, and the results are joined in page order with Aspose.Words. When the pages form no
 * more than one such run, the whole file goes straight to the wrapped converter instead.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Lornetec.Aspose.Words;
using Lornetec.Docx.Common;
using Lornetec.Office.Word;
using Lornetec.PDF.PDFium;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;
using log4net;

namespace Lornetec.CompareRunner.PDFCompare;

public class SlicingPdfToDocxConverter : IPdfToDocxConverter
{
    /// <summary>
    /// The wrapped converter does the real work, both for the single-file fallback and for each
    /// slice.
    /// </summary>
    private readonly IPdfToDocxConverter _converter;
    private readonly WordsActivator _wordsActivator;
    private readonly ITempFileFactory _tempFileFactory;
    private static readonly ILog Logger = LogManager.GetLogger(typeof(SlicingPdfToDocxConverter));

    public SlicingPdfToDocxConverter(
        WordApi converter,
        WordsActivator wordsActivator,
        ITempFileFactory tempFileFactory
    )
    {
        _converter = converter;
        _wordsActivator = wordsActivator;
        _tempFileFactory = tempFileFactory;
    }

    public void ConvertFileToDocx(string originalFilePath, string outputFilePath, bool stripLineNumbers = false, CancellationToken cancellationToken = default)
    {
        var pdfPath = originalFilePath;
        Assert.That(pdfPath.IsPdf(), "originalFilePath.IsPdf()");

        Logger.Info($"Slicing source PDF {pdfPath}");
        // SplitPdf is a lazy iterator. ToList runs it to the end, so every slice is written and
        // the source document is disposed before any conversion starts.
        var slices = SplitPdf(pdfPath).ToList();

        // The list is empty when the document has zero pages or falls into a single group, for
        // example when every page has text.
        if (slices.Count == 0)
        {
            Logger.Info("No slicing needed, falling back to standard converter");
            _converter.ConvertFileToDocx(pdfPath, outputFilePath, stripLineNumbers, cancellationToken);
            return;
        }

        Logger.Info($"Converting {slices.Count} document slices");
        // Select keeps the slice order, so the joined output follows the original page order.
        var slicePaths = slices.Select(p => ConvertPdfSlice(p.FilePath, cancellationToken)).ToList();

        Logger.Info("Reassembling converted slices");
        JoinDocxFiles((FilePath)outputFilePath, slicePaths.Select(p => p.FilePath).ToList());
        Logger.Info("Conversion complete");
    }

    private IEnumerable<TempFile> SplitPdf(string originalFilePath)
    {
        var originalName = Path.GetFileNameWithoutExtension(originalFilePath);
        using var sourceDocument = PDFiumDocument.Load(originalFilePath);
        // Pages with no text elements get key 1 and the rest get key 0. For example, pages [text,
        // text, textless, text] form groups {0,1}, {2} and {3}, which gives three slices.
        var sourceGroups = Enumerable
            .Range(0, sourceDocument.Pages.Count)
            .Select(i => sourceDocument.Pages[i])
            .GroupAdjacentBy(p => p.Content.TextElements.Count == 0 ? 1 : 0)
            .ToList();

        // A single group would give one slice identical to the whole file, so the iterator yields
        // nothing.
        if (sourceGroups.Count <= 1)
        {
            yield break;
        }

        foreach (var (sourceGroup, index) in sourceGroups.SelectWithIndex())
        {
            using var slice = PDFiumDocument.Create();
            slice.Pages.Add(sourceGroup);
            // For a source named "report", slice 2 is named "reportslice-2.pdf".
            var path = _tempFileFactory.FromFileName($"{originalName}slice-{index}.pdf");
            slice.Save(path.FilePath);
            yield return path;
        }
    }

    private TempFile ConvertPdfSlice(FilePath p, CancellationToken cancellationToken)
    {
        // For "reportslice-2.pdf" this creates "reportslice-2-ocr-result.docx".
        var file = _tempFileFactory.FromFileName(p.Name.WithoutExt + "-ocr-result.docx");
        _converter.ConvertFileToDocx(p, file.FilePath, cancellationToken: cancellationToken);
        return file;
    }

    private void JoinDocxFiles(FilePath destPath, List<FilePath> sourcePaths)
    {
        // Activation runs before any Aspose document is loaded.
        _wordsActivator.Activate();

        // The first slice is the base document. The list is never empty here because this path
        // needs at least two slices.
        var joinedDoc = new global::Aspose.Words.Document(sourcePaths.First());
        foreach (var doc in sourcePaths.Skip(1))
        {
            var remainingDoc = new global::Aspose.Words.Document(doc);
            // KeepSourceFormatting keeps each slice's own styles rather than mapping them onto the
            // first document's styles.
            joinedDoc.AppendDocument(remainingDoc, global::Aspose.Words.ImportFormatMode.KeepSourceFormatting);
        }

        // Aspose chooses the output format from the extension of destPath.
        joinedDoc.Save(destPath);
    }
}
