using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Lornetec.PDF.Common;
using Lornetec.PDF.Common.Drawing;
using Lornetec.PDF.Common.Primitives;
using Lornetec.Utilities.NetStandard.Extensions;
using Color = System.Drawing.Color;
using Path = Lornetec.PDF.Common.Drawing.Path;

namespace Lornetec.PDF.PDFium.Helpers
{
    /// <summary>
    /// This helper class allows you to add page content to paint onto a given source
    /// PDF, which will not interfere with preexisting page content, such as text or other
    /// drawn graphics.
    /// </summary>
    // ReSharper disable once InconsistentNaming
    public class PDFHighlighter
        : IEnumerable
    {
        /// <summary>
        /// Kept in insertion order; duplicates and several paths for one page are allowed and
        /// grouped by page only when highlighting.
        /// </summary>
        private readonly List<PdfHighlightPath> _pageIndicesAndPaths;

        /// <summary>
        /// Initializes an instance of the <see cref="PDFHighlighter"/> class.
        /// </summary>
        public PDFHighlighter()
        {
            _pageIndicesAndPaths = new List<PdfHighlightPath>();
        }

        /// <summary>
        /// Initializes an instance of the <see cref="PDFHighlighter"/> class.
        /// </summary>
        public PDFHighlighter(IEnumerable<PdfHighlightPath> pageIndicesAndPaths)
        {
            _pageIndicesAndPaths = new List<PdfHighlightPath>();
            // The source sequence is copied, so later changes to it do not affect this
            // highlighter.
            _pageIndicesAndPaths.AddRange(pageIndicesAndPaths);
        }
        
        /// <summary>
        /// Adds a path to highlight, on a page.
        /// </summary>
        /// <param name="pdfHighlightPath">Path and corresponding page index.</param>
        public void Add(PdfHighlightPath pdfHighlightPath)
        {
            _pageIndicesAndPaths.Add(pdfHighlightPath);
        }
        
        /// <summary>
        /// Adds a path to highlight, on a page.
        /// </summary>
        /// <param name="pageIndicesAndPaths">Paths and corresponding page index.</param>
        public void Add(IEnumerable<PdfHighlightPath> pageIndicesAndPaths)
        {
            _pageIndicesAndPaths.AddRange(pageIndicesAndPaths);
        }

        /// <summary>
        /// Adds a path to highlight, on a page.
        /// </summary>
        /// <param name="pageIndex">PDF page index on which to highlight the path.</param>
        /// <param name="path">Path to highlight.</param>
        public void Add(int pageIndex, Path path)
        {
            _pageIndicesAndPaths.Add(new(pageIndex, path));
        }
        
        /// <summary>
        /// Adds a path to highlight, on a page.
        /// </summary>
        /// <param name="pageIndex">PDF page index on which to highlight the paths.</param>
        /// <param name="paths">Paths to highlight.</param>
        public void Add(int pageIndex, IEnumerable<Path> paths)
        {
            // Each path gets its own entry with the same page index.
            _pageIndicesAndPaths.AddRange(paths.Select(path => new PdfHighlightPath(pageIndex, path)));
        }

        /// <summary>
        /// Simple method to add a highlight rectangle.
        /// </summary>
        /// <param name="pageIndex">0-based page index, e.g. for a 1-paged document this value is 0.</param>
        /// <param name="rectangle">Rectangle to highlight, assumed bottom (lower) left first.</param>
        /// <param name="fillColor">Fill color, which can have transparency.</param>
        /// <param name="blendMode">Specifies what blend mode to use when drawing.</param>
        public void Add(int pageIndex, Rectangle rectangle, Color fillColor,
            BlendMode blendMode = BlendMode.Normal)
        {
            Add(pageIndex, Path.CreateRectangle(rectangle,
                new FillSettings(fillColor), StrokeSettings.None, blendMode));
        }

        /// <summary>
        /// Simple method to add a highlight line segment.
        /// </summary>
        /// <param name="pageIndex">0-based page index, e.g. for a 1-paged document this value is 0.</param>
        /// <param name="lineStartPoint">Start point of the line drawn.</param>
        /// <param name="lineEndPoint">End point of the line drawn.</param>
        /// <param name="strokeColor">Stroke color of the line drawn, which can have transparency.</param>
        /// <param name="lineWidth">Drawn line width, in PDF user space units.</param>
        /// <param name="blendMode">Specifies what blend mode to use when drawing.</param>
        public void Add(int pageIndex, Point lineStartPoint, Point lineEndPoint, Color strokeColor,
            double lineWidth, BlendMode blendMode = BlendMode.Normal)
        {
            Add(pageIndex, Path.CreateLine(lineStartPoint, lineEndPoint,
                new(strokeColor, lineWidth), blendMode));
        }

        /// <summary>
        /// Returns the final generated content stream, e.g. to save.
        /// </summary>
        /// <param name="pdfContentSource">PDF content.</param>
        /// <param name="cancellationToken">Cancellation token, if any.</param>
        /// <returns>PDF content.</returns>
        /// <exception cref="ArgumentNullException"/>
        public byte[] GetHighlightedBytes(
            PDFContentSource pdfContentSource, CancellationToken? cancellationToken = null)
        {
            // The document is disposed after saving, so only the saved bytes leave this method.
            using (PDFiumDocument document = GetHighlightedDocument(pdfContentSource, cancellationToken))
            {
                return document.Save();
            }
        }

        /// <summary>
        /// Returns a highlighted PDF document.
        /// </summary>
        /// <param name="pdfContentSource">PDF content.</param>
        /// <param name="cancellationToken">Cancellation token, if any.</param>
        /// <returns>Loaded and highlighted PDF document to save or something else.</returns>
        /// <exception cref="ArgumentNullException"/>
        public PDFiumDocument GetHighlightedDocument(
            PDFContentSource pdfContentSource, CancellationToken? cancellationToken = null)
        {
            // The caller owns and must dispose the returned document.
            PDFiumDocument document = LoadPdFiumDocument(pdfContentSource);

            try
            {
                Highlight(document, cancellationToken);
            }
            catch
            {
                document.Dispose();
                throw;
            }

            return document;
        }

        private static PDFiumDocument LoadPdFiumDocument(PDFContentSource pdfContentSource)
        {
            // A file path takes precedence over bytes when the source has both.
            if (pdfContentSource.HasFilePath)
            {
                return PDFiumDocument.Load(pdfContentSource.FilePath.AssertNotNull());
            }

            return PDFiumDocument.Load(pdfContentSource.Bytes.AssertNotNull());
        }
        
        /// <summary>
        /// Highlights a given source PDF document as best as possible.
        /// </summary>
        /// <param name="pdfDocument">PDF to highlight.</param>
        /// <param name="cancellationToken">Cancellation token, if any.</param>
        /// <exception cref="InvalidOperationException"></exception>
        /// <exception cref="OperationCanceledException"></exception>
        public void Highlight(PDFiumDocument pdfDocument, CancellationToken? cancellationToken = null)
        {
            // ReSharper disable once LoopCanBePartlyConvertedToQuery
            foreach (var groupedHighlightedPaths in _pageIndicesAndPaths.GroupBy(
                         pageIndexAndPath => pageIndexAndPath.PageIndex,
                         pageIndexAndPath => pageIndexAndPath.Path
                     ))
            {
                // Cancellation is checked once per page, so a page already being written is
                // finished first.
                cancellationToken?.ThrowIfCancellationRequested();

                int groupPageIndex = groupedHighlightedPaths.AssertNotNull().Key;

                // A single bad index aborts the call, but pages processed before it keep their new
                // content.
                if (groupPageIndex < 0 || groupPageIndex >= pdfDocument.Pages.Count)
                {
                    throw new InvalidOperationException(
                        $"Could not highlight paths - page index out of range: {groupPageIndex}.");
                }

                using (PDFiumDocument.Page page = pdfDocument.Pages[groupPageIndex])
                {
                    //Need to make sure the transforms on any existing page content objects
                    //do not have an effect on the appearance of the highlighted paths
                    page.IsolateGraphicState();

                    // All paths for this page are added together, then flushed once.
                    page.Content.PathObjects.Add(groupedHighlightedPaths);
                    // Flush writes the added objects into the page content; skipping it would
                    // leave them out of the saved document.
                    page.Flush();
                }
            }
        }

        /// <summary>
        /// Required method implementation for the enumerator.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage(
            "Design", "CA1065:Do not raise exceptions in unexpected locations",
            Justification = "This is never called, and NotSupportedException is not designed for usage with" +
                            " collection initializer syntax")]
        public IEnumerator GetEnumerator()
        {
            // Exists only so the class can take collection-initializer syntax, which needs
            // IEnumerable plus Add methods.
            throw new NotImplementedException("IEnumerable is only implemented for collection-initializer syntax.");
        }
    }

    /// <summary>
    /// A class to pair a path to highlight with a particular PDF page index. In the collection-
    /// initializer syntax for paths, one can imply the current page index (by either providing a
    /// path with no separately-provided page index, or by repeating the current page index).
    /// </summary>
    public class PdfHighlightPath
    {
        /// <summary>
        /// Path to highlight.
        /// </summary>
        public readonly Path Path;

        /// <summary>
        /// PDF page index of the page to highlight on.
        /// </summary>
        public readonly int PageIndex;

        /// <summary>
        /// Initializes an instance of the <see cref="PdfHighlightPath"/> class.
        /// </summary>
        /// <param name="pageIndex">0-based PDF page index on which to add drawing content.</param>
        /// <param name="path">Path to highlight.</param>
        public PdfHighlightPath(int pageIndex, Path path)
        {
            // The index is not checked here; Highlight rejects out-of-range indices.
            PageIndex = pageIndex;
            Path = path;
        }
    }
}
