/*
 * Turns a one-to-many or timeline combined departures request into one output file. Each Handle
 * overload builds CombinedDeparturesExportParameters in the same way, changing only the export
 * mode. To do this it reads every comparison's change list and clauses JSON from disk and converts
 * any review annotations. HandleCore then applies the request's culture, creates an exporter
 * around the shared XLSX renderer, and writes a DOCX, XLSX or JSON temp file. The response carries
 * that file's path and format.
 */
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Lornetec.Culture.il8n;
using Lornetec.Docx.ChangeList.DeparturesTable;
using Lornetec.Docx.ChangeList.DeparturesTable.Extraction;
using Lornetec.Docx.ChangeList.DeparturesTable.Rendering;
using Lornetec.Docx.ChangeList.Json.DTO;
using Lornetec.Docx.ChangeList.Models;
using Lornetec.ExceptionHandling;
using Lornetec.Json;
using Lornetec.CompareRunner.Messages;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.ExceptionHandling;
using Lornetec.Utilities.NetStandard.Files;
using log4net;
using CombinedDeparturesTableFormat = Lornetec.CompareRunner.Messages.CombinedDeparturesTableFormat;

namespace Lornetec.CompareRunner.PDFCompare
{
    /// <summary>
    /// Worker that handles a <see cref="CombinedDeparturesTableRequestBase"/> sent to a CompareRunner.
    /// </summary>
    public class CombinedDeparturesTableRequestHandler
    {
        /// <summary>
        /// Provides the temp output path. The file name is fixed per format, so the factory decides
        /// how repeated requests keep their outputs apart.
        /// </summary>
        private readonly ITempFileFactory _tempFileFactory;
        /// <summary>
        /// One injected renderer is handed to every exporter this handler creates.
        /// </summary>
        private readonly XlsxCombinedDeparturesRenderer _xlsxRenderer;
        
        private static readonly ILog _log =
            LogManager.GetLogger(typeof(CombinedDeparturesTableRequestHandler));

        public CombinedDeparturesTableRequestHandler(
            ITempFileFactory tempFileFactory, XlsxCombinedDeparturesRenderer xlsxRenderer)
        {
            _tempFileFactory = tempFileFactory;
            _xlsxRenderer = xlsxRenderer;
        }

        public CombinedDeparturesTableResponse Handle(OneToManyCombinedDeparturesTableRequest req)
        {
            _log.Info("Generating combined departures table");

            return HandleCore(
                req,
                new CombinedDeparturesExportParameters(
                    CombinedDeparturesExportMode.OneToMany,
                    Comparisons: MakeArrayOfComparisons(req),
                    DocxTemplateFilePath: req.DeparturesTableTemplateDocx,
                    LeftFileDisplayName: req.LeftFileDisplayName,
                    Annotations: ConvertAnnotations(req.Annotations)));
        }

        /// <summary>
        /// Identical to the one-to-many overload except for CombinedDeparturesExportMode.Timeline;
        /// a change to one overload's parameters probably belongs in both.
        /// </summary>
        public CombinedDeparturesTableResponse Handle(TimelineCombinedDeparturesTableRequest req)
        {
            _log.Info("Generating combined departures table");

            return HandleCore(
                req,
                new CombinedDeparturesExportParameters(
                    CombinedDeparturesExportMode.Timeline,
                    Comparisons: MakeArrayOfComparisons(req),
                    DocxTemplateFilePath: req.DeparturesTableTemplateDocx,
                    LeftFileDisplayName: req.LeftFileDisplayName,
                    Annotations: ConvertAnnotations(req.Annotations)));
        }

        /// <summary>
        /// A request without annotations yields null rather than an empty list. Otherwise there is
        /// one review annotation per input, in the same order, with all five fields copied.
        /// </summary>
        private static IReadOnlyList<Docx.ChangeList.DeparturesTable.CombinedDeparturesReviewAnnotation>?
            ConvertAnnotations(CombinedDeparturesAnnotation[]? annotations) =>
            annotations?.Select(a => new Docx.ChangeList.DeparturesTable.CombinedDeparturesReviewAnnotation(
                a.OriginalParagraphIndex, a.ColumnIndex, a.StatusLabel, a.Note, a.RowKey)).ToList();

        private CombinedDeparturesTableResponse HandleCore(
            CombinedDeparturesTableRequestBase req, CombinedDeparturesExportParameters exportParameters)
        {
            // The culture set here stays in effect through the export and is undone when the
            // method returns.
            using var _ = CultureManager.UseForCurrentRequest(req.Culture);
            var exporter = new CombinedDeparturesExporter(exportParameters, _xlsxRenderer);

            FilePath outputPath;
            Messages.CombinedDeparturesTableFormat outputFormat;

            // DOCX and XLSX use the same Export call and differ only in the file name's extension.
            // JSON skips Export and serializes the model from BuildJsonModel.
            switch (req.OutputFormat)
            {
                case Messages.CombinedDeparturesTableFormat.Docx:
                    outputPath = _tempFileFactory.FromFileName("combined departures.docx").FilePath;
                    exporter.Export(outputPath);
                    outputFormat = Messages.CombinedDeparturesTableFormat.Docx;
                    break;

                case Messages.CombinedDeparturesTableFormat.Xlsx:
                    outputPath = _tempFileFactory.FromFileName("combined departures.xlsx").FilePath;
                    exporter.Export(outputPath);
                    outputFormat = Messages.CombinedDeparturesTableFormat.Xlsx;
                    break;

                case Messages.CombinedDeparturesTableFormat.Json:
                    outputPath = _tempFileFactory.FromFileName("combined departures.json").FilePath;
                    File.WriteAllText(outputPath, JsonCombinedDeparturesRenderer.Serialize(exporter.BuildJsonModel()), IoTools.Utf8NoBomLenient);
                    outputFormat = Messages.CombinedDeparturesTableFormat.Json;
                    break;

                // Any other format value throws before a response is built, and no output file is
                // written.
                default:
                    throw new InvalidCaseException(nameof(req.OutputFormat));
            }

            return new CombinedDeparturesTableResponse(req)
            {
                OutputPath = outputPath,
                OutputFormat = outputFormat
            };
        }

        /// <summary>
        /// RightFileDisplayNames sets the number of comparisons, and index i picks the entries at
        /// the same position in ChangeListPaths and ClausesPaths. For example, three display names
        /// read ChangeListPaths[0] through [2], so each of those arrays must be at least that long
        /// or indexing fails.
        /// </summary>
        private static IReadOnlyList<CombinedDeparturesComparisonData> MakeArrayOfComparisons(
            CombinedDeparturesTableRequestBase req)
        {
            // Let's zip all of these together into one big object: it's easier to work with.
            return req.RightFileDisplayNames.Select((rightFileDisplayName, i) =>
            {
                // Both JSON files are read and parsed eagerly, once per comparison. A missing file
                // or bad JSON stops the whole request.
                var changeListFile = File.ReadAllText(req.ChangeListPaths[i]);
                var changeList = changeListFile.FromJson<ChangeListData>();

                var clausesFile = File.ReadAllText(req.ClausesPaths[i]);
                var clauses = clausesFile.FromJson<ClausesData>();

                string? changesReportPath = null;
                // The report paths are optional per comparison: a null array, or one shorter than
                // the name list, gives null for the missing positions. With two display names and
                // one changes report, the second comparison gets null.
                if (req.ChangesReportPaths != null && i < req.ChangesReportPaths.Length)
                {
                    changesReportPath = req.ChangesReportPaths[i].ToString();
                }

                string? commentsReportPath = null;
                if (req.CommentsReportPaths != null && i < req.CommentsReportPaths.Length)
                {
                    commentsReportPath = req.CommentsReportPaths[i].ToString();
                }

                // The display name goes in twice: once as given, and once as a string for the
                // extraction parameters.
                return new CombinedDeparturesComparisonData(
                    rightFileDisplayName,
                    new DepartureExtractionParameters(
                        req.RedlineSettings,
                        changeList,
                        clauses,
                        rightFileDisplayName.ToString(),
                        changesReportPath,
                        commentsReportPath,
                        req.FullClauseText));
            }).ToList();
        }
    }
}
