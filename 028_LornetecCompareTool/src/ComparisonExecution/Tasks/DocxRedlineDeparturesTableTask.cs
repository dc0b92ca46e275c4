/*
 * Asks the runners service for a departures table in docx format, built from a change list file
 * and a clauses file. The request carries both input files' display names, the profile's markup
 * scheme, any custom templates found by DeparturesTableTemplateResolver, and the full-clause-text
 * setting. Run checks cancellation, sends the request with tracking, and passes the pending task
 * to SetResult in ComparisonTaskBase, which completes the task's own result once and only once.
 */
using System.Threading;
using System.Threading.Tasks;
using Lornetec.CompareRunner.Messages;
using Lornetec.CompareRunner.PDFCompare;
using Lornetec.CompareTool.Configuration;
using Lornetec.CompareTool.Telemetry;
using Lornetec.Docx.ChangeList.DeparturesTable;
using Lornetec.ExceptionHandling;
using Lornetec.Utilities.NetStandard.Files;
using log4net;

namespace Lornetec.CompareTool.ComparisonExecution.Tasks;

public class DocxRedlineDeparturesTableTask : ComparisonTaskBase<RedlineDeparturesTableResponse>
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(DocxRedlineDeparturesTableTask));

    private readonly PreprocessedComparisonContext context;
    private readonly CancellationToken cancellationToken;
    private readonly IRunnersService runnersServicesService;
    /// <summary>
    /// The desktop settings are read when the request is built, not when the task is constructed,
    /// so a setting changed in between is picked up.
    /// </summary>
    private readonly IDesktopSettingsProvider settingsProvider;

    public DocxRedlineDeparturesTableTask(
        PreprocessedComparisonContext context, CancellationToken cancellationToken,
        IRunnersService runnersServicesService, IDesktopSettingsProvider settingsProvider)
    {
        this.context = context;
        this.cancellationToken = cancellationToken;
        this.runnersServicesService = runnersServicesService;
        this.settingsProvider = settingsProvider;
    }

    public override ComparisonStep Name => ComparisonStep.DeparturesTable;

    public Task<RedlineDeparturesTableResponse> Run(FilePath changeListPath, FilePath clausesPath)
    {
        return SetResult(RunInternal(changeListPath, clausesPath));
    }

    private Task<RedlineDeparturesTableResponse> RunInternal(FilePath changeListPath, FilePath clausesPath)
    {
        // If the token is already cancelled, this throws out of Run directly rather than producing
        // a cancelled task.
        cancellationToken.ThrowIfCancellationRequested();
        var request = CreateRequest(changeListPath, clausesPath);
        return runnersServicesService.RunAsync<RedlineDeparturesTableResponse>(request, cancellationToken)
            .WithTracking(TrackingContext());
    }

    private RedlineDeparturesTableRequest CreateRequest(FilePath changeListPath, FilePath clausesPath)
    {
        // The output format and export scope are fixed here. Each template is resolved anew on
        // every request and is null when the matching file is missing from the templates folder.
        // The markup scheme is passed as is, with no hidden-text or paragraph-marker overrides,
        // unlike the redline tasks.
        return new RedlineDeparturesTableRequest(context.Id)
        {
            OutputFormat = FileExtension.Docx,
            LeftFileDisplayName = context.LeftInput.DisplayFileName,
            RightFileDisplayName = context.RightInput.DisplayFileName,
            ChangeListPath = changeListPath,
            ClausesPath = clausesPath,
            RedlineSettings = context.RedlineProfile.RedlineMarkupScheme,
            DeparturesTableTemplateDocx = DeparturesTableTemplateResolver.ResolveDocxTemplate(),
            DeparturesTableTemplateHtml = DeparturesTableTemplateResolver.ResolveHtmlTemplate(),
            ExportScope = DeparturesExportScope.All,
            FullClauseText = settingsProvider.DeparturesFullClauseText
        };
    }

    private TrackingContext TrackingContext()
    {
        return TrackingContextFactory.ForComparisonTask(Log, context, StatisticsEventName.DeparturesTableStarted);
    }

    public delegate DocxRedlineDeparturesTableTask Factory(
        PreprocessedComparisonContext context, CancellationToken cancellationToken);
}
