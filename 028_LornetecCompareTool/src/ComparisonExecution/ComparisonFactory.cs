/*
 * Chooses and creates the comparison implementation for a preprocessed context. Each kind of
 * comparison has its own injected factory delegate. BuildComparison reads the context's output
 * type, its bulk and next-action settings, and whether both files are Excel workbooks or both are
 * PowerPoint presentations. A switch maps these to one factory, and that factory is invoked with
 * the context and cancellation token. Output types that are not listed throw. The returned
 * comparison is only built here and has not been started.
 */
using System;
using System.Threading;
using Lornetec.CompareRunner;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;
using log4net;

namespace Lornetec.CompareTool.ComparisonExecution
{
    public class ComparisonFactory
    {
        /// <summary>
        /// Common shape that every selected factory's Invoke is converted to, so a single variable
        /// can hold whichever one the switch picks.
        /// </summary>
        private delegate IComparison BuildStrategy(PreprocessedComparisonContext ctx, CancellationToken ct);

        private static readonly ILog Log = LogManager.GetLogger(typeof(ComparisonFactory));
        /// <summary>
        /// Each field is stored once by the constructor and only read in BuildComparison.
        /// </summary>
        private readonly SideBySidePdfComparison.Factory _sideBySidePdfComparisonFactory;
        private readonly DocxRevisionExportComparison.Factory _docxRevisionExportComparisonFactory;
        private readonly DocxRedlineExportComparison.Factory _docxRedlineExportComparisonFactory;
        private readonly DocxRedlinePdfExportComparison.Factory _docxRedlinePdfExportComparisonFactory;
        private readonly DocxRedlineComparison.Factory _docxRedlineComparisonFactory;
        private readonly DocxRedlineBulkComparison.Factory _docxRedlineBulkComparisonFactory;
        private readonly DocxDeparturesTableComparison.Factory _docxDeparturesTableComparisonFactory;
        private readonly DocxRedlineChangedPagesComparison.Factory _docxRedlineChangedPagesComparisonFactory;
        private readonly XlsxRedlineExportComparison.Factory _xlsxRedlineExportComparisonFactory;
        private readonly XlsxRedlineComparison.Factory _xlsxRedlineComparisonFactory;
        private readonly PptxRedlineExportComparison.Factory _pptxRedlineExportComparisonFactory;
        private readonly PptxRedlineComparison.Factory _pptxRedlineComparisonFactory;
        private readonly NativeOfficeComparison.Factory _nativeOfficeComparisonFactory;

        public ComparisonFactory(
            SideBySidePdfComparison.Factory sideBySidePdfComparisonFactory,
            DocxRevisionExportComparison.Factory docxRevisionExportComparisonFactory,
            DocxRedlineExportComparison.Factory docxRedlineExportComparisonFactory,
            DocxRedlinePdfExportComparison.Factory docxRedlinePdfExportComparisonFactory,
            DocxRedlineComparison.Factory docxRedlineComparisonFactory,
            DocxRedlineBulkComparison.Factory docxRedlineBulkComparisonFactory,
            DocxDeparturesTableComparison.Factory docxDeparturesTableComparisonFactory,
            DocxRedlineChangedPagesComparison.Factory docxRedlineChangedPagesComparisonFactory,
            XlsxRedlineExportComparison.Factory xlsxRedlineExportComparisonFactory,
            XlsxRedlineComparison.Factory xlsxRedlineComparisonFactory,
            PptxRedlineExportComparison.Factory pptxRedlineExportComparisonFactory,
            PptxRedlineComparison.Factory pptxRedlineComparisonFactory,
            NativeOfficeComparison.Factory nativeOfficeComparisonFactory)
        {
            _sideBySidePdfComparisonFactory = sideBySidePdfComparisonFactory;
            _docxRevisionExportComparisonFactory = docxRevisionExportComparisonFactory;
            _docxRedlineExportComparisonFactory = docxRedlineExportComparisonFactory;
            _docxRedlinePdfExportComparisonFactory = docxRedlinePdfExportComparisonFactory;
            _docxRedlineComparisonFactory = docxRedlineComparisonFactory;
            _docxRedlineBulkComparisonFactory = docxRedlineBulkComparisonFactory;
            _docxDeparturesTableComparisonFactory = docxDeparturesTableComparisonFactory;
            _docxRedlineChangedPagesComparisonFactory = docxRedlineChangedPagesComparisonFactory;
            _xlsxRedlineExportComparisonFactory = xlsxRedlineExportComparisonFactory;
            _xlsxRedlineComparisonFactory = xlsxRedlineComparisonFactory;
            _pptxRedlineExportComparisonFactory = pptxRedlineExportComparisonFactory;
            _pptxRedlineComparisonFactory = pptxRedlineComparisonFactory;
            _nativeOfficeComparisonFactory = nativeOfficeComparisonFactory;
        }

        public IComparison BuildComparison(PreprocessedComparisonContext context, CancellationToken cancellationToken)
        {
            var isBulkCompare = context.Settings.BulkCompare;
            var isBackgroundJob = context.Settings.IsBackgroundJob;
            // Both sides must be workbooks. A workbook compared against a Word file leaves this
            // false, so it falls through to the Word-based Redline cases.
            var isExcelComparison = context.Left.FilePath.IsExcelWorkbook() && context.Right.FilePath.IsExcelWorkbook();
            var isPowerPointComparison = context.Left.FilePath.IsPowerPointPresentation() && context.Right.FilePath.IsPowerPointPresentation();
            // A next action counts as requested for any exporter id other than None.
            var isNextAction = context.Settings.NextActionId != Dms.ExporterId.None;

            Log.Info(
                $"Building comparison for {context.Id} - IsBackgroundJob: {isBackgroundJob}, OutputType: {context.OutputType}, Descriptor: {context.Settings.Descriptor.ComparisonType}");

            BuildStrategy strategy;
            // Case guards are tested top to bottom and the first match wins. For Redline, the
            // Excel and PowerPoint checks come before the bulk and next-action checks. Example: a
            // bulk Redline of two .xlsx files with no next action skips the first case because
            // isNextAction is false, then matches the second case and gets the xlsx redline
            // factory, not the bulk one.
            switch (context.OutputType)
            {
                case ComparisonOutput.Lornetec:
                    strategy = _sideBySidePdfComparisonFactory.Invoke;
                    break;

                // Excel with a next action uses the export variant. Without a next action, it
                // drops to the plain xlsx redline case below.
                case ComparisonOutput.Redline when isExcelComparison && isNextAction:
                    strategy = _xlsxRedlineExportComparisonFactory.Invoke;
                    break;
                case ComparisonOutput.Redline when isExcelComparison:
                    strategy = _xlsxRedlineComparisonFactory.Invoke;
                    break;
                case ComparisonOutput.Redline when isPowerPointComparison && isNextAction:
                    strategy = _pptxRedlineExportComparisonFactory.Invoke;
                    break;
                case ComparisonOutput.Redline when isPowerPointComparison:
                    strategy = _pptxRedlineComparisonFactory.Invoke;
                    break;
                // Reached only when the two files are not both Excel and not both PowerPoint, so
                // bulk handling applies to the remaining, Word-style pairs.
                case ComparisonOutput.Redline when isBulkCompare:
                    strategy = _docxRedlineBulkComparisonFactory.Invoke;
                    break;
                // For a non-bulk Word-style pair with a next action, the PDF export variant is
                // used.
                case ComparisonOutput.Redline when isNextAction:
                    strategy = _docxRedlinePdfExportComparisonFactory.Invoke;
                    break;
                // Fallback for Redline when none of the guards above matched.
                case ComparisonOutput.Redline:
                    strategy = _docxRedlineComparisonFactory.Invoke;
                    break;

                case ComparisonOutput.RedlineDocx:
                    strategy = _docxRedlineExportComparisonFactory.Invoke;
                    break;

                case ComparisonOutput.TrackChangesWord:
                    strategy = _docxRevisionExportComparisonFactory.Invoke;
                    break;

                // Unlike Redline, these explicit output types pick their factory without checking
                // the file types.
                case ComparisonOutput.RedlineExcel:
                    strategy = _xlsxRedlineExportComparisonFactory.Invoke;
                    break;

                case ComparisonOutput.RedlinePowerpoint:
                    strategy = _pptxRedlineExportComparisonFactory.Invoke;
                    break;

                case ComparisonOutput.NativeOffice:
                    strategy = _nativeOfficeComparisonFactory.Invoke;
                    break;

                // TextOnly is served by the same two Word redline factories as Redline, and uses
                // bulk only when the bulk setting is on.
                case ComparisonOutput.TextOnly when isBulkCompare:
                    strategy = _docxRedlineBulkComparisonFactory.Invoke;
                    break;
                case ComparisonOutput.TextOnly:
                    strategy = _docxRedlineComparisonFactory.Invoke;
                    break;
                
                case ComparisonOutput.DeparturesTable:
                    strategy = _docxDeparturesTableComparisonFactory.Invoke;
                    break;
                
                case ComparisonOutput.ChangedPages:
                    strategy = _docxRedlineChangedPagesComparisonFactory.Invoke;
                    break;

                // Any output value without a case, including one added to the enum later, throws
                // here instead of returning null.
                default:
                    throw new ArgumentOutOfRangeException(nameof(context), context.OutputType, null);
            }

            var factory = strategy;
            // The logged name comes from the type declaring the bound Invoke method. "Unknown" is
            // used if that type is null.
            var strategyType = factory.Method.DeclaringType?.Name ?? "Unknown";
            Log.Info($"Selected factory for {context.Id}: {strategyType}");

            // The cancellation token is passed to the chosen factory here. No comparison work has
            // begun at this point.
            return factory(context, cancellationToken);
        }
    }
}
