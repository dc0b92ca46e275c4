/*
 * Runs a comparison of two PDFs from start to finish and packs the outcome into a CompareResult.
 * Compare runs these stages in order: optional table detection, loading and extracting text from
 * both PDFium documents, aligning the text elements, generating changes, building a scroll map and
 * building a change set. The injected ComparisonContext holds the incoming comparison only while
 * Compare runs, and supplies the algorithm configuration and the cancellation checks placed
 * between stages. ExtractAndAlignResult carries the extraction and alignment output from
 * GetExtractedAndAlignedContent back to Compare.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Lornetec.PDF.Common;
using Lornetec.PDF.Common.Logging;
using Lornetec.PDF.Common.Primitives;
using Lornetec.PDF.Compare.Changes;
using Lornetec.PDF.Compare.ScrollAlignment;
using Lornetec.PDF.Compare.Summaries;
using Lornetec.PDF.PDFium;
using Lornetec.PDF.PDFiumTextExtraction;
using Lornetec.PDF.PDFiumTextExtraction.TablesInfo;
using Lornetec.Utilities.NetStandard;
using log4net;
using Exception = System.Exception;

namespace Lornetec.PDF.Compare
{
    public class PdfComparer
    {
        /// <summary>
        /// One logger shared by all instances; it records encrypted or unreadable inputs and the
        /// errors that get wrapped.
        /// </summary>
        private static readonly ILog s_log = LogManager.GetLogger(typeof(PdfComparer));

        private readonly TextElementsAligner _textElementsAligner;
        private readonly TextExtractor _textExtractor;
        /// <summary>
        /// Records named stage checkpoints ("TextAlign", "Highlights" and so on) in the order
        /// Compare reaches them, between a start and a stop of "core".
        /// </summary>
        private readonly ComparisonStepsTracker _comparisonTracker;
        private readonly ChangeListGenerator _changeListGenerator;
        private readonly TablesResolver _tablesResolver;
        /// <summary>
        /// Holds the current comparison between Set and Unset in Compare, and answers AlgoConfig
        /// flags and cancellation checks for every helper here.
        /// </summary>
        private readonly ComparisonContext _comparisonContext;
        /// <summary>
        /// Receives the page-count metrics sent by TrackDocumentPages.
        /// </summary>
        private readonly Monitoring.TrackContext _trackContext;
        private readonly ChangeSetBuilder _changeSetBuilder;
        public PdfComparer(
            TextElementsAligner textElementsAligner,
            TextExtractor textExtractor,
            ComparisonStepsTracker comparisonTracker,
            ChangeListGenerator changeListGenerator,
            TablesResolver tablesResolver,
            ComparisonContext comparisonContext,
            Monitoring.TrackContext trackContext,
            ChangeSetBuilder changeSetBuilder)
        {
            _textElementsAligner = textElementsAligner;
            _textExtractor = textExtractor;
            _comparisonTracker = comparisonTracker;
            _changeListGenerator = changeListGenerator;
            _tablesResolver = tablesResolver;
            _comparisonContext = comparisonContext;
            _trackContext = trackContext;
            _changeSetBuilder = changeSetBuilder;
        }

        /// <summary>
        /// Creates a compare result for the pair of PDFs at the given paths.
        /// </summary>
        public CompareResult Compare(string leftFilePath, string rightFilePath) =>
            Compare(IncomingComparisonContextBuilder.ForFiles(leftFilePath, rightFilePath));

        /// <summary>
        /// Creates a compare result for the pair of PDFs described by the given comparison.
        /// </summary>
        public CompareResult Compare(IncomingComparisonContext comparison)
        {
            // Every exit path, including cancellation and errors, reaches the finally block, which
            // unsets the shared context.
            try
            {
                _comparisonTracker.TrackStart(comparison.ComparisonId, "core");

                // The context must be set before any helper reads AlgoConfig or checks for
                // cancellation, because ProcessTables does both next.
                _comparisonContext.Set(comparison);
                // Table detection runs on the file paths, before the documents are opened for text
                // extraction.
                ProcessTables(comparison.LeftFilePath, comparison.RightFilePath, comparison.ComparisonId, comparison.AccountId);

                ExtractAndAlignResult extractAndAlign =
                    GetExtractedAndAlignedContent(comparison.LeftFilePath, comparison.RightFilePath);
                TextAlignmentResult alignmentResult = extractAndAlign.AlignmentResult;
                LabeledTextElement[] leftElements = alignmentResult.Left;
                LabeledTextElement[] rightElements = alignmentResult.Right;
                _comparisonTracker.Track("TextAlign");

                (Change[] changes, Dictionary<int, List<Change[]>> changedPerPage, CompareResult.ResultKind resultKind) =
                    _changeListGenerator.GetChanges(alignmentResult);
                _comparisonTracker.Track("Highlights");

                // Checks for cancellation between the expensive stages so a cancelled comparison
                // stops before scroll alignment.
                _comparisonContext.CheckForCancellation();

                (EditWithLabeledTextElements[] leftEdits, EditWithLabeledTextElements[] rightEdits) editsLeftRight =
                    EditWithLabeledTextElements.GetLeftAndRightEdits(
                        alignmentResult.BodyEdits,
                        leftElements,
                        rightElements);

                // Changes of kind IgnoredChange take no part in scroll alignment, although they
                // still go to OutputChanges and the change set below.
                var changesForScroll = changes.Where(ch => ch.Kind != Change.ChangeKind.IgnoredChange).ToArray();
                ScrollMap scrollMap = ScrollMapGenerator.GetScrollMap(
                    changesForScroll,
                    extractAndAlign.PageSizesLeft,
                    editsLeftRight.leftEdits,
                    extractAndAlign.PageSizesRight,
                    editsLeftRight.rightEdits);
                _comparisonTracker.Track("ScrollingAlignment");

                _comparisonContext.CheckForCancellation();

                // Under the V2-plus output setting this is null, so the result carries only the
                // change set built on the next line.
                var outputtedChanges = OutputChanges(changes);
                var changeSet = _changeSetBuilder.Run(changes, extractAndAlign.IgnoredRegions, changedPerPage);

                // The "core" span stops before the "ResultsBuild" checkpoint, so building the
                // CompareResult object is tracked after the core timing ends.
                _comparisonTracker.TrackStop("core");
                _comparisonTracker.Track("ResultsBuild");
                return new CompareResult(resultKind, scrollMap, changeSet, outputtedChanges, extractAndAlign.Summaries);
            }
            catch (PdfCompareException)
            {
                // rethrow
                throw;
            }
            catch (OperationCanceledException)
            {
                // rethrow
                throw;
            }
            catch (Exception e)
            {
                // Any other exception is logged and wrapped in a PdfCompareException that carries
                // a user-facing message and the original message and exception. The two catches
                // above let PdfCompareException and OperationCanceledException pass through
                // unchanged instead of being wrapped twice.
                s_log.Error("Unknown error occurred during PDF compare.", e);
                throw new PdfCompareException("Sorry, an unknown error occurred trying to compare the documents. Please contact support@vendor.example for help.", e.Message, e);
            }
            finally
            {
                _comparisonContext.Unset();
            }
        }

        /// <summary>
        /// Opens both PDFs, turns load failures into user-facing errors, extracts text from each
        /// side and aligns the results. A password failure or unreadable content leaves the
        /// document null, so the error message can be chosen once both sides are known. An
        /// unexpected load error is wrapped at once.
        /// </summary>
        private ExtractAndAlignResult GetExtractedAndAlignedContent(string leftPath, string rightPath)
        {
            var leftIsEncrypted = false;
            var rightIsEncrypted = false;
            PDFiumDocument leftDoc = null;
            PDFiumDocument rightDoc = null;
            TextExtractionResult leftExtractionResult;
            TextExtractionResult rightExtractionResult;

            try
            {
                leftDoc = PDFiumDocument.Load(leftPath, null);
            }
            catch (PDFiumDocument.InvalidPasswordException)
            {
                s_log.Warn($"Unable to extract text from the left PDF '{leftPath}' because it is encrypted.");
                // Encryption is only noted here; leftDoc stays null and the error is raised after
                // the right side has been tried.
                leftIsEncrypted = true;
            }
            catch (PDFiumDocument.ContentUnreadableException e)
            {
                s_log.Error($"Could not extract text from the left PDF, '{leftPath}'.", e);
            }
            catch (Exception e)
            {
                var msg = $"An unknown error occurred when extracting text from the left PDF, '{leftPath}'.";
                s_log.Error(msg, e);
                throw new PdfCompareException(msg, e.Message, e);
            }

            try
            {
                // If cancellation throws here, the left document is disposed first because the
                // finally further down has not been entered yet.
                _comparisonContext.CheckForCancellation();
            }
            catch
            {
                leftDoc?.Dispose();
                throw;
            }

            try
            {
                rightDoc = PDFiumDocument.Load(rightPath, null);
            }
            catch (PDFiumDocument.InvalidPasswordException)
            {
                s_log.Warn($"Unable to extract text from the right PDF '{rightPath}' because it is encrypted.");
                rightIsEncrypted = true;
            }
            catch (PDFiumDocument.ContentUnreadableException e)
            {
                s_log.Error($"Could not extract text from the right PDF, '{rightPath}'.", e);
            }
            catch (Exception e)
            {
                // The left document is already open at this point, so it must be released before
                // this error is thrown.
                leftDoc?.Dispose();
                var msg = $"An unknown error occurred when extracting text from the right PDF, '{rightPath}'.";
                s_log.Error(msg, e);
                throw new PdfCompareException(msg, e.Message, e);
            }

            try
            {
                _comparisonContext.CheckForCancellation();

                // Check if both documents are inaccessible
                if (leftDoc == null && rightDoc == null)
                {
                    // Picks the extra note from the encryption flags. For example, with the left
                    // encrypted and the right unreadable, only the older-document note is added.
                    // If neither is encrypted, the note stays empty.
                    var extraText = "";
                    if (leftIsEncrypted && rightIsEncrypted)
                    {
                        extraText = "\n(Both documents appear to be encrypted.)";
                    }
                    else if (leftIsEncrypted)
                    {
                        extraText = $"\n(The older document, '{Path.GetFileName(leftPath)}', appears to be encrypted.)";
                    }
                    else if (rightIsEncrypted)
                    {
                        extraText = $"\n(The newer document, '{Path.GetFileName(rightPath)}', appears to be encrypted.)";
                    }
                    throw new PdfCompareException("We weren't able to read either of the documents. Please make sure that the documents aren't encrypted or corrupted." + extraText);
                }

                // error if left document is inaccessible
                if (leftDoc == null)
                {
                    // The left document is called the older one and the right the newer one in
                    // user messages. The encryption hint is added only when the password failure
                    // was the cause.
                    throw new PdfCompareException($"We weren't able to read the older document '{Path.GetFileNameWithoutExtension(leftPath)}'. {(leftIsEncrypted ? "It appears to be encrypted.\n" : "")}Please make sure the document isn't encrypted or corrupted.");
                }
                // error if right document is inaccessible
                if (rightDoc == null)
                {
                    throw new PdfCompareException($"We weren't able to read the newer document '{Path.GetFileNameWithoutExtension(rightPath)}'. {(rightIsEncrypted ? "It appears to be encrypted.\n" : "")}Please make sure the document isn't encrypted or corrupted.");
                }

                // Metrics are sent only once both documents opened, so the page counts are always
                // real.
                TrackDocumentPages(leftDoc.Pages.Count, rightDoc.Pages.Count);

                _comparisonContext.CheckForCancellation();

                // Left is extracted before right. Each extract method disposes its own document
                // after a successful extraction.
                leftExtractionResult = ExtractFromLeftDocument(leftDoc);
                rightExtractionResult = ExtractFromRightDocument(rightDoc);
            }
            finally
            {
                // Releases both documents whichever way the try block exits, including when
                // extraction throws before the extract methods dispose them.
                leftDoc?.Dispose();
                rightDoc?.Dispose();
            }

            // Page sizes come from the extracted documents, one entry per page in page order, and
            // feed the scroll map in Compare.
            var pageSizesLeft = leftExtractionResult.Document.Pages.Select(page => page.PageSize).ToArray();

            var pageSizesRight = rightExtractionResult.Document.Pages.Select(page => page.PageSize).ToArray();

            _comparisonContext.CheckForCancellation();

            // Alignment works only on the two extraction results, so the PDFium documents are no
            // longer needed by this point.
            var alignmentResult = _textElementsAligner.AlignTextElements(leftExtractionResult, rightExtractionResult);

            // Ignored regions are built from the per-side classifications and later passed to the
            // change set builder with the changes.
            var ignoredRegions = IgnoredRegions.Build(
                    leftExtractionResult.Classifications,
                    rightExtractionResult.Classifications);

            var extractionSummaries = CreateSummaries(leftExtractionResult, rightExtractionResult);

            return new ExtractAndAlignResult(
                alignmentResult,
                ignoredRegions,
                extractionSummaries,
                pageSizesLeft,
                pageSizesRight);
        }

        /// <summary>
        /// Sends the counts as doubles together with their sum. For example, 3 left pages and 5
        /// right pages give 3.0, 5.0 and 8.0.
        /// </summary>
        private void TrackDocumentPages(int leftDocumentPages, int rightDocumentPages)
        {
            _trackContext.UpdateMetrics(
                   ("PagesCountLeft", (double)leftDocumentPages),
                   ("PagesCountRight", (double)rightDocumentPages),
                   ("PagesCountSum", (double)(leftDocumentPages + rightDocumentPages)));
        }

        /// <summary>
        /// Builds a text-information summary and a document summary for each side, all four from
        /// the extraction results alone.
        /// </summary>
        private static ExtractionSummaries CreateSummaries(
            TextExtractionResult leftResult, TextExtractionResult rightResult)
        {
            var left = TextInformation.FromTextExtractionResult(leftResult);
            var right = TextInformation.FromTextExtractionResult(rightResult);
            var leftDocument = DocumentSummary.FromTextExtractionResult(leftResult);
            var rightDocument = DocumentSummary.FromTextExtractionResult(rightResult);
            return new ExtractionSummaries(left, right, leftDocument, rightDocument);
        }

        /// <summary>
        /// Returns null when OutputChangesV2Plus is on, and otherwise returns the same array it was
        /// given.
        /// </summary>
        private Change[] OutputChanges(Change[] changes)
        {
            if (_comparisonContext.AlgoConfig.OutputChangesV2Plus)
            {
                return null;
            }

            return changes;
        }

        /// <summary>
        /// Skips table detection entirely unless the DetectTables setting is on.
        /// </summary>
        private void ProcessTables(string leftPath, string rightPath, string comparisonId, string accountId)
        {
            if (_comparisonContext.AlgoConfig.DetectTables)
            {
                _tablesResolver.RunTablesDetection(leftPath, rightPath, comparisonId, accountId);
            }
        }

        /// <summary>
        /// Extracts the right side and keeps only the Core result. Because the tracking step and
        /// the dispose are inside the try, a failure in either of them is also wrapped as a read
        /// error of the right document.
        /// </summary>
        private TextExtractionResult ExtractFromRightDocument(PDFiumDocument rightDoc)
        {
            try
            {
                var rightAddedExtractionSpecs = _textExtractor.Extract(rightDoc, Side.Right);
                var rightExtractionResult = rightAddedExtractionSpecs.Core;
                _comparisonTracker.Track("RightExtractPostProc");

                rightDoc.Dispose();
                return rightExtractionResult;
            }
            catch (PDFiumDocument.MethodFailedException e)
            {
                s_log.Warn("Failure to read right document in text extraction.", e);
                // A PDFium method failure is logged as a warning, and any other exception as an
                // error. Both are rethrown as PdfCompareException with a user-facing message.
                throw new PdfCompareException("We weren't able to read the right document. Please make sure that it isn't encrypted or corrupted.", e.Message, e);
            }
            catch (Exception e)
            {
                s_log.Error("An unknown error occurred during text extraction of right document.", e);
                throw new PdfCompareException("Sorry, an unknown error occurred trying to read the right document. Please make sure that it isn't encrypted or corrupted.", e.Message, e);
            }
        }

        /// <summary>
        /// Mirrors ExtractFromRightDocument for the left side. Here the tracking step and the
        /// dispose run after the try, so a failure in them is not wrapped.
        /// </summary>
        private TextExtractionResult ExtractFromLeftDocument(PDFiumDocument leftDoc)
        {
            TextExtractionResult leftExtractionResult;
            try
            {
                var leftAddedExtractionSpecs = _textExtractor.Extract(leftDoc, Side.Left);
                leftExtractionResult = leftAddedExtractionSpecs.Core;
            }
            catch (PDFiumDocument.MethodFailedException e)
            {
                s_log.Warn("Failure to read left document in text extraction.", e);
                throw new PdfCompareException("We weren't able to read the left document. Please make sure that it isn't encrypted or corrupted.", e.Message, e);
            }
            catch (Exception e)
            {
                s_log.Error("An unknown error occurred during text extraction of left document.", e);
                throw new PdfCompareException("Sorry, an unknown error occurred trying to read the left document. Please make sure that it isn't encrypted or corrupted.", e.Message, e);
            }

            // This checkpoint is recorded only after a successful extraction.
            _comparisonTracker.Track("LeftExtractPostProc");

            leftDoc.Dispose();
            return leftExtractionResult;
        }
    }

    /// <summary>
    /// Immutable carrier for everything GetExtractedAndAlignedContent produces. All values are set
    /// once in the constructor and only exposed through getters.
    /// </summary>
    public class ExtractAndAlignResult
    {
        public TextAlignmentResult AlignmentResult => _alignmentResult;
        public IgnoredRegions IgnoredRegions => _ignoredRegions;
        public ExtractionSummaries Summaries => _summaries;
        /// <summary>
        /// One size per page of the left document, in page order, taken from its extraction result.
        /// </summary>
        public IReadOnlyList<Size> PageSizesLeft => _pageSizesLeft;
        public IReadOnlyList<Size> PageSizesRight => _pageSizesRight;

        private readonly TextAlignmentResult _alignmentResult;
        private readonly IgnoredRegions _ignoredRegions;
        private readonly ExtractionSummaries _summaries;
        private readonly IReadOnlyList<Size> _pageSizesLeft;
        private readonly IReadOnlyList<Size> _pageSizesRight;

        public ExtractAndAlignResult(
            TextAlignmentResult alignmentResult,
            IgnoredRegions ignoredRegions,
            ExtractionSummaries summaries,
            IReadOnlyList<Size> pageSizesLeft,
            IReadOnlyList<Size> pageSizesRight)
        {
            _alignmentResult = alignmentResult;
            _ignoredRegions = ignoredRegions;
            _summaries = summaries;
            _pageSizesLeft = pageSizesLeft;
            _pageSizesRight = pageSizesRight;
        }
    }
}
