/*
 * Builds a side-by-side comparison PDF file and returns its path. The generated cover page is
 * loaded and opened as the result document with a two-column layout. Both input documents are
 * padded with blank pages so their pages line up with the page pairs. The right document's pages
 * are imported into the result, then the left document's pages are imported using an interleaving
 * string. If the cover page is not wanted it is removed last, and the saved bytes are written to
 * the working directory, or to a fresh temp directory when none is given.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Lornetec.PDF.Common.Primitives;
using Lornetec.PDF.PDFium;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.ExportComparisonAsPdf;

public class SideBySideExportGenerator
{
    private readonly ICoverPageGenerator _coverPageGenerator;
    private readonly ITempFileFactory _tempFileFactory;

    public SideBySideExportGenerator(ICoverPageGenerator coverPageGenerator, ITempFileFactory tempFileFactory)
    {
        _coverPageGenerator = coverPageGenerator;
        _tempFileFactory = tempFileFactory;
    }

    public string GenerateFileAndReturnPath(FileName leftDocName, FileName rightDocName, byte[] oldDoc,
        byte[] newDoc,
        IReadOnlyList<PdfPagePair> pagePairs, bool includeFirstPage, Directory? workingDir = null, CancellationToken? cancellationToken = default)
    {
        cancellationToken?.ThrowIfCancellationRequested();

        var coverPage = GenerateCoverPageAndReturnBytes(leftDocName, rightDocName, workingDir);

        return GenerateExportAndReturnPath(includeFirstPage, coverPage, oldDoc, newDoc, pagePairs, workingDir, cancellationToken);
    }

    private byte[] GenerateCoverPageAndReturnBytes(FileName leftDocName, FileName rightDocName, Directory? workingDir)
    {
        var coverPage = _coverPageGenerator.GenerateCoverPage(leftDocName, rightDocName, workingDir);
        return PDFiumDocument.LoadBytes(coverPage);
    }

    private string GenerateExportAndReturnPath(bool includeFirstPage, byte[] coverPage, byte[] oldDoc,
        byte[] newDoc,
        IReadOnlyList<PdfPagePair> pagePairs, Directory? workingDir = null, CancellationToken? cancellationToken = default)
    {
        if (workingDir is null)
            workingDir = _tempFileFactory.GetNewTempDirectory().EnsureWritable();
        // The file name joins a fixed prefix with today's date formatted as yy-MM-dd.
        var outputFileName = System.IO.Path.Combine((string)workingDir, $"comparison-export" + DateTime.Today.DatetimeToStr("yy-MM-dd") + ".pdf");

        using var result = MergePages(coverPage, includeFirstPage);
        using var left = PDFiumDocument.Load(oldDoc);
        using var right = PDFiumDocument.Load(newDoc);

        MergeInteractively(pagePairs, result, left, right, cancellationToken);

        // The cover page stays at index 0 of the result throughout merging, so it is dropped only
        // after the imported pages follow it.
        if (!includeFirstPage)
        {
            result.Pages.RemoveAt(0);
        }

        var exportedPdfContents = result.Save();
        IoTools.WriteAllBytes(outputFileName, exportedPdfContents);

        return outputFileName;
    }

    private static PDFiumDocument MergePages(byte[] bytes, bool direction)
    {
        var doc = PDFiumDocument.Load(bytes);

        // includeFirstPage picks the layout name: TwoColumnRight when the cover page is kept,
        // TwoColumnLeft otherwise.
        var layoutDirection = direction ? "TwoColumnRight" : "TwoColumnLeft";
        
        doc.SetDocumentLayout(layoutDirection);
        return doc;
    }

    private static void MergeInteractively(
        IReadOnlyList<PdfPagePair> pairs,
        PDFiumDocument dest,
        PDFiumDocument left,
        PDFiumDocument right,
        CancellationToken? cancellationToken = default)
    {
        // Blank filler pages take the size of each document's first page, read before any padding,
        // so each document needs at least one page.
        var leftSize = SizeOfFirstPage(left);
        var rightSize = SizeOfFirstPage(right);

        var leftIdx = 0;
        var rightIdx = 0;

        for (var i = 0; i < pairs.Count; i++)
        {
            cancellationToken?.ThrowIfCancellationRequested();

            var (lPage, rPage) = pairs[i];

            // A present page only advances the index, while a missing one gets a blank page
            // inserted at that position, so slot i of each document matches pair i. For pairs
            // (0,0), (none,1), (1,2) the left document gets a blank page at index 1.
            if (lPage.HasValue)
                leftIdx++;
            else
                left.Pages.InsertAt(leftIdx++, leftSize);

            if (rPage.HasValue)
                rightIdx++;
            else
                right.Pages.InsertAt(rightIdx++, rightSize);
        }
        
        cancellationToken?.ThrowIfCancellationRequested();

        var leftPgCount = left.Pages.Count;
        var rightPgCount = right.Pages.Count;

        var interleaveString = CreateInterleavedPagesString(leftPgCount, rightPgCount);

        dest.ImportPages(right);
        
        cancellationToken?.ThrowIfCancellationRequested();

        dest.ImportPagesInterleaved(left, null, interleaveString);
    }


    /// <summary>
    /// For each left page i, emits 1 + min(i, rightPagesCount) separated by commas, so three left
    /// pages and two right pages give 1,2,3.
    /// </summary>
    private static string CreateInterleavedPagesString(int leftPagesCount, int rightPagesCount)
    {
        var result = string.Empty;
        for (var i = 0; i < leftPagesCount; i++)
        {
            result += $"{1 + Math.Min(i, rightPagesCount)},";
        }

        // Drops the trailing comma.
        result = result.Remove(result.Length - 1);
        return result;
    }

    private static Size SizeOfFirstPage(PDFiumDocument doc)
    {
        // The page handle is disposed once its size has been read.
        using var firstPage = doc.Pages[0];
        return firstPage.PageSize;
    }
}
