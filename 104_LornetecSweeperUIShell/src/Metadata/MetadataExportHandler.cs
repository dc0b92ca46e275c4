/*
 * Serves the document export query. It journals the attempt, leases the staged artefacts and lets
 * a protection gate refuse the request or drop rows. It can then pack the kept files into a zip or
 * PDF bundle and route the result to a local folder, an email draft, a newly staged artefact or a
 * document-management exporter. Every journal record for one call shares a single operation id:
 * the attempt, any bundle step and each per-handle outcome. Bundles live in temp files released
 * once routing returns. Exceptions from export or bundling are caught in RunAsync and turned into
 * Failed outcomes for the kept handles.
 */
using System.Globalization;
using System.IO;
using Lornetec.Dms.Local;
using Lornetec.Metadata.WebHost;
using Lornetec.Platform.Email;
using Lornetec.Sweeper.Engine;
using Lornetec.Sweeper.Engine.Bundle;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;
using Lornetec.Sweeper.Types.Dms;
using Lornetec.Sweeper.Types.Extensions;
using Lornetec.Sweeper.Types.Transport;
using Lornetec.Sweeper.UI.Shell.Platform;
using Lornetec.Sweeper.UI.Shell.Telemetry;
using Lornetec.Utilities.NetStandard.Files;
using Lornetec.WebFrame.Abstractions.Queries;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using log4net;

namespace Lornetec.Sweeper.UI.Shell.Metadata;

/// <summary>
/// Handles <c>document.export</c>: runs the selected exporter over the staged artefacts and reports per-file outcomes.
/// A single flat handler — DMS destinations are routed to <see cref="IDmsExporter" />, <c>Save to…</c> to <see cref="ILocalExporter" />.
/// </summary>
internal sealed class MetadataExportHandler : QueryHandler<PostprocessedExportRequest, PostprocessedExportResponse> {
    /// <summary>
    /// Result of PlanEmailAttachments: the export-name-to-profile JSON map that goes into a mail
    /// header, the announcements handed to the desktop announcer, and the export names that had no
    /// profile, which are kept only for logging.
    /// </summary>
    internal sealed record EmailAttachmentPlan(
        JObject ProfileMap,
        IReadOnlyList<CleanedExport> Announcements,
        IReadOnlyList<string> WithoutProfile);

    private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod()!.DeclaringType);

    /// <summary>
    /// Leases the requested handles for the length of an export, and stages the bundle produced by
    /// the artefact exporter as a new handle.
    /// </summary>
    private readonly ArtefactRegistry _artefactRegistry;
    private readonly IDmsExporter _dmsExporter;
    private readonly ILocalExporter _localExporter;
    private readonly IShellTelemetrySink _telemetry;
    private readonly IDesktopExportAnnouncer _exportAnnouncer;
    private readonly IPdfBundleWriter _pdfBundleWriter;
    /// <summary>
    /// Receives the attempt record, bundle records and one record per outcome, all tagged with the
    /// same operation id.
    /// </summary>
    private readonly SessionActivityJournal _journal;
    /// <summary>
    /// Decides how protection-stripped rows may leave. Its decision can refuse the whole request,
    /// keep only some row indices, add refused rows' outcomes, or list handles whose copies would
    /// be written unprotected.
    /// </summary>
    private readonly MipExportGate _mipGate;
    private readonly IEmailExporter _emailExporter;
    private readonly DmsExportGate _dmsGate;

    public MetadataExportHandler(
        ArtefactRegistry artefactRegistry,
        IDmsExporter dmsExporter,
        ILocalExporter localExporter,
        IShellTelemetrySink telemetry,
        IDesktopExportAnnouncer exportAnnouncer,
        IPdfBundleWriter pdfBundleWriter,
        SessionActivityJournal journal,
        MipExportGate mipGate,
        IEmailExporter emailExporter,
        DmsExportGate? dmsGate = null)
        : base("document.export") {
        _artefactRegistry = artefactRegistry;
        _dmsExporter = dmsExporter;
        _localExporter = localExporter;
        _telemetry = telemetry;
        _exportAnnouncer = exportAnnouncer;
        _pdfBundleWriter = pdfBundleWriter;
        _journal = journal;
        _mipGate = mipGate;
        _emailExporter = emailExporter;
        // Falls back to a newly created gate when none is injected, so the single-DMS-export check
        // still runs.
        _dmsGate = dmsGate ?? new DmsExportGate();
    }

    public override Task<PostprocessedExportResponse> HandleAsync(
        PostprocessedExportRequest request, QueryContext context) {
        Log.Info($"document.export: exporter={request.Exporter}, bundle={request.Bundle}, handles={request.Handles.Count}");
        // Progress reports flow from the query context down to every exporter, each call tagged
        // with a destination label.
        return RunAsync(request, context.Progress);
    }

    internal async Task<PostprocessedExportResponse> RunAsync(
        PostprocessedExportRequest request, Action<int, int, string> progress) {
        ShellTelemetryBuilder.TrackExportRequested(_telemetry, request.Exporter.ToString());
        // An empty handle list fails before anything is journaled, and the response carries no
        // per-handle outcomes.
        if (request.Handles.Count == 0) {
            return Fail("no artefact handles supplied");
        }

        // A fresh id per call, formatted without hyphens, links the attempt, bundle and outcome
        // journal records of this one export.
        string operationId = Guid.NewGuid().ToString("N");
        _journal.Append(new ActivityRecordDto {
            Kind = EActivityKind.ExportAttempted,
            Handles = request.Handles.Select(h => h.ToString()).ToList(),
            OperationId = operationId,
            Destination = request.Exporter,
            Bundle = request.Bundle,
        });

        ExportLease lease;
        try {
            // Acquire throws UnknownArtefactException when a handle is no longer registered. Every
            // requested handle is then marked Failed with the re-clean message, and those outcomes
            // are journaled.
            lease = _artefactRegistry.Acquire(request.Handles);
        }
        catch (UnknownArtefactException e) {
            Log.Warn($"document.export: stale handle {e.Handle}");
            var failed = FailForRequest(request, "One or more artefacts have expired. Please re-clean and try again.");
            AppendExportOutcomes(failed, request, operationId);
            return failed;
        }

        // The lease is disposed only after export and journaling finish, so the leased targets
        // stay usable for the whole export.
        using (lease) {
            // Name overrides are applied before the protection gate, so the gate and every
            // exporter see the user's chosen names.
            var exportTargets = ApplyNameOverrides(lease.Targets, request);
            var decision = _mipGate.Apply(request, exportTargets, lease.ProtectionStripped);
            // A refusal ends the call before any export is attempted, and only the refusal's own
            // outcomes are journaled.
            if (decision.Refusal is { } refused) {
                LogMipRefusal(request, decision);
                AppendExportOutcomes(refused, request, operationId);
                return refused;
            }
            // From here on, the narrowed request drives everything except the final journaling,
            // which still uses the original request.
            var (narrowed, targets, lineages) = Narrow(request, exportTargets, lease.Lineages, decision.KeptIndices);
            try {
                // Order matters. The exporter result is normalized against the narrowed request
                // first, so an outcome-less result gains one outcome per kept handle. Only then
                // are the refused rows' outcomes appended.
                var response = WithRefusals(NormalizeResponse(
                    await Export(targets, lineages, narrowed, progress, operationId).ConfigureAwait(false), narrowed), decision);
                // Runs after the outcomes are final, so only handles that actually reached the
                // destination are counted.
                ReportUnprotectedCopies(request, decision, response);
                AppendExportOutcomes(response, request, operationId);
                return response;
            }
            catch (Exception e) {
                Log.Error("document.export failed", e);
                // Any export or bundling exception marks each kept handle Failed with the
                // exception message, and refused rows are still appended.
                var failed = WithRefusals(FailForRequest(narrowed, e.Message), decision);
                AppendExportOutcomes(failed, request, operationId);
                return failed;
            }
        }
    }

    /// <summary>
    /// Keeps only the exported rows. A <c>null</c> kept-list means every row was exported and the inputs are
    /// returned as-is; otherwise the request, targets and lineages are filtered to the kept indices — handles and
    /// export names stay aligned, and the export always receives the right handles.
    /// </summary>
    private static (PostprocessedExportRequest Request, ExportTarget[] Targets, ArtefactLineage[] Lineages) Narrow(
        PostprocessedExportRequest request, ExportTarget[] targets, ArtefactLineage[] lineages, IReadOnlyList<int>? kept) {
        // A null kept list means the gate dropped nothing.
        if (kept == null) {
            return (request, targets, lineages);
        }
        // Example: with kept [0, 2] and three handles, the result holds handles [h0, h2], targets
        // [t0, t2] and lineages [l0, l2]. Indices past the end of the handle or name lists are
        // dropped from those lists only, while targets and lineages are indexed directly.
        return (request with {
            Handles = kept.Where(i => i < request.Handles.Count).Select(i => request.Handles[i]).ToList(),
            ExportNames = request.ExportNames == null
                ? null
                : kept.Where(i => i < request.ExportNames.Count).Select(i => request.ExportNames[i]).ToList(),
        }, kept.Select(i => targets[i]).ToArray(), kept.Select(i => lineages[i]).ToArray());
    }

    private static PostprocessedExportResponse WithRefusals(
        PostprocessedExportResponse response, MipExportDecision decision) {
        // Without refused rows the response is passed through untouched.
        if (decision.Refused.Count == 0) {
            return response;
        }
        // Mutates and returns the same response instance, with refused outcomes placed after the
        // exported ones.
        response.Outcomes = response.Outcomes.Concat(decision.Refused).ToList();
        return response;
    }

    /// <summary>Records a protection-stripped export that Purview refused, by count.</summary>
    private static void LogMipRefusal(PostprocessedExportRequest request, MipExportDecision decision) {
        // Only called when Refusal is set. It prefers the number of files awaiting confirmation,
        // and otherwise counts the refusal's Failed outcomes.
        int count = decision.Refusal.MipConfirmation?.Files.Count
                    ?? decision.Refusal.Outcomes.Count(o => o.Status == EExportOutcomeStatus.Failed);
        string outcome = decision.Refusal.MipConfirmation != null ? "awaiting confirmation" : "refused";
        Log.Info($"document.export: {count} protection-stripped file(s) {outcome} " +
                 $"(exporter={request.Exporter}, bundle={request.Bundle})");
    }

    /// <summary>Reports how many protection-stripped files were written out unprotected.</summary>
    private void ReportUnprotectedCopies(
        PostprocessedExportRequest request, MipExportDecision decision, PostprocessedExportResponse response) {
        // Nothing is reported when the gate flagged no unprotected copies.
        if (decision.UnprotectedCopies.Count == 0) {
            return;
        }
        // Handles from Saved or DraftPrepared outcomes are intersected with the flagged handles,
        // and Intersect counts each handle once. Example: saved h1 and h2 with flagged h2 and h3
        // gives a count of 1.
        int written = response.Outcomes
            .Where(o => o.Status == EExportOutcomeStatus.Saved || o.Status == EExportOutcomeStatus.DraftPrepared)
            .SelectMany(o => o.Handles)
            .Intersect(decision.UnprotectedCopies)
            .Count();
        // Flagged files that failed, were skipped or were cancelled produce no log line or
        // telemetry.
        if (written == 0) {
            return;
        }
        Log.Info($"document.export: wrote {written} unprotected " +
                 $"copy/copies of Purview-protected file(s) to {request.Exporter}");
        ShellTelemetryBuilder.TrackMipProtectionRemovedExport(_telemetry, request.Exporter.ToString(), written);
    }

    private async Task<PostprocessedExportResponse> Export(
        ExportTarget[] targets,
        ArtefactLineage[] lineages,
        PostprocessedExportRequest request,
        Action<int, int, string> progress,
        string operationId) {
        // A zip or PDF bundle becomes a single target before routing. Without a bundle, the kept
        // targets are routed one per file.
        switch (request.Bundle) {
            case EMetadataBundleKind.Zip: {
                // The archive name carries the local date, and only the name is used for the temp
                // file.
                var zipName = FileName.Parse($"cleaned-files-{DateTime.Now:yyyy-MM-dd}.zip");
                TempFile? zipTemp = null;
                // If creating or filling the archive fails, a Failed bundle record is journaled,
                // the temp file is deleted, and the exception is rethrown to the catch in
                // RunAsync.
                try {
                    zipTemp = TempFileFactory.Default.FromFileName(zipName);
                    await Task.Run(() => ZipFileWriter.Write(targets, zipTemp.FilePath.ToString(), (c, t) =>
                        progress(c, t, "the archive"))).ConfigureAwait(false);
                } catch (Exception e) {
                    AppendBundleActivity(request, operationId, zipName, EActivityStatus.Failed, e.Message);
                    zipTemp?.Delete();
                    throw;
                }
                // Disposing the temp wrapper ends the archive's lifetime once routing returns.
                using (zipTemp.AsDisposable()) {
                    // The artefact exporter journals its own Bundled record carrying the new
                    // handle, so success is not journaled here for it.
                    if (request.Exporter != EMetadataExporterKind.Artefact) {
                        AppendBundleActivity(request, operationId, zipName, EActivityStatus.Success);
                    }
                    // One single-file target: the archive, at its temp path.
                    var zipTargets = new[] { new ExportTarget(zipTemp.FilePath, zipName) };
                    // No lineages are passed because the archive has no single origin;
                    // BuildDmsItems also gives bundles no origin.
                    return await RouteToDestination(zipTargets, [], request, progress, operationId)
                        .ConfigureAwait(false);
                }
            }
            case EMetadataBundleKind.PdfBundle:
                return await ExportPdfBundle(targets, lineages, request, progress, operationId).ConfigureAwait(false);
            case EMetadataBundleKind.None:
            default:
                return await RouteToDestination(targets, lineages, request, progress, operationId).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Builds one PDF from all kept targets, then routes it like the zip. Any input failure aborts
    /// the bundle, while warnings are attached to the matching handle's outcome.
    /// </summary>
    private async Task<PostprocessedExportResponse> ExportPdfBundle(
        ExportTarget[] targets,
        ArtefactLineage[] lineages,
        PostprocessedExportRequest request,
        Action<int, int, string> progress,
        string operationId) {
        var pdfName = FileName.Parse("PDF bundle.pdf");
        // ToAlignment throws for an unknown position. That happens outside the try below, so the
        // exception reaches the catch in RunAsync.
        var options = new BundleOptions(
            request.IncludeIndex,
            request.IncludePageNumbers,
            request.PageNumberFormat,
            ToAlignment(request.PageNumberPosition),
            request.IncludeBookmarks);
        // Without supplied passwords, a null resolver is used.
        IPasswordResolver passwords = request.Passwords?.ToPasswordResolver() ?? NullPasswordResolver.Instance;
        TempFile? pdfTemp = null;
        IReadOnlyList<IssueItem> warnings;
        try {
            pdfTemp = TempFileFactory.Default.FromFileName(pdfName);
            warnings = await Task.Run(() => _pdfBundleWriter.Write(
                targets,
                pdfTemp.FilePath.ToString(),
                pdfName,
                options,
                passwords,
                (c, t) => progress(c, t, "the PDF bundle"))).ConfigureAwait(false);
        } catch (Exception e) {
            Log.Error("PDF bundle failed", e);
            AppendBundleActivity(request, operationId, pdfName, EActivityStatus.Failed, e.Message);
            pdfTemp?.Delete();
            return Fail($"Could not build the PDF bundle: {e.Message}");
        }

        // The temp PDF is released when this method returns, including after routing.
        using var pdfTempOwner = pdfTemp.AsDisposable();

        // Failures and warnings are split, each paired with the input index parsed from the
        // issue's resource path.
        var failed = warnings
            .Where(i => i.Issue is Issue.Failure)
            .Select(issue => (issue, index: BundleInputIndex(issue.Resource)))
            .ToList();
        var skipped = warnings
            .Where(i => i.Issue is Issue.Warning)
            .Select(issue => (issue, index: BundleInputIndex(issue.Resource)))
            .ToList();

        // A single failed input means no bundle is routed anywhere.
        if (failed.Count > 0) {
            Log.Info($"PDF bundle not created: {failed.Count} file(s) could not be added");
            // Only failures whose index does not map to a handle are spelled out in the overall
            // error. Failures that do map are reported on their own handle's outcome instead.
            var reasons = failed
                .Where(item => item.index is not int index || index < 0 || index >= request.Handles.Count)
                .Select(item => $"{DisplayPath(item.issue.Resource)}: {DescribeIssue(item.issue.Issue)}")
                .ToList();
            string error = reasons.Count == 0
                ? "Some files could not be added to the bundle."
                : "Some files could not be added to the bundle. " + string.Join(" ", reasons);
            AppendBundleActivity(request, operationId, pdfName, EActivityStatus.Failed, error);
            // Example: three handles with a failure at index 1 give Skipped, Failed, Skipped. The
            // skipped rows carry the overall error, and the failed row carries its path and
            // reason. A missing match yields a default tuple whose issue is null.
            var outcomes = request.Handles.Select((handle, index) => {
                var item = failed.FirstOrDefault(i => i.index == index).issue;
                return ExportOutcomes.ForHandle(
                    handle,
                    item == null ? EExportOutcomeStatus.Skipped : EExportOutcomeStatus.Failed,
                    item == null ? null : DisplayPath(item.Resource),
                    null,
                    null,
                    item == null ? error : DescribeIssue(item.Issue));
            }).ToList();
            return new PostprocessedExportResponse {
                Success = false,
                Error = error,
                Outcomes = outcomes,
            };
        }

        // The artefact exporter journals its own success record for the bundle.
        if (request.Exporter != EMetadataExporterKind.Artefact) {
            AppendBundleActivity(request, operationId, pdfName, EActivityStatus.Success);
        }

        var pdfTargets = new[] { new ExportTarget(pdfTemp.FilePath, pdfName) };
        var result = await RouteToDestination(pdfTargets, [], request, progress, operationId)
            .ConfigureAwait(false);

        // Spreads the routed single-bundle outcome over every input handle. Handles the
        // destination did not list become Failed with the routing error.
        result.Outcomes = ExpandBundleOutcomes(result.Outcomes, request.Handles, result.Error);
        // Each warning goes onto its input's outcome, or onto the first outcome when the index is
        // missing or out of range. Nothing is attached when there are no outcomes.
        foreach (var item in skipped) {
            if (result.Outcomes.Count == 0) {
                break;
            }
            int index = item.index is >= 0 and < int.MaxValue && item.index.Value < result.Outcomes.Count
                ? item.index.Value
                : 0;
            var outcome = result.Outcomes[index];
            outcome.Warnings ??= [];
            outcome.Warnings.Add(new ExportItemWarningDto {
                FileName = DisplayPath(item.issue.Resource),
                Reason = DescribeIssue(item.issue.Issue),
            });
        }

        // Rebuilds the response from the expanded outcomes and keeps any staged artefact from
        // routing.
        var response = ToResponse(result.Success, result.Cancelled == true, result.Error, result.Outcomes);
        response.Artefact = result.Artefact;
        return response;
    }

    private void AppendBundleActivity(
        PostprocessedExportRequest request,
        string operationId,
        FileName outputName,
        EActivityStatus status,
        string? reason = null) {
        // Lists every input handle, because a bundle record covers all files packed together.
        _journal.Append(new ActivityRecordDto {
            Kind = EActivityKind.Bundled,
            Handles = request.Handles.Select(h => h.ToString()).ToList(),
            OperationId = operationId,
            Bundle = request.Bundle,
            OutputFileName = outputName.ToString(),
            Status = status,
            Reason = reason,
        });
    }

    private static List<ExportItemOutcomeDto> ExpandBundleOutcomes(
        IReadOnlyList<ExportItemOutcomeDto> outcomes,
        IReadOnlyList<ArtefactHandle> handles,
        string? error) {
        // Each handle takes the first routed outcome that names it. A missing one becomes Failed
        // with the routing error.
        return handles.Select(handle => {
            var handleText = handle.ToString();
            var outcome = outcomes.FirstOrDefault(item => item.Handles.Contains(handleText));
            return ExportOutcomes.ForHandle(
                handle,
                outcome?.Status ?? EExportOutcomeStatus.Failed,
                outcome?.FileName,
                outcome?.DocumentId,
                outcome?.VersionNumber,
                outcome?.Reason ?? error,
                outcome?.Warnings?.Select(warning => warning with {}).ToList());
        }).ToList();
    }

    private static int? BundleInputIndex(ResourcePath resource) {
        // The bundle writer's resource path starts with the input's position. Parsing with
        // NumberStyles.None accepts digits only: "2" gives 2, while "-1" or "report.pdf" give null
        // and a logged warning.
        var parts = resource.ToList();
        if (parts.Count > 0 && int.TryParse(parts[0].Id, NumberStyles.None, CultureInfo.InvariantCulture, out var index)) {
            return index;
        }
        Log.Warn("PDF bundle issue resource did not contain a numeric input index.");
        return null;
    }

    private static PageNumberAlignment ToAlignment(EPageNumberPosition position) => position switch {
        EPageNumberPosition.Left => PageNumberAlignment.Left,
        EPageNumberPosition.Center => PageNumberAlignment.Center,
        EPageNumberPosition.Right => PageNumberAlignment.Right,
        _ => throw new ArgumentOutOfRangeException(nameof(position)),
    };

    /// <summary>
    /// A user-facing path for an issue's resource, without the synthetic numeric input-index segment used internally.
    /// </summary>
    private static string DisplayPath(ResourcePath resource) {
        // Drops the leading numeric segment only when more segments follow. Example: "0",
        // "a.docx", "b.xlsx" becomes "a.docx :: b.xlsx", while a lone "3" stays "3".
        var parts = resource.ToList();
        if (parts.Count > 1 && int.TryParse(parts[0].Id, out _)) {
            parts = parts.Skip(1).ToList();
        }
        return string.Join(" :: ", parts.Select(p => p.Id));
    }

    /// <summary>A plain-English description of why a source file could not be exported, for the per-file outcome.</summary>
    private static string DescribeIssue(Issue issue) => issue switch {
        Issue.PasswordRequired => "Password required.",
        Issue.PasswordInvalid => "Incorrect password.",
        Issue.UnsupportedFile => "Unsupported file type — added as an attachment.",
        Issue.LoadFailure load => load.Message,
        Issue.EngineFailure engine => engine.Message,
        Issue.MipUnavailable => "Protected by Microsoft Purview. Protected files are not supported.",
        Issue.MipSignInRequired => "Sign in with your Microsoft 365 account to use this protected file.",
        Issue.MipConsentRequired => "Your organisation has not approved Lornetec Clean for protected files.",
        Issue.MipAccessDenied denied =>
            "You don't have sufficient rights to this protected file" +
            (denied.Owner == null ? "." : $". Its owner is {denied.Owner}."),
        Issue.MipTransient => "Couldn't reach the Microsoft protection service.",
        Issue.MipUnsupported => "This file is protected by Microsoft Purview in a way Lornetec Clean can't process.",
        Issue.MipProtectionRemoved => "Microsoft Purview protection was removed; the copy is unprotected.",
        _ => issue.ToString()!,
    };

    /// <summary>Routes one-or-more export targets to the user's selected destination.</summary>
    private Task<PostprocessedExportResponse> RouteToDestination(
        ExportTarget[] targets,
        ArtefactLineage[] lineages,
        PostprocessedExportRequest request,
        Action<int, int, string> progress,
        string operationId) {
        // Email without options fails immediately. Every other unlisted kind goes to ExportToDms,
        // whose own switch fails any kind it does not handle.
        return request.Exporter switch {
            EMetadataExporterKind.SaveFile => ExportSave(targets, request, progress),
            EMetadataExporterKind.Email => request.Email != null
                ? ExportEmailAsync(targets, request)
                : Task.FromResult(Fail("email exporter requires Email options")),
            EMetadataExporterKind.Artefact => Task.FromResult(
                ExportToArtefact(targets, request, operationId)),
            // Every remaining selectable exporter is a DMS destination.
            _ => ExportToDms(targets, lineages, request, progress),
        };
    }

    /// <summary>
    /// Stages the produced file in the artefact registry and hands it back to the caller instead of writing it to a
    /// destination. Exactly one target is expected.
    /// </summary>
    private PostprocessedExportResponse ExportToArtefact(
        ExportTarget[] targets, PostprocessedExportRequest request, string operationId) {
        // Only a bundle yields exactly one target here. With several unbundled files the call
        // fails with no outcomes.
        if (targets.Length != 1) {
            return Fail($"the artefact exporter expects a single bundled artefact, got {targets.Length}");
        }
        var target = targets[0];
        ArtefactHandle handle;
        try {
            // The exception filter journals a Failed bundle record only for bundles, then
            // rethrows. Either way the exception reaches the catch in RunAsync.
            handle = _artefactRegistry.StageBundleFromFile(target.ExportName, target.Source, request.Handles);
        }
        catch (Exception e) when (request.Bundle != EMetadataBundleKind.None) {
            AppendBundleActivity(request, operationId, target.ExportName, EActivityStatus.Failed, e.Message);
            throw;
        }
        // A successful bundle is journaled under the new handle, with the input handles listed as
        // related.
        if (request.Bundle != EMetadataBundleKind.None) {
            _journal.Append(new ActivityRecordDto {
                Kind = EActivityKind.Bundled,
                Handles = [handle.ToString()],
                RelatedHandles = request.Handles.Select(h => h.ToString()).ToList(),
                OperationId = operationId,
                Bundle = request.Bundle,
                OutputFileName = target.ExportName.ToString(),
                Status = EActivityStatus.Success,
            });
        }
        // Every input handle is reported Saved under the bundle's name, and the new handle is
        // returned to the caller.
        return new PostprocessedExportResponse {
            Success = true,
            Outcomes = request.Handles.Select(h =>
                ExportOutcomes.ForHandle(h, EExportOutcomeStatus.Saved, target.ExportName.ToString())).ToList(),
            Artefact = new StagedFileDto { Path = target.ExportName.ToString(), Handle = handle },
        };
    }

    private async Task<PostprocessedExportResponse> ExportSave(
        ExportTarget[] targets,
        PostprocessedExportRequest request,
        Action<int, int, string> progress) {

        // The local exporter returns saved paths, which are matched to handles by position below.
        var result = await _localExporter.SaveAsync(
                targets,
                (c, t) => progress(c, t, "the selected folder"))
            .ConfigureAwait(false);
        // A null path list is treated as empty.
        var savedPaths = result.SavedPaths ?? [];
        if (request.Bundle != EMetadataBundleKind.None) {
            // A successful, uncancelled save counts as written even when no path came back, in
            // which case the outcome has no file name.
            bool hasFile = savedPaths.Length > 0 || (result.Success && !result.Cancelled);
            var bundleStatus = hasFile
                ? EExportOutcomeStatus.Saved
                : result.Cancelled
                    ? EExportOutcomeStatus.Cancelled
                    : EExportOutcomeStatus.Failed;
            // Every input handle gets the same bundle status and the saved file's name.
            var bundle = request.Handles.Select(handle => ExportOutcomes.ForHandle(
                handle,
                bundleStatus,
                savedPaths.FirstOrDefault() is { } savedBundlePath ? Path.GetFileName(savedBundlePath) : null,
                null,
                null,
                result.Error)).ToList();
            return ToResponse(result.Success, result.Cancelled, result.Error, bundle);
        }

        // Example: four handles, two saved paths and a failed result. Handles 0 and 1 are Saved
        // with their names, handle 2 (index equal to the path count) is Failed, and handle 3 is
        // Skipped. A successful run with no paths marks all handles Saved; a cancelled run marks
        // the rest Cancelled.
        int savedCount = savedPaths.Length > 0
            ? savedPaths.Length
            : result.Success && !result.Cancelled ? request.Handles.Count : 0;
        var outcomes = request.Handles.Select((handle, index) => {
            if (index < savedCount) {
                return ExportOutcomes.ForHandle(
                    handle,
                    EExportOutcomeStatus.Saved,
                    index < savedPaths.Length ? Path.GetFileName(savedPaths[index]) : null);
            }
            bool isFailed = index == savedPaths.Length;
            return ExportOutcomes.ForHandle(
                handle,
                result.Cancelled
                    ? EExportOutcomeStatus.Cancelled
                    : isFailed && !result.Success ? EExportOutcomeStatus.Failed : EExportOutcomeStatus.Skipped,
                null,
                null,
                null,
                result.Error);
        }).ToList();

        return ToResponse(result.Success, result.Cancelled, result.Error, outcomes);
    }

    /// <summary>
    /// Routes a change set to the chosen DMS exporter. The bulk exporters (SharePoint, iManage, NetDocuments as a
    /// single file) run off the calling thread; the per-file exporters run on it.
    /// </summary>
    private async Task<PostprocessedExportResponse> ExportToDms(
        ExportTarget[] targets,
        ArtefactLineage[] lineages,
        PostprocessedExportRequest request,
        Action<int, int, string> progress) {
        // Only one DMS export at a time: a request arriving while another is in flight is rejected.
        using var entered = _dmsGate.TryEnter();
        // A rejected request returns Fail with no outcomes, and RunAsync then marks every kept
        // handle Failed with this message.
        if (entered == null) {
            Log.Warn($"document.export to {request.Exporter} rejected: another DMS export is already in progress");
            return Fail("A document upload is already in progress. Please finish it first.");
        }

        // Outcome slots: one per handle, or a single slot holding every handle when a bundle was
        // uploaded.
        IReadOnlyList<string>[] itemsHandles = request.Bundle == EMetadataBundleKind.None
            ? request.Handles.Select(h => new[] { h.ToString() }).ToArray()
            : new[] { request.Handles.Select(h => h.ToString()).ToList() };
        var collector = new ExportOutcomeCollector(itemsHandles);
        // Each item shares the collector and records its position as its outcome slot, so
        // exporters report results by slot.
        var items = BuildDmsItems(targets, lineages, request)
            .Select((item, index) => item with { Outcomes = collector, OutcomeIndex = index })
            .ToArray();
        try {
            switch (request.Exporter) {
                case EMetadataExporterKind.Sharepoint:
                    return Finish(_dmsExporter.ExportToSharePointPerFile(items));
                case EMetadataExporterKind.SharepointBulk:
                    return Finish(await Task.Run(() => _dmsExporter.ExportToSharePointBulk(
                        items, (c, t) => progress(c, t, "SharePoint"))).ConfigureAwait(false));
                case EMetadataExporterKind.Imanage:
                    return Finish(_dmsExporter.ExportToImanageDifferentFolders(items));
                case EMetadataExporterKind.ImanageNewVersion:
                    return Finish(_dmsExporter.ExportToImanageAsNewVersions(items));
                case EMetadataExporterKind.ImanageBulk:
                    return Finish(await Task.Run(() => _dmsExporter.ExportToImanageBulk(
                        items, (c, t) => progress(c, t, "iManage"))).ConfigureAwait(false));
                case EMetadataExporterKind.Quaritra:
                    return Finish(_dmsExporter.ExportToQuaritraPerFile(items));
                case EMetadataExporterKind.NetDocuments:
                    return Finish(_dmsExporter.ExportToNetDocuments(items));
                case EMetadataExporterKind.NetDocumentsBulk:
                    return Finish(await Task.Run(() => _dmsExporter.ExportToNetDocumentsBulk(
                        items, (c, t) => progress(c, t, "NetDocuments"))).ConfigureAwait(false));
                default:
                    return Fail($"unsupported exporter kind: {request.Exporter}");
            }

            // Outcomes always come from the collector, finalized with the exporter's summary.
            PostprocessedExportResponse Finish(DmsExportSummary summary) => ToResponse(summary, collector.Finalize(summary));
        } catch (Exception e) {
            Log.Error("DMS export failed", e);
            // On an exception, the collector is finalized with no summary and with the exception
            // message, and the result is reported as not cancelled.
            return ToResponse(false, false, e.Message, collector.Finalize(null, e.Message));
        }
    }

    /// <summary>
    /// Builds the export items handed to <see cref="IDmsExporter" /> from an ordered set of export targets.
    ///
    /// A bundle carries no origin. Otherwise each item takes the origin from its lineage, falling back to the
    /// record in <see cref="PostprocessedExportRequest.Dms" /> matched by handle; Office bridge content carries none.
    /// </summary>
    internal static DmsExportItem[] BuildDmsItems(
        ExportTarget[] targets,
        ArtefactLineage[] lineages,
        PostprocessedExportRequest request) {
        // A bundle carries no origin.
        if (request.Bundle != EMetadataBundleKind.None) {
            return targets.Select(t => new DmsExportItem(t, null)).ToArray();
        }
        // A later file entry for the same handle overwrites an earlier one.
        var originByHandle = new Dictionary<ArtefactHandle, DmsFileOriginDto>();
        if (request.Dms != null) {
            foreach (var file in request.Dms.Files) {
                originByHandle[file.Handle] = file.Origin;
            }
        }
        var items = new DmsExportItem[targets.Length];
        for (int i = 0; i < targets.Length; i++) {
            // Relies on targets and handles sharing positions, which Narrow keeps after filtering.
            originByHandle.TryGetValue(request.Handles[i], out var record);
            // A missing lineage falls back to the origin sent with the request. (EArtefactKind in
            // Lornetec.Sweeper.Types has no Office-bridge kind; staged Office content is Original.)
            var origin = i >= lineages.Length
                ? record
                : lineages[i].Origin ?? record;
            items[i] = new DmsExportItem(targets[i], origin);
        }
        return items;
    }

    private static PostprocessedExportResponse ToResponse(DmsExportSummary result, List<ExportItemOutcomeDto> outcomes) {
        return ToResponse(result.Success, result.Cancelled, result.Error, outcomes);
    }

    private static PostprocessedExportResponse ToResponse(
        bool success,
        bool cancelled,
        string? error,
        List<ExportItemOutcomeDto> outcomes) {
        var response = new PostprocessedExportResponse {
            Outcomes = outcomes,
            Success = success,
            Error = error,
        };
        // Cancelled is left null rather than false when the export was not cancelled.
        response.Cancelled = cancelled ? true : null;
        return response;
    }

    internal static ExportTarget[] ApplyNameOverrides(
        ExportTarget[] targets, PostprocessedExportRequest request) {
        // Without override names, the targets pass through unchanged.
        var names = request.ExportNames;
        if (names == null) {
            return targets;
        }
        // Mutates the given array in place. Blank names keep the original, and extra names or
        // extra targets are ignored. Example: names "" and "b.pdf" leave target 0 alone and rename
        // target 1.
        for (int i = 0; i < targets.Length && i < names.Count; i++) {
            if (!string.IsNullOrWhiteSpace(names[i])) {
                targets[i] = targets[i] with { ExportName = FileName.Parse(names[i]) };
            }
        }
        return targets;
    }

    private async Task<PostprocessedExportResponse> ExportEmailAsync(
        ExportTarget[] targets,
        PostprocessedExportRequest request) {
        // RouteToDestination only calls this when email options are present.
        var options = request.Email!;
        var profileIds = ResolveAttachmentProfiles(request);
        // For a bundle both counts are 1. Unbundled, one profile entry comes back per handle,
        // which must match the kept targets.
        if (profileIds.Count != targets.Length) {
            return Fail($"attachment metadata ({profileIds.Count}) must match handle count ({targets.Length})");
        }
        // Names are made unique before planning, so the profile map keys match the actual
        // attachment names.
        var resolvedTargets = Lornetec.Dms.Local.UniqueFileNameResolver.ResolveExportTargets(targets).ToList();
        var plan = PlanEmailAttachments(resolvedTargets, profileIds);
        // The marker header is always set. The profile header is added only when at least one file
        // has a profile, written as compact JSON.
        var headers = new Dictionary<string, string> {
            ["X-Lornetec-Cleaned"] = "1",
        };
        if (plan.ProfileMap.Count > 0) {
            headers["X-Lornetec-Cleaned-Profiles"] = plan.ProfileMap.ToString(Formatting.None);
        }
        // Announced before the email is composed.
        _exportAnnouncer.Announce(plan.Announcements);
        Log.Info("Export email: attachments=" + resolvedTargets.Count +
                 ", with-profile=" + plan.ProfileMap.Count +
                 ", without-profile=" + plan.WithoutProfile.Count +
                 (plan.WithoutProfile.Count > 0 ? " [" + string.Join(", ", plan.WithoutProfile) + "]" : "") +
                 ", profileMap=" + plan.ProfileMap.ToString(Formatting.None));

        var draft = new EmailDraft(
            resolvedTargets,
            options.Subject,
            options.Message,
            [],
            headers);

        var result = await _emailExporter.ComposeAsync(draft).ConfigureAwait(false);
        // Announcements have already been sent by this point, even if composing fails.
        if (!result.Success) {
            return Fail(result.Error ?? "email export failed");
        }
        // A bundle names its single attachment for every handle; unbundled handles use the
        // attachment at the same position.
        var outcomes = request.Handles.Select((handle, index) =>
            ExportOutcomes.ForHandle(
                handle,
                EExportOutcomeStatus.DraftPrepared,
                resolvedTargets[request.Bundle == EMetadataBundleKind.None ? index : 0]
                    .ExportName.ToString()))
            .ToList();
        return ToResponse(true, false, null, outcomes);
    }

    /// <summary>
    /// One email profile identifier per exported file, aligned with <c>request.Handles</c>.
    ///
    /// For a bundle the email attachment profiles are meaningless (the bundle is itself the
    /// attachment), so a single empty profile is returned regardless of what the caller sent.
    /// Otherwise every handle is looked up by its own handle rather than by position, so a shorter
    /// or differently-ordered attachment list simply leaves the omitted files unlabelled instead of
    /// misaligning the rest.
    /// </summary>
    internal static List<string?> ResolveAttachmentProfiles(PostprocessedExportRequest request) {
        // A bundle gets one null profile, whatever the caller sent.
        if (request.Bundle != EMetadataBundleKind.None) {
            return [null];
        }
        // A later attachment for the same handle wins, and handles without an attachment get null.
        var profileByHandle = new Dictionary<ArtefactHandle, string?>();
        foreach (var attachment in request.Email!.Attachments) {
            profileByHandle[attachment.Handle] = attachment.ProfileId;
        }
        return request.Handles.Select(h => profileByHandle.GetValueOrDefault(h)).ToList();
    }

    /// <summary>
    /// Splits the exported files into the profile map plus the per-file announcements.
    ///
    /// Only files that have a profile are mapped and announced; the rest are listed as without a profile.
    /// </summary>
    internal static EmailAttachmentPlan PlanEmailAttachments(
        IReadOnlyList<ExportTarget> resolvedTargets,
        IReadOnlyList<string?> profileIds) {
        // Keys are the unique export names. Example: "a.docx" with profile p1 and "b.pdf" with
        // none give the map a.docx: p1, one announcement, and "b.pdf" listed as without a profile.
        var attachmentMetadata = new JObject();
        var announcements = new List<CleanedExport>(resolvedTargets.Count);
        var withoutProfile = new List<string>();
        for (int i = 0; i < resolvedTargets.Count; i++) {
            string exportName = resolvedTargets[i].ExportName.ToString();
            string? profileId = profileIds[i];
            if (string.IsNullOrEmpty(profileId)) {
                // A file without a profile is neither written into the map nor announced.
                withoutProfile.Add(exportName);
                continue;
            }
            attachmentMetadata[exportName] = profileId;
            announcements.Add(new CleanedExport(exportName, resolvedTargets[i].Source, profileId));
        }
        return new EmailAttachmentPlan(
            attachmentMetadata,
            announcements,
            withoutProfile);
    }

    /// <summary>
    /// Carries no outcomes. On the export path NormalizeResponse fills them in, but the
    /// empty-handles failure returns as is.
    /// </summary>
    internal static PostprocessedExportResponse Fail(string message) {
        return new PostprocessedExportResponse { Success = false, Error = message };
    }

    private static PostprocessedExportResponse FailForRequest(PostprocessedExportRequest request, string message) {
        // Every requested handle is marked Failed with the same message.
        return ToResponse(
            false,
            false,
            message,
            request.Handles.Select(h => ExportOutcomes.ForHandle(h, EExportOutcomeStatus.Failed, null, null, null, message)).ToList());
    }

    private static PostprocessedExportResponse NormalizeResponse(
        PostprocessedExportResponse response,
        PostprocessedExportRequest request) {
        // Responses that already carry outcomes are left alone.
        if (response.Outcomes.Count > 0) {
            return response;
        }
        // Example: a failed, uncancelled response with no outcomes gives every handle Failed with
        // the error, and a successful one gives Saved with no reason.
        var status = response.Cancelled == true
            ? EExportOutcomeStatus.Cancelled
            : response.Success ? EExportOutcomeStatus.Saved : EExportOutcomeStatus.Failed;
        var normalized = ToResponse(
            response.Success,
            response.Cancelled == true,
            response.Error,
            request.Handles.Select(h => ExportOutcomes.ForHandle(
                h,
                status,
                null,
                null,
                null,
                response.Success ? null : response.Error)).ToList());
        normalized.Artefact = response.Artefact;
        return normalized;
    }

    private void AppendExportOutcomes(
        PostprocessedExportResponse response,
        PostprocessedExportRequest request,
        string operationId) {
        // One journal record per outcome. A draft prepared for email is journaled as Success, and
        // any unmapped status as NotAttempted.
        foreach (var outcome in response.Outcomes) {
            _journal.Append(new ActivityRecordDto {
                Kind = EActivityKind.ExportOutcome,
                Handles = outcome.Handles.ToList(),
                OperationId = operationId,
                Status = outcome.Status switch {
                    EExportOutcomeStatus.Saved => EActivityStatus.Saved,
                    EExportOutcomeStatus.Failed => EActivityStatus.Failed,
                    EExportOutcomeStatus.Unknown => EActivityStatus.Unknown,
                    EExportOutcomeStatus.Cancelled => EActivityStatus.Cancelled,
                    EExportOutcomeStatus.NotAttempted => EActivityStatus.NotAttempted,
                    EExportOutcomeStatus.Skipped => EActivityStatus.Skipped,
                    EExportOutcomeStatus.DraftPrepared => EActivityStatus.Success,
                    _ => EActivityStatus.NotAttempted,
                },
                Destination = request.Exporter,
                Bundle = request.Bundle,
                OutputFileName = outcome.FileName,
                DocumentId = outcome.DocumentId,
                VersionNumber = outcome.VersionNumber,
                Reason = outcome.Reason,
                Warnings = outcome.Warnings?.Select(warning => warning with {}).ToList(),
            });
        }
    }
}
