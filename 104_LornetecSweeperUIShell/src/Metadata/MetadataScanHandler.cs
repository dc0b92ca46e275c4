/*
 * Answers "document.scan" queries by running a rights precheck, then scanning the staged file with
 * an engine resolved for that request and converting the engine report into a transport report. A
 * blocked precheck or any exception becomes a refused report rather than a thrown error, so every
 * path reaches the shared tail. That tail sends the elapsed time, file extension, issue count and
 * success flag to telemetry, then appends a status-banded record to the session activity journal.
 */
using System.Diagnostics;
using Autofac;
using Autofac.Features.OwnedInstances;
using Lornetec.Metadata.WebHost;
using Lornetec.Sweeper.Engine;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Types.Extensions;
using Lornetec.Sweeper.Types.Transport;
using Lornetec.Sweeper.UI.Shell.Platform;
using Lornetec.Sweeper.UI.Shell.Telemetry;
using Lornetec.Utilities.NetStandard.Files;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.WebFrame.Abstractions.Queries;

namespace Lornetec.Sweeper.UI.Shell.Metadata;

internal sealed class MetadataScanHandler : QueryHandler<MetadataScanRequest, MetadataScanResponse>
{
    private readonly ArtefactRegistry _artefactRegistry;
    private readonly IShellTelemetrySink _telemetry;
    private readonly SessionActivityJournal _journal;
    private readonly IMipPrologue _mipPrologue;

    public MetadataScanHandler(
        ArtefactRegistry artefactRegistry,
        IShellTelemetrySink telemetry,
        SessionActivityJournal journal,
        IMipPrologue mipPrologue)
        : base("document.scan")
    {
        _artefactRegistry = artefactRegistry;
        _telemetry = telemetry;
        _journal = journal;
        _mipPrologue = mipPrologue;
    }

    /// <summary>
    /// Resolving Owned&lt;ISweeperEngine&gt; lets the caller dispose the engine together with the
    /// dependencies created for it. Throws InvalidOperationException if the shell container has not
    /// been set yet.
    /// </summary>
    private static Owned<ISweeperEngine> ResolveEngine()
    {
        var container = ShellServices.Container
                        ?? throw new InvalidOperationException("Shell container not initialized; cannot resolve ISweeperEngine.");
        return container.Resolve<Owned<ISweeperEngine>>();
    }

    public override async Task<MetadataScanResponse> HandleAsync(MetadataScanRequest request, QueryContext context)
    {
        Log.Info($"Scanning document: {request.Path}");
        var sw = Stopwatch.StartNew();
        MetadataScanResponse response;
        try
        {
            context.Progress(0, 1, $"Scanning {request.Path}...");
            // Protected-view + rights precheck before any cleanup. A blocked precheck refuses the
            // scan up front.
            var guard = await _mipPrologue.RunAsync(request.Handle, request.Path).ConfigureAwait(false);
            // A blocked precheck skips opening the file and scanning it entirely.
            if (guard.Blocked is { } blocked)
            {
                context.Progress(1, 1, $"Scan failed: {request.Path}");
                response = new MetadataScanResponse { Report = RefusedReports.Scan(blocked) };
            }
            else
            {
                // The handle is mapped back to its staged source through the registry. The stream
                // is disposed at the end of this block, after the awaited scan, so it stays open
                // while the engine reads it.
                using var stream = File.OpenRead(_artefactRegistry.Resolve(request.Handle).Source.ToString());
                // If the request carries no passwords, the null resolver is used.
                var passwordResolver = request.Passwords?.ToPasswordResolver() ?? NullPasswordResolver.Instance;
                var progress = new Progress<EngineProgress>(p => context.Progress(p.Current, p.Total, p.Message));
                var config = new Config(DefaultPolicy.Remove, passwordResolver, System.Globalization.CultureInfo.CurrentCulture, TimeZoneInfo.Local, progress);
                // The synchronous engine call runs on the thread pool. The owned engine is
                // disposed inside the lambda once Scan returns.
                var report = await Task.Run(() =>
                {
                    using var owned = ResolveEngine();
                    return owned.Value.Scan(config, (FilePath)request.Path, stream);
                }).ConfigureAwait(false);

                context.Progress(1, 1, $"Scan complete: {request.Path}");

                var reportDto = report.ToDto();
                // The precheck warning is added after conversion, so it shows in the returned
                // issues and counts toward the journal status below.
                if (guard.Warning is { } warning)
                    reportDto.Issues.Add(warning); // the protected heads-up for a protected-view scan
                response = new MetadataScanResponse { Report = reportDto };
            }
        }
        catch (Exception ex)
        {
            // The exception is not rethrown; its message becomes an EngineError issue, which
            // ScanStatus bands as Failed.
            Log.Error($"Scan failed for {request.Path}", ex);
            response = new MetadataScanResponse
            {
                Report = RefusedReports.Scan(IssueDto.From(request.Path.ToEnumerable(), EIssueKind.EngineError, ex.Message))
            };
        }

        sw.Stop();
        // For example, "Report.DOCX" gives "docx"; a path without an extension gives an empty
        // string.
        var ext = Path.GetExtension(request.Path)?.TrimStart('.').ToLowerInvariant();
        var issueCount = response.Report?.Issues?.Count ?? 0;
        // A null report or null issue list compares as null != true, so it counts as success; only
        // an issue for which IsRequestFailure is true makes this false.
        var success = response.Report?.Issues?.Any(i => i.IsRequestFailure()) != true;
        ShellTelemetryBuilder.TrackScanCompleted(_telemetry, success, ext, sw.Elapsed.TotalMilliseconds, issueCount);
        _journal.Append(new ActivityRecordDto
        {
            Kind = EActivityKind.Scanned,
            Handles = [request.Handle.ToString()],
            FileName = request.Path,
            Status = ScanStatus(response.Report ?? new ScanReportDto())
        });
        return response;
    }

    /// <summary>Bands a scan report for the activity feed: an encrypted part skipped (password
    /// required) → password-required, a failure → failed, otherwise success.</summary>
    private static EActivityStatus ScanStatus(ScanReportDto report)
    {
        // Order sets precedence: a report with both password and failure issues bands as
        // password-required, not failed.
        if (report.Issues.Any(i => i.Issue == EIssueKind.PasswordRequired)) return EActivityStatus.PasswordRequired;
        // PasswordRequired has already returned above, so this check only sees reports that have
        // no password issue.
        if (report.Issues.Any(i => i.Issue is EIssueKind.EngineError or EIssueKind.LoadError || i.IsRequestFailure()))
            return EActivityStatus.Failed;
        return EActivityStatus.Success;
    }

    private static readonly log4net.ILog Log =
        log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod()!.DeclaringType!);
}
