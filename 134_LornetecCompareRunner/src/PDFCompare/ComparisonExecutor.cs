/*
 * Turns compare requests into result files. A PDF pair is first checked for existence, then
 * compared under a correlation id that the steps tracker records. The comparer's scroll map and
 * change list are then written as two JSON temp files, and their paths form the response. A Word
 * pair must pass the docx check on both sides, then goes either to the side-by-side redline
 * projector or to the plain docx comparer, depending on the request's redline flag. All
 * collaborators come in through the constructor and are only read afterwards.
 */
using System;
using System.IO;
using System.Threading;
using log4net;
using Lornetec.CompareRunner.Messages;
using Lornetec.Docx.Compare;
using Lornetec.Docx.Compare.Config;
using Lornetec.Docx.RedlineSideBySide;
using Lornetec.Json;
using Lornetec.PDF.Common;
using Lornetec.PDF.Common.Logging;
using Lornetec.PDF.Compare;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.CompareRunner.PDFCompare
{
    /// <summary>
    /// Runs comparisons according to request objects
    /// </summary>
    public class ComparisonExecutor
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ComparisonExecutor));

        private readonly PdfComparer pdfComparer;
        private readonly ComparisonStepsTracker comparisonStepsTracker;
        private readonly DocxComparer docxComparer;
        private readonly RedlineSideBySideProjector redlineSideBySideProjector;
        private readonly ITempFileFactory tempFileFactory;

        public ComparisonExecutor(
            PdfComparer pdfComparer,
            ComparisonStepsTracker comparisonStepsTracker,
            DocxComparer docxComparer,
            RedlineSideBySideProjector redlineSideBySideProjector,
            ITempFileFactory tempFileFactory)
        {
            this.pdfComparer = pdfComparer;
            this.comparisonStepsTracker = comparisonStepsTracker;
            this.docxComparer = docxComparer;
            this.redlineSideBySideProjector = redlineSideBySideProjector;
            this.tempFileFactory = tempFileFactory;
        }

        /// <summary>
        /// Synchronously runs a comparison with the given <see cref="PdfCompareRequest"/>.
        /// </summary>
        /// <param name="request">Request object with input parameters</param>
        /// <param name="cancellationToken">cancellation token</param>
        /// <returns>new instance of <see cref="PdfCompareResponse"/></returns>
        public PdfCompareResponse RunComparison(PdfCompareRequest request,
            CancellationToken? cancellationToken)
        {
            // Throws before TrackStart is reached, so a missing input never opens a tracked step.
            ValidateRequestFileExists(request);

            // This six-character identifier goes only to TrackStart. TrackStop is keyed by the
            // step name "desktop-handling" alone, so the two step names must match.
            string correlationId = GuidExtensions.Identifier(6);

            comparisonStepsTracker.TrackStart(correlationId, "desktop-handling");

            // A null token becomes CancellationToken.None, so the comparison runs without
            // cancellation. The algorithm options come from BuildAlgoParams. If Compare throws,
            // the TrackStop below is not reached.
            CompareResult result = pdfComparer.Compare(
                    IncomingComparisonContextBuilder.ForDesktopComparison(
                        request.LeftPdfPath,
                        request.RightPdfPath,
                        BuildAlgoParams(request),
                        cancellationToken ?? CancellationToken.None));

            comparisonStepsTracker.TrackStop("desktop-handling");

            Log.Debug("Comparison ready. Writing result to session temp files...");

            var scrollMapTempFile =
                tempFileFactory.FromFileName("scrollmap.json");

            // The scroll map is serialized first and the resulting JSON string is asserted
            // non-null. The file name is fixed, and the temp factory builds the full path from it.
            IoTools.WriteAllText(scrollMapTempFile.FilePath,
                result.ScrollMap.ToJson().AssertNotNull());

            var changesTempFile =
                tempFileFactory.FromFileName("changes.json");

            // Here the null check runs before serialization, because
            // ToJsonWithDefaultDecimalPlacesLimit is called on the changes object itself.
            IoTools.WriteAllText(changesTempFile.FilePath,
                result.Changes.AssertNotNull().ToJsonWithDefaultDecimalPlacesLimit());

            // The response copies the request and carries only the two JSON paths, so the caller
            // reads the results from those files.
            return new PdfCompareResponse(request)
            {
                ChangesPath = changesTempFile.FilePath,
                ScrollMapPath = scrollMapTempFile.FilePath
            };
        }

        /// <summary>
        /// Synchronously runs a docx comparison with the given <see cref="DocxCompareRequest"/>.
        /// </summary>
        /// <param name="request">Request object with input parameters</param>
        /// <param name="cancellationToken">cancellation token</param>
        /// <returns>new instance of <see cref="DocxCompareResponse"/></returns>
        public DocxCompareResponse RunDocxCompare(DocxCompareRequest request,
            CancellationToken? cancellationToken)
        {
            // Both paths must pass IsDocx. A single failing side is enough to log and throw, and
            // no comparison is attempted.
            if (!request.LeftDocxFilePath.IsDocx() || !request.RightDocxFilePath.IsDocx())
            {
                Log.Error("DocxCompare: Expected two docx files!");
                throw new InvalidOperationException("expected two .docx files");
            }

            // In redline view, the projector gets a new default DocxCompareConfig when no override
            // is supplied and None for a null token. Its result fills all three response paths.
            if (request.AsRedlineView)
            {
                var source = redlineSideBySideProjector.CompareFromStampedSources(
                    request.LeftDocxFilePath,
                    request.RightDocxFilePath,
                    request.DocxCompareConfigOverwrite ?? new DocxCompareConfig(),
                    cancellationToken ?? CancellationToken.None);

                return new DocxCompareResponse(request)
                {
                    RevisionDocxFilePath = source.RevisionPath,
                    LeftSourcePath = source.LeftSourcePath,
                    RightSourcePath = source.RightSourcePath
                };
            }

            // On the plain path, the override config and the token are passed through unchanged
            // even when null. Only the revision path is returned, so LeftSourcePath and
            // RightSourcePath stay unset.
            var res = docxComparer.Compare(
                request.LeftDocxFilePath,
                request.RightDocxFilePath,
                request.DocxCompareConfigOverwrite,
                cancellationToken);

            return new DocxCompareResponse(request)
            {
                RevisionDocxFilePath = res.RevisionDocxFilePath
            };
        }

        /// <summary>
        /// Starts from the builder defaults and overrides only header/footer detection and move
        /// detection. PdfCompareSettings must be set: the ! only silences the nullable warning, so
        /// a null value throws NullReferenceException here.
        /// </summary>
        private static ComparisonAlgoParams BuildAlgoParams(PdfCompareRequest r)
        => new ComparisonAlgoParamsBuilder()
                .Defaults()
                .WithEnableHeaderFooterDetection(r.PdfCompareSettings!.HeaderFooterEnabled)
                .WithMoves(r.PdfCompareSettings!.DetectMovesEnabled)
                .Build();

        private static void ValidateRequestFileExists(PdfCompareRequest request)
        {
            bool leftExists = File.Exists(request.LeftPdfPath);
            bool rightExists = File.Exists(request.RightPdfPath);

            if (!leftExists || !rightExists)
            {
                // Picks the word for the message: both missing gives "both", otherwise it names
                // the missing side. For example, left absent and right present yields "Cannot run
                // comparison, the left file(s) do not exist".
                string firstNonExistingFileWord = (!leftExists && !rightExists) ? "both" : (!leftExists ? "left" : "right");
                throw new InvalidOperationException("Cannot run comparison, the " + firstNonExistingFileWord + " file(s) do not exist");
            }
        }
    }
}
