/*
 * Turns a finished comparison result and a selection of export file types into a list of export
 * targets, each a file on disk paired with the name it should be exported under. PrepareAsync
 * picks a per-result method from the concrete result type. That method checks which types are
 * selected and awaits any pending generation tasks. For DOCX-based outputs it builds one summary
 * report and composes extra pages onto each file through the additional-pages composer. Original
 * and Modified input files are appended last, and their targets are cached per resource path for
 * the lifetime of the instance.
 */
namespace Lornetec.CompareTool.Exporters.Preparation;

using System.Collections.Concurrent;
using Lornetec.CompareTool.CompareSelector;
using Lornetec.CompareTool.ComparisonExecution.Tasks;
using Lornetec.CompareTool.ComparisonProgress;
using Lornetec.CompareTool.ComparisonProgress.ComparisonResults;
using Lornetec.CompareTool.Configuration;
using Lornetec.CompareTool.Exporters.Composition;
using Lornetec.CompareTool.Exporters.FileGeneration;
using Lornetec.CompareTool.InputFile;
using Lornetec.CompareTool.SettingsUi.QuickCompareSettings;
using Lornetec.CompareRunner;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.ExceptionHandling;
using Lornetec.Utilities.NetStandard.Files;

public class ExportTargetsPreparer : IExportTargetsPreparer
{
    /// <summary>
    /// Used in two steps: PrepareAsync builds the summary report once per result, and RunAsync
    /// composes that summary onto each output file.
    /// </summary>
    private readonly ExportAdditionalPagesComposer mAdditionalPagesComposer;

    /// <summary>
    /// Only the side-by-side path uses this generator, which renders the whole PDF from the
    /// comparison files rather than composing onto an existing output.
    /// </summary>
    private readonly IExportOutputGenerator mExportOutputGenerator;

    /// <summary>
    /// Supplies the change list and scroll map temp files that the side-by-side generator needs
    /// alongside the two compared PDFs.
    /// </summary>
    private readonly CompareWindowTempFilesSetBuilder mTempFilesSetBuilder;

    /// <summary>
    /// Factory delegate taking the comparison context and a token; it is used only when a redline
    /// result has no precomputed changed-pages output.
    /// </summary>
    private readonly DocxRedlinePdfFilterPagesTask.Factory mChangedPagesFilterFactory;

    /// <summary>
    /// Called only for DMS input files, which must be loaded to a local file before they can be
    /// exported.
    /// </summary>
    private readonly InputFileLoaderServiceWrapper mInputFileLoader;

    /// <summary>
    /// Resolves the export target for each input file resource path exactly once, so that concurrent
    /// preparations over the same file share a single load. Failures are evicted so the next preparation
    /// retries instead of observing a permanently faulted task.
    /// </summary>
    private readonly ConcurrentDictionary<string, Lazy<Task<ExportTarget?>>> mInputFileTargets =
        new();

    public ExportTargetsPreparer(
        ExportAdditionalPagesComposer additionalPagesComposer,
        IExportOutputGenerator exportOutputGenerator,
        CompareWindowTempFilesSetBuilder tempFilesSetBuilder,
        DocxRedlinePdfFilterPagesTask.Factory changedPagesFilterFactory,
        InputFileLoaderServiceWrapper inputFileLoader)
    {
        mAdditionalPagesComposer = additionalPagesComposer;
        mExportOutputGenerator = exportOutputGenerator;
        mTempFilesSetBuilder = tempFilesSetBuilder;
        mChangedPagesFilterFactory = changedPagesFilterFactory;
        mInputFileLoader = inputFileLoader;
    }

    /// <summary>
    /// Result-specific targets come first and input file targets are appended after them, so the
    /// order of the returned list follows that sequence. Types that a result does not produce are
    /// ignored rather than rejected.
    /// </summary>
    public async Task<IReadOnlyList<ExportTarget>> PrepareAsync(
        IComparisonResult comparisonResult,
        IReadOnlyList<CompareFileType> exportTypes,
        CancellationToken ct = default)
    {
        var targets = new List<ExportTarget>();

        switch (comparisonResult)
        {
            case DocxRedlineComparisonResult result:
                targets.AddRange(await PrepareDocxRedlineAsync(result, exportTypes, ct).ConfigureAwait(false));
                break;
            case DocxRedlineExportComparisonResult result:
                targets.AddRange(await PrepareDocxRedlineExportAsync(result, exportTypes, ct).ConfigureAwait(false));
                break;
            case SideBySidePdfComparisonResult sideBySideResult:
                targets.AddRange(await PrepareSideBySideAsync(sideBySideResult, exportTypes, ct).ConfigureAwait(false));
                break;
            case DocxRevisionComparisonResult revisionResult:
                targets.AddRange(await PrepareDocxRevisionAsync(revisionResult, exportTypes, ct).ConfigureAwait(false));
                break;
            case DocxDeparturesTableComparisonResult departuresResult:
                targets.AddRange(PrepareDeparturesTable(departuresResult, exportTypes));
                break;
            case DocxRedlineChangedPagesComparisonResult changedPagesResult:
                targets.AddRange(await PrepareChangedPagesAsync(changedPagesResult, exportTypes, ct).ConfigureAwait(false));
                break;
            case XlsxRedlineComparisonResult excelResult:
                targets.AddRange(PrepareXlsxRedline(excelResult, exportTypes));
                break;
            case XlsxRedlineExportComparisonResult excelExportResult:
                targets.AddRange(PrepareXlsxRedlineExport(excelExportResult, exportTypes));
                break;
            case PptxRedlineComparisonResult pptxResult:
                targets.AddRange(PreparePptxRedline(pptxResult, exportTypes));
                break;
            case PptxRedlineExportComparisonResult pptxExportResult:
                targets.AddRange(PreparePptxRedlineExport(pptxExportResult, exportTypes));
                break;
            default:
                // The ten handled result types match the list in CanPrepare, so callers can check
                // CanPrepare first to avoid this exception.
                throw new InvalidCaseException(comparisonResult);
        }

        // Runs for every handled result type, but it adds targets only when Original or Modified
        // is selected and the context has input files.
        targets.AddRange(await PrepareInputFileTargetsAsync(comparisonResult.Ctx, exportTypes, ct).ConfigureAwait(false));

        return targets;
    }

    private async Task<List<ExportTarget>> PrepareInputFileTargetsAsync(
        PreprocessedComparisonContext ctx,
        IReadOnlyList<CompareFileType> exportTypes,
        CancellationToken ct)
    {
        var targets = new List<ExportTarget>();
        // Without input files there is nothing to export for Original or Modified, so those
        // selections yield no targets.
        if (!ComparisonContextExtensions.HasInputFiles(ctx))
        {
            return targets;
        }

        // Left input maps to Original and right input maps to Modified; a null result (an
        // unresolvable path) is skipped instead of failing the export.
        if (exportTypes.Contains(CompareFileType.Original))
        {
            var original = await GetInputFileTargetAsync(ctx.LeftInput, ctx.Left, ct).ConfigureAwait(false);
            if (original is not null) targets.Add(original);
        }

        if (exportTypes.Contains(CompareFileType.Modified))
        {
            var modified = await GetInputFileTargetAsync(ctx.RightInput, ctx.Right, ct).ConfigureAwait(false);
            if (modified is not null) targets.Add(modified);
        }

        return targets;
    }

    private async Task<ExportTarget?> GetInputFileTargetAsync(
        Lornetec.Dms.InputFile.IInputFile input,
        ICompareFile compareFile,
        CancellationToken ct)
    {
        // Checked before touching the cache, so an already cancelled caller never creates a load
        // that nobody awaits.
        ct.ThrowIfCancellationRequested();

        var path = input.ResourcePath;
        // Without a resource path there is no cache key, so the input is treated as having no
        // exportable file.
        if (path is null)
        {
            return null;
        }

        // The cache is keyed only by resource path, so the first caller's input and compare file
        // decide what gets loaded for that path. ExecutionAndPublication makes concurrent callers
        // share one load task instead of starting several. A null result is a completed task and
        // stays cached.
        var cell = mInputFileTargets.GetOrAdd(
            path,
            _ => new Lazy<Task<ExportTarget?>>(
                () => LoadInputFileTargetAsync(input, compareFile),
                LazyThreadSafetyMode.ExecutionAndPublication));

        try
        {
            // WaitAsync lets this caller stop waiting when its own token fires, while the shared
            // load keeps running for the other callers.
            return await cell.Value.WaitAsync(ct).ConfigureAwait(false);
        }
        catch when (!ct.IsCancellationRequested)
        {
            // The key/value overload removes the entry only if it still holds this exact cell, so
            // a fresh cell another caller added after an earlier eviction is not thrown away.
            mInputFileTargets.TryRemove(new KeyValuePair<string, Lazy<Task<ExportTarget?>>>(path, cell));
            throw;
        }
    }

    private async Task<ExportTarget?> LoadInputFileTargetAsync(
        Lornetec.Dms.InputFile.IInputFile input,
        ICompareFile compareFile)
    {
        // DMS inputs are fetched through the loader, and CancellationToken.None is used because
        // the task is shared through the cache and must not stop on one caller's token.
        if (input is Lornetec.Dms.InputFile.IDmsInputFile)
        {
            var localFile = await mInputFileLoader.LoadAsync(input, CancellationToken.None)
                .ConfigureAwait(false);
            return new ExportTarget(localFile.FilePath, localFile.FileName);
        }

        // Non-DMS inputs are resolved to an existing local path; when that fails, null is returned
        // and cached, so later calls for the same path also get no target.
        var resolvedPath = ExportInputLocalPathResolver.Resolve(input, compareFile);
        return resolvedPath is null
            ? null
            : new ExportTarget(new FilePath(resolvedPath), input.OriginalFileName);
    }

    /// <summary>
    /// Narrows the selection to one type, so input file targets are never included here because
    /// Original and Modified are not primary types. For example, an XLSX redline maps to Default,
    /// which IncludesRedline accepts, and yields only the .xlsx target.
    /// </summary>
    public Task<IReadOnlyList<ExportTarget>> PreparePrimaryAsync(
        IComparisonResult comparisonResult,
        CancellationToken ct = default) =>
        PrepareAsync(comparisonResult, [PrimaryFileTypeFor(comparisonResult)], ct);

    internal static bool CanPrepare(IComparisonResult result) =>
        result is DocxRedlineComparisonResult or DocxRedlineExportComparisonResult
            or SideBySidePdfComparisonResult or DocxRevisionComparisonResult
            or DocxDeparturesTableComparisonResult or DocxRedlineChangedPagesComparisonResult
            or XlsxRedlineComparisonResult or XlsxRedlineExportComparisonResult
            or PptxRedlineComparisonResult or PptxRedlineExportComparisonResult;

    /// <summary>
    /// Primary export type a history bulk export selects for each comparison result: redline for
    /// redline results, redline DOCX for redline export results, revised DOCX for Track Changes, the
    /// departures table for departures table results, the changed pages for the changed pages result,
    /// side-by-side for PDF comparisons, and the default export otherwise.
    /// </summary>
    internal static CompareFileType PrimaryFileTypeFor(IComparisonResult result) => result switch
    {
        DocxRedlineComparisonResult => CompareFileType.Redline,
        DocxRedlineExportComparisonResult => CompareFileType.RedlineDocx,
        DocxRevisionComparisonResult => CompareFileType.TrackChanges,
        DocxDeparturesTableComparisonResult => CompareFileType.DeparturesTable,
        DocxRedlineChangedPagesComparisonResult => CompareFileType.ChangedPages,
        SideBySidePdfComparisonResult => CompareFileType.SideBySide,
        _ => CompareFileType.Default,
    };

    /// <summary>
    /// A single summary is prepared up front and shared by every output this result produces. Each
    /// output is added only when its type is selected and its source file exists, so a missing file
    /// quietly drops that one target.
    /// </summary>
    private async Task<IEnumerable<ExportTarget>> PrepareDocxRedlineAsync(
        DocxRedlineComparisonResult result,
        IReadOnlyList<CompareFileType> exportTypes,
        CancellationToken ct)
    {
        var ctx = result.Ctx;
        var summary = await mAdditionalPagesComposer.PrepareAsync(ctx, result.Response, ct).ConfigureAwait(false);
        var targets = new List<ExportTarget>();

        bool redlinePdfSelected = exportTypes.Contains(CompareFileType.Redline);
        // The PDF generation task can be absent, and awaiting it here means the target is not
        // returned until the PDF exists.
        if (redlinePdfSelected && result.RedlinePdfGenerationTask is not null)
        {
            var pdfResult = await result.RedlinePdfGenerationTask.ConfigureAwait(false);
            var redlinePdfPath = pdfResult.RedlinePdfFilePath;
            if (redlinePdfPath is not null)
            {
                var fileName = ExportFileNameExtensions.ResolveRedlineOutputFileName(ctx);
                targets.Add(await ComposeExportTargetAsync(redlinePdfPath, fileName, summary, ct).ConfigureAwait(false));
            }
        }

        if (exportTypes.Contains(CompareFileType.TrackChanges))
        {
            FilePath? revisionDocxPath = result.Response.RevisionDocxFilePath;
            if (revisionDocxPath is not null)
            {
                var fileName = ExportFileNameExtensions.ResolveTrackChangesOutputFileName(ctx);
                targets.Add(await ComposeExportTargetAsync(revisionDocxPath, fileName, summary, ct).ConfigureAwait(false));
            }
        }

        if (exportTypes.Contains(CompareFileType.RedlineDocx) && result.RedlineDocxGenerationTask is not null)
        {
            var redlineDocxResult = await result.RedlineDocxGenerationTask.ConfigureAwait(false);
            var redlineDocxPath = redlineDocxResult.RedlineFilePath;
            if (redlineDocxPath is not null)
            {
                var fileName = ExportFileNameExtensions.ResolveRedlineDocxOutputFileName(ctx);
                targets.Add(await ComposeExportTargetAsync(redlineDocxPath, fileName, summary, ct).ConfigureAwait(false));
            }
        }

        if (exportTypes.Contains(CompareFileType.ChangedPages))
        {
            // A precomputed changed-pages output is preferred; only when it is absent are the
            // changed pages filtered from the redline PDF now. That fallback returns null on
            // failure or when no pages changed.
            var pagesPdfPath = result.RedlinePdfChangedPagesResponse?.OutputPath
                ?? await FilterRedlinePdfChangedPagesAsync(result, ct).ConfigureAwait(false);
            if (pagesPdfPath is not null)
            {
                // addSuffix is true here and for the departures table below, unlike the standalone
                // changed-pages and departures results, which use the name without it.
                var fileName = ExportFileNameExtensions.ResolveChangedPagesOutputFileName(
                    ctx,
                    addSuffix: true);
                // The changed-pages path arrives as a string and is converted to a FilePath before
                // composition.
                targets.Add(await ComposeExportTargetAsync((FilePath)pagesPdfPath, fileName, summary, ct).ConfigureAwait(false));
            }
        }

        if (exportTypes.Contains(CompareFileType.DeparturesTable))
        {
            var departuresPath = result.DeparturesTableResponse?.DeparturesTablePath;
            if (departuresPath is not null)
            {
                var fileName = ExportFileNameExtensions.ResolveDeparturesTableFileName(
                    ctx,
                    addSuffix: true);
                targets.Add(await ComposeExportTargetAsync(departuresPath, fileName, summary, ct).ConfigureAwait(false));
            }
        }

        return targets;
    }

    // A failed changed-pages filter should not block the main DOCX redline export from being
    // prepared — log and omit the changed pages output instead of failing the whole history
    // export selection, which would be surprising since other exports succeeded.
    private async Task<string?> FilterRedlinePdfChangedPagesAsync(DocxRedlineComparisonResult result, CancellationToken ct)
    {
        // Both the change list and the redline PDF are needed for filtering, so a missing task
        // means no changed-pages output.
        if (result.ChangeListGenerationTask is null || result.RedlinePdfGenerationTask is null)
        {
            return null;
        }

        try
        {
            var changeList = await result.ChangeListGenerationTask.ConfigureAwait(false);
            // No changed pages means the filtered PDF would be empty, so no output is produced
            // instead.
            if (changeList.ChangedPageIndices.Count == 0)
            {
                return null;
            }

            var pdfResult = await result.RedlinePdfGenerationTask.ConfigureAwait(false);
            var redlinePdfPath = pdfResult.RedlinePdfFilePath;
            if (redlinePdfPath is null)
            {
                return null;
            }

            // A new filter task is created per call from the factory with this comparison's
            // context, then run over the redline PDF with the changed page indices.
            var filterResult = await mChangedPagesFilterFactory(result.Ctx, ct)
                .Run(redlinePdfPath, changeList.ChangedPageIndices)
                .ConfigureAwait(false);
            return filterResult.OutputPath;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            Log.Warn($"Changed pages filter failed for comparison {result.Ctx.Id.Value} "
                + $"({result.Ctx.LeftInput.DisplayFileName} vs {result.Ctx.RightInput.DisplayFileName}); "
                + $"omitting its changed pages output.", ex);
            return null;
        }
    }

    // Per-format exports bundle the summary from the same generation run.

    private async Task<IEnumerable<ExportTarget>> PrepareDocxRedlineExportAsync(
        DocxRedlineExportComparisonResult result,
        IReadOnlyList<CompareFileType> exportTypes,
        CancellationToken ct)
    {
        // Either Default or RedlineDocx selects the redline DOCX here, while TrackChanges selects
        // the revision DOCX; both share the summary built from the DOCX compare response.
        var ctx = result.Ctx;
        var summary = await mAdditionalPagesComposer.PrepareAsync(ctx, result.DocxCompareResponse, ct)
            .ConfigureAwait(false);
        var targets = new List<ExportTarget>();

        if (exportTypes.Contains(CompareFileType.TrackChanges)
            && result.DocxCompareResponse.RevisionDocxFilePath is { } revisionDocxPath)
        {
            var fileName = ExportFileNameExtensions.ResolveTrackChangesOutputFileName(ctx);
            targets.Add(await ComposeExportTargetAsync(revisionDocxPath, fileName, summary, ct).ConfigureAwait(false));
        }

        if ((exportTypes.Contains(CompareFileType.Default) || exportTypes.Contains(CompareFileType.RedlineDocx))
            && result.DocxRedlineGenerationTask.RedlineFilePath is { } redlineDocxPath)
        {
            // The redline output name is reused with only its extension replaced by .docx.
            var fileName = ExportFileNameExtensions.ResolveRedlineOutputFileName(ctx) with
            {
                Extension = FileExtension.Docx,
            };
            targets.Add(await ComposeExportTargetAsync(redlineDocxPath, fileName, summary, ct).ConfigureAwait(false));
        }

        return targets;
    }

    private async Task<IEnumerable<ExportTarget>> PrepareSideBySideAsync(
        SideBySidePdfComparisonResult result,
        IReadOnlyList<CompareFileType> exportTypes,
        CancellationToken ct)
    {
        // Either Default or SideBySide selects this output; anything else returns an empty list
        // before any generation work starts.
        if (!exportTypes.Contains(CompareFileType.Default) && !exportTypes.Contains(CompareFileType.SideBySide))
        {
            return [];
        }

        // Checked before the temp files and generation, since the generator call below takes no
        // token.
        ct.ThrowIfCancellationRequested();
        var ctx = result.Ctx;
        // The temp files set supplies the change list and scroll map paths that the generator
        // reads along with both compared files.
        var tempFilesSet = mTempFilesSetBuilder.Build(ctx, result.Response);
        var resolvedName = ExportFileNameExtensions.ResolveSbsOutputFileName(ctx);
        // The extension is forced to .pdf because the generator always produces a PDF.
        var sbsFileName = resolvedName with { Extension = FileExtension.Pdf };

        // The left and right compare file paths serve as both the source file and the PDF entries.
        var availableFiles = new AvailableFiles
        {
            OriginalFile = ctx.Left.FilePath,
            RevisedFile = ctx.Right.FilePath,
            OriginalPdf = ctx.Left.FilePath,
            RevisedPdf = ctx.Right.FilePath,
            ChangesJson = tempFilesSet.Changelist.FilePath,
            Scrollmap = tempFilesSet.Scrollmap.FilePath,
        };

        // Theme is read from current settings at export time, so a settings change between two
        // exports can change the output.
        var metadata = new ComparisonMetadata
        {
            ComparisonId = ctx.Id,
            OriginalFileName = ctx.Left.FilePath.Name,
            RevisedFileName = ctx.Right.FilePath.Name,
            OriginalDisplayName = ctx.LeftInput.DisplayFileName,
            RevisedDisplayName = ctx.RightInput.DisplayFileName,
            Theme = ChangesThemeResolver.FromSettings(),
        };

        // The generated file is returned as-is with no composer pass, because the summary and
        // changes report positions are passed to the generator directly.
        var path = await mExportOutputGenerator
            .GenerateExportAsync(
                ExportType.SideBySide,
                sbsFileName,
                availableFiles,
                metadata,
                ExportExecutionContext.Background,
                viewerRequestClient: null,
                summaryPagePosition: NewPagePosition.Start,
                changesReportPosition: NewPagePosition.Start,
                changesReportContents: "filtered",
                onFileConverted: null,
                includeChangedPagesFirstPage: false)
            .ConfigureAwait(false);
        return [new ExportTarget(path, sbsFileName)];
    }

    private async Task<IEnumerable<ExportTarget>> PrepareDocxRevisionAsync(
        DocxRevisionComparisonResult result,
        IReadOnlyList<CompareFileType> exportTypes,
        CancellationToken ct)
    {
        // Default or TrackChanges selects the revision DOCX; any other selection returns an empty
        // list.
        if (!exportTypes.Contains(CompareFileType.Default) && !exportTypes.Contains(CompareFileType.TrackChanges))
        {
            return [];
        }

        var ctx = result.Ctx;
        // The summary is prepared before the revision path is checked, so that work runs even when
        // no revision DOCX exists and the result is empty.
        var summary = await mAdditionalPagesComposer.PrepareAsync(ctx, result.Response, ct).ConfigureAwait(false);

        if (result.Response.RevisionDocxFilePath is not { } revisionDocxPath)
        {
            return [];
        }

        var fileName = ExportFileNameExtensions.ResolveTrackChangesOutputFileName(ctx);
        var target = await ComposeExportTargetAsync(revisionDocxPath, fileName, summary, ct).ConfigureAwait(false);
        return [target];
    }

    /// <summary>
    /// Static and synchronous: the departures table file is exported as it is, with no summary
    /// pages composed onto it.
    /// </summary>
    private static IEnumerable<ExportTarget> PrepareDeparturesTable(
        DocxDeparturesTableComparisonResult result,
        IReadOnlyList<CompareFileType> exportTypes)
    {
        if (!exportTypes.Contains(CompareFileType.Default)
            && !exportTypes.Contains(CompareFileType.DeparturesTable))
        {
            return [];
        }

        var filename = ExportFileNameExtensions.ResolveDeparturesTableFileName(result.Ctx);
        var target = new ExportTarget(result.DeparturesTableResponse.DeparturesTablePath, filename);
        return [target];
    }

    private async Task<IEnumerable<ExportTarget>> PrepareChangedPagesAsync(
        DocxRedlineChangedPagesComparisonResult result,
        IReadOnlyList<CompareFileType> exportTypes,
        CancellationToken ct)
    {
        // Default or ChangedPages selects this output; FoundNoChanges is checked next so that an
        // empty comparison skips the summary work entirely.
        if (!exportTypes.Contains(CompareFileType.Default) && !exportTypes.Contains(CompareFileType.ChangedPages))
        {
            return [];
        }

        if (result.FoundNoChanges)
        {
            return [];
        }

        var ctx = result.Ctx;
        var summary = await mAdditionalPagesComposer.PrepareAsync(ctx, result.DocxCompareResponse, ct)
            .ConfigureAwait(false);

        var path = result.ChangedPagesResponse.OutputPath;
        var fileName = ExportFileNameExtensions.ResolveChangedPagesOutputFileName(ctx);
        // The output path is converted to a FilePath before composing the summary onto it.
        var target = await ComposeExportTargetAsync((FilePath)path, fileName, summary, ct).ConfigureAwait(false);
        return [target];
    }

    /// <summary>
    /// Spreadsheet redlines are exported without composed pages, under the redline name with an
    /// .xlsx extension.
    /// </summary>
    private static IEnumerable<ExportTarget> PrepareXlsxRedline(
        XlsxRedlineComparisonResult result,
        IReadOnlyList<CompareFileType> exportTypes)
    {
        if (!IncludesRedline(exportTypes))
        {
            return [];
        }

        var filename = ExportFileNameExtensions.ResolveRedlineOutputFileName(result.Ctx) with
        {
            Extension = FileExtension.Xlsx,
        };

        var target = new ExportTarget(result.ExcelRedlineResponse.ExcelRedlineFilePath, filename);
        return [target];
    }

    /// <summary>
    /// Same selection and naming as the plain XLSX redline; only the result type differs.
    /// </summary>
    private static IEnumerable<ExportTarget> PrepareXlsxRedlineExport(
        XlsxRedlineExportComparisonResult result,
        IReadOnlyList<CompareFileType> exportTypes)
    {
        if (!IncludesRedline(exportTypes))
        {
            return [];
        }

        var filename = ExportFileNameExtensions.ResolveRedlineOutputFileName(result.Ctx) with
        {
            Extension = FileExtension.Xlsx,
        };

        var target = new ExportTarget(result.ExcelRedlineResponse.ExcelRedlineFilePath, filename);
        return [target];
    }

    /// <summary>
    /// Presentation redlines are exported without composed pages, under the redline name with a
    /// .pptx extension.
    /// </summary>
    private static IEnumerable<ExportTarget> PreparePptxRedline(
        PptxRedlineComparisonResult result,
        IReadOnlyList<CompareFileType> exportTypes)
    {
        if (!IncludesRedline(exportTypes))
        {
            return [];
        }

        var filename = ExportFileNameExtensions.ResolveRedlineOutputFileName(result.Ctx) with
        {
            Extension = FileExtension.Pptx,
        };

        var target = new ExportTarget(result.PowerPointRedlineResponse.PowerPointRedlineFilePath, filename);
        return [target];
    }

    /// <summary>
    /// Same selection and naming as the plain PPTX redline; only the result type differs.
    /// </summary>
    private static IEnumerable<ExportTarget> PreparePptxRedlineExport(
        PptxRedlineExportComparisonResult result,
        IReadOnlyList<CompareFileType> exportTypes)
    {
        if (!IncludesRedline(exportTypes))
        {
            return [];
        }

        var filename = ExportFileNameExtensions.ResolveRedlineOutputFileName(result.Ctx) with
        {
            Extension = FileExtension.Pptx,
        };

        var target = new ExportTarget(result.PowerPointRedlineResponse.PowerPointRedlineFilePath, filename);
        return [target];
    }

    private static bool Includes(
        IReadOnlyList<CompareFileType> exportTypes,
        CompareFileType fileType)
    {
        return exportTypes.Contains(fileType);
    }

    private static bool IncludesDefault(IReadOnlyList<CompareFileType> exportTypes)
    {
        return exportTypes.Contains(CompareFileType.Default);
    }

    /// <summary>
    /// Used by the spreadsheet and presentation results, where Default and Redline both select the
    /// one redline file.
    /// </summary>
    private static bool IncludesRedline(IReadOnlyList<CompareFileType> exportTypes)
    {
        return IncludesDefault(exportTypes) || Includes(exportTypes, CompareFileType.Redline);
    }

    /// <summary>
    /// Composes the summary pages onto a copy of the target file, and the returned target points at
    /// the composed file rather than the source.
    /// </summary>
    private async Task<ExportTarget> ComposeExportTargetAsync(
        FilePath target,
        FileName fileName,
        ExportAdditionalPagesComposer.SummaryReport summary,
        CancellationToken ct)
    {
        // The name passed to the composer is trimmed to at most 255 characters, but the returned
        // target keeps the untrimmed name for the export.
        var trimmedFileName = fileName.TrimToLengthWithBalancedTrimming(255, true);
        var composedFile = await mAdditionalPagesComposer.RunAsync(
                target,
                trimmedFileName,
                ct,
                summary)
            .ConfigureAwait(false);
        return new ExportTarget(composedFile.FilePath, fileName);
    }

    /// <summary>
    /// Static logger used when the changed-pages filter fails.
    /// </summary>
    private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(ExportTargetsPreparer));
}
