/*
 * Produces a departures table for a finished comparison by handing the work to a runner service.
 * CanGenerate decides whether a request qualifies: the type must be one this generator produces,
 * and a comparison id, a clauses JSON and a change-list JSON must all be present. GenerateAsync
 * checks that first. It then builds a changes-report JSON, writes it to a temporary file, and
 * packs that path together with the request's files, display names, settings and templates into
 * one runner request. The runner's response supplies the path of the finished table.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Threading.Tasks;
using log4net;
using Lornetec.CompareRunner.PDFCompare;
using Lornetec.CompareTool.Configuration;
using Lornetec.CompareTool.Core;
using Lornetec.CompareTool.Exporters.ChangesReport;
using Lornetec.DesktopCommunicationUtils;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;
using Lornetec.CompareRunner.Messages;
using Lornetec.Docx.ChangeList.DeparturesTable;
using Lornetec.CompareTool.ComparisonExecution.Tasks;
using Lornetec.CompareTool.Exporters;

namespace Lornetec.CompareTool.Exporters.FileGeneration
{
    /// <summary>
    /// Generator for departures tables that supports multiple output formats.
    /// </summary>
    public class DeparturesTableGenerator : IFileGenerator
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(DeparturesTableGenerator));

        /// <summary>
        /// Collaborators supplied by the constructor: the runner that builds the table, the
        /// temp-file source for the intermediate report, the report builder, and the desktop
        /// setting for full clause text.
        /// </summary>
        private readonly IRunnersService _runnersService;
        private readonly ITempFileFactory _tempFileFactory;
        private readonly IChangesReportContentBuilder _changesReportContentBuilder;
        private readonly IDesktopSettingsProvider _settingsProvider;

        public DeparturesTableGenerator(
            IRunnersService runnersService,
            ITempFileFactory tempFileFactory,
            IChangesReportContentBuilder changesReportContentBuilder,
            IDesktopSettingsProvider settingsProvider)
        {
            _runnersService = runnersService;
            _tempFileFactory = tempFileFactory;
            _changesReportContentBuilder = changesReportContentBuilder;
            _settingsProvider = settingsProvider;
        }

        public string GeneratorName => "Departures Table Generator";

        /// <summary>
        /// Returns a fresh one-item set on every read, so callers cannot change what this generator
        /// reports it can produce.
        /// </summary>
        public ISet<ArtifactIdentifiers> CanProduce => new HashSet<ArtifactIdentifiers>
        {
            ArtifactIdentifiers.DeparturesTable
        };

        /// <summary>
        /// Every rejected case returns false rather than throwing, so a caller can probe several
        /// generators in turn.
        /// </summary>
        public bool CanGenerate(FileGenerationRequest request)
        {
            try
            {
                if (request == null)
                {
                    Log.Debug("DeparturesTableGenerator.CanGenerate: Request is null");
                    return false;
                }

                if (!CanProduce.Contains(request.RequestedFileType))
                {
                    Log.Debug($"DeparturesTableGenerator.CanGenerate: Cannot produce '{request.RequestedFileType}' (not in capability set)");
                    return false;
                }

                Log.Debug($"DeparturesTableGenerator.CanGenerate: Can produce '{request.RequestedFileType}', checking detailed requirements...");

                // Need ChangeList and Clauses JSON files
                if (request.Files == null || request.Comparison == null)
                {
                    Log.Debug($"DeparturesTableGenerator.CanGenerate: Files or Comparison is null");
                    return false;
                }

                // All three inputs must be non-null for a true result. For example, a comparison
                // id and a clauses JSON with no change-list JSON give false.
                var hasComparisonId = request.Comparison.ComparisonId != null;
                var hasClausesJson = request.Files.ClausesJson != null;
                var hasChangelistJson = request.Files.ChangelistJson != null;

                var result = hasComparisonId && hasClausesJson && hasChangelistJson;
                Log.Debug($"DeparturesTableGenerator.CanGenerate: " +
                         $"hasComparisonId={hasComparisonId}, hasClausesJson={hasClausesJson}, " +
                         $"hasChangelistJson={hasChangelistJson}, result={result}");

                return result;
            }
            catch (Exception ex)
            {
                // Any exception raised while checking the request is logged and turned into false.
                Log.Error($"DeparturesTableGenerator.CanGenerate failed for {request?.RequestedFileType}: {ex.Message}", ex);
                return false;
            }
        }

        public async Task<FilePath> GenerateAsync(FileGenerationRequest request)
        {
            // The failed-check exception is thrown before the try block, so it is not wrapped by
            // the catch below.
            if (!CanGenerate(request))
            {
                throw new InvalidOperationException($"Cannot generate {request.RequestedFileType} with available inputs");
            }

            Log.Info($"Generating departures table in format: {request.TargetFormat}");

            try
            {

                // Step 1: Generate changes report
                var changesReportPath = await GenerateAndSaveChangesReportAsync(request).ConfigureAwait(false);

                // CanGenerate has already confirmed the comparison id is non-null, which the
                // null-forgiving operator relies on. Each display name falls back from the
                // comparison's name, to the input file's name, to a fixed label. IncludeAllChanges
                // feeds both this export scope and the report built in step one, so the report and
                // the table cover the same set of changes.
                var departuresRequest = new RedlineDeparturesTableRequest(request.Comparison.ComparisonId!)
                {
                    OutputFormat = request.TargetFormat,
                    LeftFileDisplayName = request.Comparison.OriginalDisplayName ?? request.Files.OriginalFile?.Name ?? new FileName("Original"),
                    RightFileDisplayName = request.Comparison.RevisedDisplayName ?? request.Files.RevisedFile?.Name ?? new FileName("Revised"),
                    ChangeListPath = request.Files.ChangelistJson,
                    ClausesPath = request.Files.ClausesJson,
                    RedlineSettings = request.Comparison.RedlineSettings.AssertNotNull(),
                    DeparturesTableTemplateDocx = DeparturesTableTemplateResolver.ResolveDocxTemplate(),
                    DeparturesTableTemplateHtml = DeparturesTableTemplateResolver.ResolveHtmlTemplate(),
                    ChangesReportPath = changesReportPath,
                    // Map include-all changes setting to export scope
                    ExportScope = request.Options.IncludeAllChanges
                        ? DeparturesExportScope.All
                        : DeparturesExportScope.Changes,
                    // Map full clause text setting
                    FullClauseText = _settingsProvider.DeparturesFullClauseText
                };

                Log.Debug($"Creating departures table request: " +
                    $"OutputFormat={request.TargetFormat}, " +
                    $"ExportScope={departuresRequest.ExportScope}");

                // Step 2: Use RunnersService for the actual generation
                var response = await _runnersService.RunAsync<RedlineDeparturesTableResponse>(departuresRequest).ConfigureAwait(false);

                Log.Info($"Successfully generated departures table: {response.DeparturesTablePath}");

                // The runner response carries the final path, and that path is the only result
                // returned to the caller.
                return response.DeparturesTablePath;
            }
            catch (Exception ex)
            {
                // Any failure in report generation, file writing or the runner call is logged and
                // rethrown as InvalidOperationException, with the original kept as the inner
                // exception.
                Log.Error($"Failed to generate departures table: {ex.Message}", ex);
                throw new InvalidOperationException($"Failed to generate departures table: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Generates a changes report using the ChangesReportContentBuilder
        /// for departures table input, in RawChangeList mode, and saves it to a temporary file.
        /// </summary>
        private async Task<FilePath> GenerateAndSaveChangesReportAsync(FileGenerationRequest request)
        {
            // GenerateAsync has already confirmed the id is present, so this throw only guards
            // other call paths into this method.
            if (request.Comparison.ComparisonId == null)
            {
                throw new InvalidOperationException("ComparisonId is required for changes report generation");
            }

            // Requests JSON content aimed at the Data audience, with the raw change list and data
            // format taken from the same request.
            var changesReportJson = await _changesReportContentBuilder.GenerateContentAsync(
                request.Comparison.ComparisonId,
                "json",
                request.Options.IncludeAllChanges,
                ChangesReportAudience.Data,
                ChangeListIdealData.RawChangeList(request),
                ChangeListIdealData.DataFormat(request)).ConfigureAwait(false);

            // Both null and empty content are rejected, so the runner never receives an empty
            // report file.
            if (string.IsNullOrEmpty(changesReportJson))
                throw new InvalidOperationException(
                    "Native changes report generation produced empty content for departures table");

            // Save to a temporary file
            var tempFile = _tempFileFactory.FromFileName("changes-report.json");
            // The temporary file always has the same name and is written as UTF-8 without a byte
            // order mark. Its path becomes ChangesReportPath in the runner request.
            File.WriteAllText((string)tempFile.FilePath, changesReportJson, IoTools.Utf8NoBomLenient);

            Log.Debug($"Successfully generated changes report for departures table: {tempFile.FilePath}");
            return tempFile.FilePath;
        }

    }
}
