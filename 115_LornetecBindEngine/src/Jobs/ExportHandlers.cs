/*
 * Serves five bridge commands over a matter session: export preview, export run, opening stored
 * content in the system viewer, and pack preview and pack commit. Preview and run share the same
 * building blocks: the named bundle, its audience, the latest generate record that still applies,
 * page sizes, blocks and the expected warnings. Run repeats the preview's guards in a fixed order,
 * refuses on the first one that fails, and otherwise starts a background job. That job's retry
 * re-enters Run with the accepted plan, so a changed matter is caught before anything is written.
 * Pack follows the same pattern, with its own refusals ahead of its job.
 */
using System.Globalization;
using Lornetec.Bind.Engine.Bridge;
using Lornetec.Bind.Engine.Matter;
using Lornetec.Bind.Engine.Operations;
using Lornetec.Bind.Engine.Redaction;
using Lornetec.Bind.Engine.Views;
using Lornetec.Bind.Engine.Views.Numbering;
using Lornetec.Bind.Text;
using Lornetec.Bind.Types;
using Lornetec.Bind.Worker.Contracts;
using static Lornetec.Bind.Engine.Views.ViewJson;

namespace Lornetec.Bind.Engine.Jobs;

/// <summary>
/// The export commands — <c>export.preview</c>, <c>export.run</c>,
/// <c>content.open</c>, and the pack's <c>matter.packPreview</c> and
/// <c>matter.pack</c>.
/// </summary>
internal static class ExportHandlers {
    /// <summary>The extensions <c>content.open</c> hands to the viewer.</summary>
    private static readonly HashSet<string> OpenExtensions =
        new(StringComparer.OrdinalIgnoreCase) {
            ".pdf", ".doc", ".docx", ".rtf", ".txt", ".xls", ".xlsx",
            ".csv", ".ppt", ".pptx", ".msg", ".eml", ".jpg", ".jpeg",
            ".png", ".tif", ".tiff", ".heic",
        };

    /// <summary>
    /// Wires every handler onto the engine's router; ops turns a session into the operation engine
    /// that ViewHandlers.Read uses to build the current view, so each handler reads a fresh view
    /// per call.
    /// </summary>
    public static void Register(
        BindEngine engine,
        Func<IMatterSession, OperationEngine> ops) {
        BindBridgeRouter router = engine.Router;

        // Preview is read-only and never refuses; it reports what a run would refuse on through
        // Blocked and what it would ask to acknowledge through Acknowledge.
        router.HandleInMatter<ExportRequestDto, ExportPreviewDto>(
            "export.preview", (session, request, _, _) => {
                ViewMatter view =
                    ViewHandlers.Read(session, ops, out _);
                // next: true lets a preview name the final round about to be made; Run does not
                // pass it, so there the named final must already exist.
                ViewBundle bundle = Bundle(view, request, next: true);
                // The audience is resolved before the kept record is looked up, because a
                // non-final kept record only counts when its manifest audience matches this id.
                string audience = ExportViews.AudienceOf(
                    view, bundle, request).AudienceId;
                // The casts to MatterSession assume the router only hands these handlers that
                // concrete session type.
                GenerateResultDto? kept = LoadKept(
                    engine, (MatterSession)session, view, bundle, request,
                    audience);
                // Verification comes from the kept record when one stands; Run passes null and
                // false here instead, since it only needs the guards and warnings, not the
                // verification view.
                ExportPreviewDto preview = ExportViews.Preview(
                    view,
                    bundle,
                    request,
                    Today(engine),
                    kept?.Verification,
                    engine.Options.Outputs,
                    Sizes(
                        engine, (MatterSession)session, bundle, request,
                        kept),
                    engine.VerifiesOutput);
                // The guards — "why this would refuse" shown on the
                // preview.
                preview = preview with {
                    Blocked = RunBlock(
                        engine, view, bundle, request, preview),
                };
                // Expected issues are computed against the audience the preview settled on, which
                // is the same id Run later uses, so the keys a client acknowledges here line up
                // with Run's check.
                IReadOnlyList<ValidationIssueDto>? expected = ExpectedIssues(
                    engine, view, bundle, request,
                    preview.Audience.Id);
                // Acknowledge is set only when there is at least one issue; an empty list or null
                // leaves the preview unchanged.
                return expected is not { Count: > 0 }
                    ? preview
                    : preview with { Acknowledge = expected };
            });

        // The first run passes no accepted plan; only the job's retry calls Run with one.
        router.HandleInMatter<ExportRequestDto, ExportRunResultDto>(
            "export.run", (session, request, _, _) =>
                Run(engine, (MatterSession)session, ops, request, null));

        router.HandleInMatter<ContentOpenRequest, object>(
            "content.open", (session, request, _, _) => {
                // The hash must be well formed and must be one the current matter references; any
                // other hash answers notFound, so this command cannot open arbitrary files from
                // the store.
                string sha = request.Sha256;
                if (!Sha256Hex.IsValid(sha)
                    || !ContentPaths(
                            ViewHandlers.Read(session, ops, out _))
                        .Contains(sha)) {
                    throw new BindQueryException("notFound");
                }
                // Two locations are tried in order: the artefact store's path, then a sharded
                // layout under the content root. For a hash beginning "ab12" the second is
                // ContentRoot/ab/12/<full hash>. The first that exists wins; if neither exists the
                // answer is notFound.
                string source = new[] {
                        Store(engine).PathOf(sha),
                        Path.Combine(
                            engine.Store.ContentRoot,
                            sha[..2],
                            sha.Substring(2, 2),
                            sha),
                    }.FirstOrDefault(File.Exists)
                    ?? throw new BindQueryException("notFound");

                // The requested name is passed through SafeName before any part of it is used in a
                // path.
                string name = ExportViews.SafeName(request.Name);
                string ext = Path.GetExtension(name);
                // Content saved without an extension is sniffed for the PDF header, so a nameless
                // PDF still opens; other extensionless content falls through to notViewable.
                if (ext.Length == 0 && IsPdf(source)) {
                    ext = ".pdf";
                }
                // Only extensions on the fixed list reach the viewer; the set ignores case, so
                // ".PDF" passes too.
                if (!OpenExtensions.Contains(ext)) {
                    throw new BindQueryException("notViewable");
                }

                string stem = Path.GetFileNameWithoutExtension(name);
                // The copy goes to a temp folder keyed by the first 16 hex characters of the hash,
                // so different content rarely collides. The stem is cut to at most 100 characters
                // to keep the path short; a 150-character stem keeps its first 100.
                string dest = Path.Combine(
                    Path.GetTempPath(),
                    "Lornetec Bind",
                    sha[..16],
                    stem[..Math.Min(stem.Length, 100)] + ext);
                // GetDirectoryName cannot be null here, because dest is always a combined path
                // under the temp folder.
                Directory.CreateDirectory(Path.GetDirectoryName(dest)!);
                try {
                    // overwrite: true refreshes an earlier copy; if the copy fails and no file is
                    // there, the IOException propagates.
                    File.Copy(source, dest, overwrite: true);
                } catch (IOException)
                    when (File.Exists(dest)) {
                    // An earlier open of this content may still hold
                    // the file. Its bytes are identical.
                }
                // The handler returns null; opening the file is its only effect.
                engine.Options.Outputs.View(dest);
                return null;
            });

        router.HandleInMatter<PackOptionsDto, PackPreviewDto>(
            "matter.packPreview", (session, options, _, _) =>
                ExportViews.PackPreview(ViewHandlers.Read(
                    session,
                    ops,
                    out _), options));

        // Commit of a pack; unlike the preview it can refuse and can start a job.
        router.HandleInMatter<PackOptionsDto, FinaliseCommitDto>(
            "matter.pack", (session, options, _, _) => Pack(
                engine, (MatterSession)session, ops, options));
    }

    /// <summary>
    /// Pack's commit: a read-only or unsaved matter, a destination over
    /// the matter's own file, or a blocked pack preview is a refusal;
    /// otherwise one running job is started and the answer is its token.
    /// </summary>
    private static FinaliseCommitDto Pack(
        BindEngine engine,
        MatterSession session,
        Func<IMatterSession, OperationEngine> ops,
        PackOptionsDto options) {
        // Refusals come in a set order: the sandbox guards, then a destination over the matter
        // file itself, then the pack preview's own block; only the first that applies is reported.
        RefusalDto? sandbox = FinaliseSandbox(session);
        if (sandbox is not null) {
            return new FinaliseCommitRefusedDto {
                Refused = [sandbox],
            };
        }
        // Both paths are made absolute and compared without regard to case, so a relative or
        // differently cased path to the open matter file is still refused. An unsaved matter has
        // no location, but it was already refused by the sandbox guard above.
        if (options.Destination is PackOptionsDestinationFileDto file
            && session.Location is not null
            && string.Equals(
                Path.GetFullPath(file.Path),
                Path.GetFullPath(session.Location),
                StringComparison.OrdinalIgnoreCase)) {
            return new FinaliseCommitRefusedDto {
                Refused = [new RefusalDto {
                    ReasonKey = "packOverMatter",
                }],
            };
        }

        ViewMatter view = ViewHandlers.Read(
            session,
            ops,
            out _);
        // The pack preview is rebuilt from a fresh view, so the commit refuses on the matter as it
        // stands now, not as it was when the preview was shown.
        PackPreviewBlockedDto? blocked =
            ExportViews.PackPreview(view, options).Blocked;
        if (blocked is not null) {
            return new FinaliseCommitRefusedDto {
                Refused = [new RefusalDto {
                    // Only the audience parameter is carried over from the block into the refusal.
                    ReasonKey = blocked.ReasonKey,
                    Params = new Dictionary<string, object?>(
                        StringComparer.Ordinal) {
                        ["audience"] = blocked.Params.Audience,
                    },
                }],
            };
        }

        // The job id is taken before the inputs are built, because both the inputs and the
        // running-job entry carry it.
        string jobId = engine.NextJobId();
        // The retry delegate re-runs the whole commit, guards included, and turns its answer back
        // into a job id; a refusal surfaces as a BindQueryException carrying the first reason and
        // its parameters, and any other answer is an InvalidOperationException.
        PackInputs request = new(
            jobId,
            options,
            view.Name,
            view.AudienceName(options.AudienceId),
            () => Pack(
                engine,
                session,
                ops,
                options) switch {
                FinaliseCommitJobIdDto started => started.JobId,
                FinaliseCommitRefusedDto { Refused: [var first, ..] } =>
                    throw new BindQueryException(
                        first.ReasonKey, first.Params),
                var other => throw new InvalidOperationException(
                    $"matter.pack answered {other}"),
            });
        // The pack job is started without a summary row and without a retry callback of its own;
        // the callable retry lives inside the request.
        engine.RunningJobs.Start(
            session,
            jobId,
            null,
            ct => PackJob.RunAsync(
                engine,
                session,
                ops,
                request,
                ct),
            null);
        // The answer is only the token; progress and the outcome come through the running job.
        return new FinaliseCommitJobIdDto {
            JobId = jobId,
        };
    }

    /// <summary>
    /// The export run query: every guard first, every named refusal,
    /// then one running job whose answer is the token. A retry passes
    /// the plan it accepted, so the run re-checks against it.
    /// </summary>
    private static ExportRunResultDto Run(
        BindEngine engine,
        MatterSession session,
        Func<IMatterSession, OperationEngine> ops,
        ExportRequestDto request,
        ExportPlan? accepted) {
        // Run's guards in order: read-only, the preview's block, a missing required reason,
        // unacknowledged warnings, an unavailable output kind, then existing destination files.
        // Each returns a single refusal, so later checks are never reached once one fails.
        RefusalDto? readOnly = ReadOnlyRefusal(session);
        if (readOnly is not null) {
            return new ExportRunResultRefusedDto {
                Refused = [readOnly],
            };
        }

        ViewMatter view = ViewHandlers.Read(session, ops, out _);
        ViewBundle bundle = Bundle(view, request);
        // A retry reuses the accepted plan's date, so file names and records stay dated as
        // accepted even if the local day has rolled over since.
        string today = accepted?.Date ?? Today(engine);
        // A retry also reuses the accepted sizes; otherwise sizes are measured from the kept
        // record for the audience this request resolves to.
        ExportViews.ExportSizes sizes = accepted?.Sizes
            ?? Sizes(
                engine,
                session,
                bundle,
                request,
                LoadKept(
                    engine, session, view, bundle, request,
                    ExportViews.AudienceOf(view, bundle, request)
                        .AudienceId));
        ExportPreviewDto preview = ExportViews.Preview(
            view,
            bundle,
            request,
            today,
            null,
            engine.Options.Outputs,
            sizes,
            false);
        // The same RunBlock as the preview, so a run refuses on exactly what the preview showed as
        // blocked.
        ExportPreviewBlockedDto? block =
            RunBlock(engine, view, bundle, request, preview);
        if (block is not null) {
            return new ExportRunResultRefusedDto {
                Refused = [BlockRefusal(block)],
            };
        }
        // A whitespace-only reason counts as missing when the preview raised ReasonRequired.
        if (preview.Warnings.Any(
                w => w.Key == ExportPreviewWarningKey.ReasonRequired)
            && string.IsNullOrWhiteSpace(request.Reason)) {
            return new ExportRunResultRefusedDto {
                Refused = [new RefusalDto {
                    ReasonKey = "reasonRequired",
                }],
            };
        }

        // Issues are compared by FinaliseHandlers.WarningKey, not by object identity. With 3
        // expected issues of which 2 keys were acknowledged, the count is 1 and the run refuses;
        // acknowledged keys that match nothing expected are ignored.
        IReadOnlyList<ValidationIssueDto> expected = ExpectedIssues(
            engine, view, bundle, request, preview.Audience.Id);
        HashSet<string> acknowledged =
            (request.Acknowledged ?? Array.Empty<ValidationIssueDto>())
                .Select(FinaliseHandlers.WarningKey)
                .ToHashSet(StringComparer.Ordinal);
        int unacknowledged = expected.Count(
            w => !acknowledged.Contains(FinaliseHandlers.WarningKey(w)));
        if (unacknowledged > 0) {
            return new ExportRunResultRefusedDto {
                Refused = [new RefusalDto {
                    ReasonKey = "warningsUnacknowledged",
                    Params = new Dictionary<string, object?>(
                        StringComparer.Ordinal) {
                        ["count"] = unacknowledged,
                    },
                }],
            };
        }

        // A fresh plan records the planned files together with the applied-operations set and a
        // contents string. That string has one line per entry, document@version=hash, in entry
        // order, so reordering entries or a new version changes it.
        ExportPlan plan = accepted
            ?? Plan(view, bundle, request, today, preview.Audience.Id, sizes);
        // The kept record is looked up again for the plan's audience, which on a retry is the
        // accepted one.
        GenerateResultDto? kept = LoadKept(
            engine, session, view, bundle, request, plan.AudienceId);
        // The first planned file whose kind the available outputs cannot carry refuses the run.
        // Manifest and audit files never refuse; a verification file refuses only for a final with
        // no kept record; every other kind is mapped by name to an output kind and checked against
        // the set.
        if (Unavailable(
                plan.Files,
                request,
                kept,
                AvailableKinds(view, bundle, request, kept))
            is { } missing) {
            return new ExportRunResultRefusedDto {
                Refused = [new RefusalDto {
                    ReasonKey = "outputUnavailable",
                    Params = new Dictionary<string, object?>(
                        StringComparer.Ordinal) {
                        ["kind"] = Name(missing),
                    },
                }],
            };
        }

        // Existing files at the destination are only a refusal when overwrite was not explicitly
        // true; null counts as not allowed.
        if (request.Overwrite != true) {
            // The files parameter is taken as the preview warning stored it.
            ExportPreviewWarningDto? exists = preview.Warnings
                .FirstOrDefault(w =>
                    w.Key == ExportPreviewWarningKey.DestinationExists);
            if (exists is not null) {
                return new ExportRunResultRefusedDto {
                    Refused = [new RefusalDto {
                        ReasonKey = "destinationExists",
                        Params = new Dictionary<string, object?>(
                            StringComparer.Ordinal) {
                            ["files"] = exists.Params["files"],
                        },
                    }],
                };
            }
        }

        string jobId = engine.NextJobId();
        // The generate options are a task that may still be loading; the job receives it and can
        // wait on it.
        Task<GenerateOptions>? generate = engine.Options.Generate;
        ExportSource? source = null;
        try {
            // A source is resolved up front only on a first run whose generate options are already
            // loaded. A retry, or a run whose options are not ready, leaves it null, and the job
            // resolves it late through the callback below.
            if (accepted is null
                && generate is { IsCompletedSuccessfully: true }) {
                source = Source(generate.Result, late: false);
            }
        } catch (GenerateException) {
            // The job asks for its source again once it runs.
        }

        // The chosen recipients feed both the job inputs and, by name, the audit report.
        List<RecipientDto> recipients =
            ExportViews.Chosen(view, bundle, request);
        // Final exports carry no draft round and no matter record; draft exports carry both.
        ExportInputs inputs = new(
            jobId,
            request,
            bundle.Id,
            plan.Files,
            plan.AudienceId,
            DestinationName(request.Destination),
            recipients,
            RecordInputs(
                jobId,
                request,
                plan.AudienceId,
                request.FinalNumber is not null
                    ? null
                    : ExportViews.DraftRound(view, bundle)),
            request.FinalNumber is null
                ? MatterRecordInputs(view, bundle, plan.AudienceId)
                : null,
            source,
            options => Source(options, late: true),
            () => Run(engine, session, ops, request, plan) switch {
                ExportRunResultJobIdDto started => started.JobId,
                ExportRunResultRefusedDto { Refused: [var first, ..] } =>
                    throw new BindQueryException(
                        first.ReasonKey, first.Params),
                var other => throw new InvalidOperationException(
                    $"export.run answered {other}"),
            }) {
            // The audit report lists the expected issues that were just checked as acknowledged,
            // and every one of them is also recorded as acknowledged on the inputs.
            AuditReport = request.IncludeAudit
                ? PolicyOutputs.AuditReport(
                    view,
                    bundle,
                    request,
                    plan.AudienceId,
                    [.. recipients.Select(r => r.Name)],
                    DestinationName(request.Destination),
                    today,
                    expected)
                : null,
            Acknowledged = expected,
            Subject = ExportViews.Title(view, bundle, request),
        };

        // The job row label always names the destination, and names the final number only for a
        // final export.
        Dictionary<string, object?> label = new(StringComparer.Ordinal) {
            ["destination"] = inputs.Destination,
        };
        if (request.FinalNumber is { } number) {
            label["number"] = number;
        }
        // The row starts in the Preparing phase with nothing done out of the planned file count;
        // the immediate answer below repeats the same progress.
        JobSummaryDto row = BackgroundJobs.Row(
                jobId, JobKind.Export, label, null, bundle.Id, null)
            with {
                Progress = new JobSummaryProgressDto {
                    Phase = ExportPhase.Preparing,
                    Done = 0,
                    Total = plan.Files.Count,
                },
            };
        // inputs.Retry is handed to the running jobs, so a retry goes back through Run with the
        // accepted plan.
        engine.RunningJobs.Start(
            session,
            jobId,
            row,
            ct => ExportJob.RunAsync(
                engine, session, ops, inputs, generate, ct),
            inputs.Retry);
        return new ExportRunResultJobIdDto {
            JobId = jobId,
            Progress = new ExportProgressDto {
                Phase = ExportPhase.Preparing,
                Done = 0,
                Total = plan.Files.Count,
            },
        };

        // The export's source: a kept generate record, a final's own
        // outputs, or a fresh generate. Late, the matter is checked
        // again against the accepted plan first.
        ExportSource Source(GenerateOptions options, bool late) {
            // Every source lookup reads the matter afresh and looks the bundle up again by the
            // request's id.
            ViewMatter current = ViewHandlers.Read(session, ops, out _);
            ViewBundle currentBundle = current.Bundle(request.BundleId);
            // When the source is resolved late, the export is previewed and planned again against
            // the current matter, using the accepted date and sizes. If the preview is null or
            // blocked, or the new plan would not write the same thing, the job fails with
            // MatterChanged instead of writing a changed matter.
            if (late) {
                ExportPreviewDto? again = ExportViews.Preview(
                    current,
                    currentBundle,
                    request,
                    today,
                    null,
                    engine.Options.Outputs,
                    plan.Sizes,
                    false);
                if (again is null
                    || again.Blocked is not null
                    || !Plan(
                            current,
                            currentBundle,
                            request,
                            today,
                            again.Audience.Id,
                            plan.Sizes)
                        .SameWrite(plan)) {
                    throw new ExportException(
                        JobErrorKey.MatterChanged,
                        "the matter changed what the export would write since it was accepted");
                }
            }
            // The kept record is preferred. Its flag is, for a final, whether its verification
            // status is anything but the default, and otherwise whether FieldTerms accepts it
            // against the acknowledged issues.
            GenerateResultDto? generated = LoadKept(
                engine, session, current, currentBundle, request,
                plan.AudienceId);
            if (generated is not null) {
                return new ExportSource.Verified(
                    generated.Sha256,
                    generated.Manifest,
                    ExportViews.FinalOf(currentBundle, request) is not null
                        ? generated.Verification.Status != default
                        : FieldTerms.Exportable(generated, expected)) {
                    Tables = PolicyOutputs.Singles(
                        generated.Manifest.Outputs
                            .Select(o => (o.Kind, o.Sha256))),
                };
            }
            // Without a kept record, a final's own outputs are used: the PDF hash, or an empty
            // string if it holds none, with no manifest.
            Final? finalRound = ExportViews.FinalOf(currentBundle, request);
            if (finalRound is not null) {
                return new ExportSource.Verified(
                    finalRound.Outputs
                        .FirstOrDefault(o => o.Kind == OutputKind.Pdf)
                        ?.Sha256 ?? "",
                    null,
                    true) {
                    Tables = PolicyOutputs.Singles(
                        finalRound.Outputs.Select(o => (o.Kind, o.Sha256))),
                };
            }
            // With neither, a fresh generate is prepared for the plan's audience, with a renumber
            // step and a callback that plans the files again once pages are measured.
            return new ExportSource.Generate(
                GenerateJob.Prepare(
                    current,
                    options,
                    currentBundle.Id,
                    plan.AudienceId,
                    GenerateHandlers.Validation(engine)),
                GenerateHandlers.Renumber(
                    engine,
                    session,
                    ops,
                    options,
                    currentBundle.Id,
                    plan.AudienceId),
                measured => session
                    .RunAsync<IReadOnlyList<ExportViews.ExportFile>>(
                        token => {
                            // The callback rereads the matter and applies the measured page counts
                            // to this bundle before planning, so file page ranges follow the real
                            // pages. It runs on the session without cancellation.
                            ViewMatter renumbered = ViewHandlers
                                .Read(session, ops, out _)
                                .Renumbered(currentBundle.Id, measured);
                            ViewBundle renumberedBundle =
                                renumbered.Bundle(currentBundle.Id);
                            return ExportViews.Plan(
                                renumbered,
                                renumberedBundle,
                                request,
                                ExportViews.NumberingOf(
                                    renumbered, renumberedBundle, request),
                                today,
                                plan.Sizes);
                        },
                        CancellationToken.None));
        }
    }

    /// <summary>
    /// What an export would write — compared again before a late
    /// generate, so a changed matter can't slip into an accepted run.
    /// </summary>
    private static ExportPlan Plan(
        ViewMatter view,
        ViewBundle bundle,
        ExportRequestDto request,
        string today,
        string audienceId,
        ExportViews.ExportSizes sizes)
        => new(
            today,
            audienceId,
            ExportViews.Plan(
                view,
                bundle,
                request,
                ExportViews.NumberingOf(view, bundle, request),
                today,
                sizes),
            GenerateJob.AppliedSet(view),
            Contents(view, bundle),
            sizes);

    /// <summary>The first planned file kind the outputs can't carry.</summary>
    private static ExportFileKind? Unavailable(
        IReadOnlyList<ExportViews.ExportFile> files,
        ExportRequestDto request,
        GenerateResultDto? kept,
        IReadOnlySet<OutputKind> available)
        => files
            .Select(f => f.Dto.Kind)
            .Where(kind => kind switch {
                ExportFileKind.Manifest or ExportFileKind.Audit => false,
                ExportFileKind.Verification =>
                    request.FinalNumber is not null && kept is null,
                _ => !available.Contains(
                    ViewJson.Enum<OutputKind>(Name(kind))),
            })
            .Cast<ExportFileKind?>()
            .FirstOrDefault();

    /// <summary>
    /// The output kinds besides the PDF: the final's, else the kept
    /// record's, else the policy's.
    /// </summary>
    private static IReadOnlySet<OutputKind> AvailableKinds(
        ViewMatter view,
        ViewBundle bundle,
        ExportRequestDto request,
        GenerateResultDto? kept) {
        // A final's outputs win over the kept record, and the kept record wins over the policy's
        // kinds. PDF is dropped from whichever set is used.
        Final? finalRound = ExportViews.FinalOf(bundle, request);
        IEnumerable<OutputKind> kinds = finalRound is not null
            ? finalRound.Outputs.Select(o => o.Kind)
            : kept is not null
                ? kept.Manifest.Outputs.Select(o => o.Kind)
                : PolicyOutputs.KindsOf(view, bundle);
        return kinds.Where(k => k != OutputKind.Pdf).ToHashSet();
    }

    /// <summary>Every entry's document, version and content hash.</summary>
    private static string Contents(ViewMatter view, ViewBundle bundle)
        => string.Join(
            '\n',
            bundle.Entries
                .Select(e => (e.DocumentId, Version: view.VersionOf(e)))
                .Select(x =>
                    $"{x.DocumentId}@{x.Version}="
                    + view.Doc(x.DocumentId)?.Versions
                        .FirstOrDefault(v => v.Version == x.Version)
                        ?.Sha256));

    /// <summary>
    /// Compares two planned file lists position by position on name and first and last page; the
    /// same files in a different order, or a different count, count as different.
    /// </summary>
    private static bool SameFiles(
        IReadOnlyList<ExportViews.ExportFile> a,
        IReadOnlyList<ExportViews.ExportFile> b)
        => a.Count == b.Count
            && a.Zip(b).All(p =>
                p.First.Dto.Name == p.Second.Dto.Name
                && p.First.FirstPage == p.Second.FirstPage
                && p.First.LastPage == p.Second.LastPage);

    /// <summary>
    /// The only guard Run applies before building the view; unsaved matters can still be exported.
    /// </summary>
    private static RefusalDto? ReadOnlyRefusal(MatterSession session)
        => session.ReadOnly
            ? new RefusalDto { ReasonKey = "readOnlyMatter" }
            : null;

    /// <summary>
    /// The guards, named. Order is the contract's: read-only session,
    /// then a matter that was never saved.
    /// </summary>
    private static RefusalDto? FinaliseSandbox(MatterSession session) {
        // The read-only check comes first, so a read-only unsaved matter reports readOnlyMatter.
        if (session.ReadOnly) {
            return new RefusalDto { ReasonKey = "readOnlyMatter" };
        }
        return session.Location is null
            ? new RefusalDto { ReasonKey = "matterNotSaved" }
            : null;
    }

    /// <summary>
    /// The bundle the request names, refusing a final round that
    /// doesn't exist — unless <paramref name="next"/> lets the next
    /// round through.
    /// </summary>
    private static ViewBundle Bundle(
        ViewMatter view,
        ExportRequestDto request,
        bool next = false) {
        // An unknown bundle id is left to view.Bundle; here the only refusal is a final number
        // with no matching final.
        ViewBundle bundle = view.Bundle(request.BundleId);
        if (request.FinalNumber is not null
            && ExportViews.FinalOf(bundle, request) is null
            && !(next && ExportViews.IsNext(bundle, request))) {
            throw new BindQueryException("notFound");
        }
        return bundle;
    }

    /// <summary>
    /// Export rows are dated today's local day, by the engine's clock.
    /// </summary>
    private static string Today(BindEngine engine) {
        // The engine's clock is converted to the machine's local time before the date is taken, so
        // near midnight the date can differ from the UTC date. Invariant culture keeps the format
        // fixed at four-digit year, month and day.
        return engine.Clock.UtcNow.ToLocalTime().ToString(
            "yyyy-MM-dd", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// The latest generate record that still stands for the request:
    /// for a final, one whose PDF the final holds; otherwise one that
    /// matches the view and the audience.
    /// </summary>
    private static GenerateResultDto? LoadKept(
        BindEngine engine,
        MatterSession session,
        ViewMatter view,
        ViewBundle bundle,
        ExportRequestDto request,
        string audienceId) {
        // Only the latest generate record for the bundle is considered; if it no longer applies,
        // older records are not searched.
        GenerateRecord? latest =
            GenerateRecords.Latest(session, bundle.Id);
        if (latest is null) {
            return null;
        }
        Final? finalRound = ExportViews.FinalOf(bundle, request);
        if (finalRound is not null) {
            // For a final, the latest record stands only when its PDF hash is one of the final's
            // PDF outputs.
            return finalRound.Outputs.Any(o =>
                    o.Kind == OutputKind.Pdf && o.Sha256 == latest.Result.Sha256)
                ? latest.Result
                : null;
        }
        // For a draft, the record must match the current view and bundle and have been made for
        // this audience.
        return GenerateRecords.Matches(latest, view, bundle)
            && latest.Result.Manifest.Audience.Id == audienceId
                ? latest.Result
                : null;
    }

    /// <summary>
    /// Gathers every content hash the matter points to: each library version and its unlocked copy,
    /// each final round's outputs, and each record's files. content.open only serves hashes in this
    /// set.
    /// </summary>
    private static IReadOnlySet<string> ContentPaths(ViewMatter view) {
        HashSet<string> shas = [];
        foreach (string doc in view.Library
                     .SelectMany(d => d.Versions
                         .SelectMany(v => v.Unlocked is null
                             ? new[] { v.Sha256 }
                             : [v.Sha256, v.Unlocked.Sha256]))) {
            shas.Add(doc);
        }
        foreach (string bundle in view.Bundles
                     .SelectMany(b => b.Finals
                         .SelectMany(f => f.Outputs)
                         .Select(o => o.Sha256))) {
            shas.Add(bundle);
        }
        foreach (string record in view.Records
                     .SelectMany(r => r.Files)
                     .Select(f => f.Sha256)) {
            shas.Add(record);
        }
        return shas;
    }

    /// <summary>
    /// A cheap magic check for content saved without an extension.
    /// </summary>
    private static bool IsPdf(string path) {
        // A file shorter than five bytes reads fewer bytes without throwing and is not a PDF.
        Span<byte> magic = stackalloc byte[5];
        using FileStream stream = File.OpenRead(path);
        return stream.ReadAtLeast(magic, magic.Length, false)
                == magic.Length
            && magic.SequenceEqual("%PDF-"u8);
    }

    /// <summary>
    /// The artefact store: generate's own root once its options are
    /// ready, else the engine store's root.
    /// </summary>
    private static ArtefactStore Store(BindEngine engine) {
        // Only a task that finished successfully supplies its root; a pending or failed load falls
        // back to the engine store's root.
        Task<GenerateOptions>? options = engine.Options.Generate;
        return new ArtefactStore(
            options is { IsCompletedSuccessfully: true } completed
                ? completed.Result.Root
                : engine.Store.Root);
    }

    /// <summary>
    /// Per-page and total sizes from the round's own PDF — the final's
    /// or the kept record's — or, failing that, the latest record's
    /// per-page size alone; the estimate without any bytes.
    /// </summary>
    private static ExportViews.ExportSizes Sizes(
        BindEngine engine,
        MatterSession session,
        ViewBundle bundle,
        ExportRequestDto request,
        GenerateResultDto? kept) {
        // Bytes come from the final's PDF for a final and from the kept record otherwise; only
        // these count as exact, with a known total.
        ArtefactStore store = Store(engine);
        Final? finalRound = ExportViews.FinalOf(bundle, request);
        long? finalBytes;
        int pages;
        if (finalRound is not null) {
            finalBytes = OutputBytes(
                    finalRound.Outputs
                        .FirstOrDefault(o => o.Kind == OutputKind.Pdf)
                        ?.Sha256);
            pages = finalRound.PageCount;
        } else {
            finalBytes = OutputBytes(kept?.Sha256);
            pages = kept?.Pages ?? 0;
        }
        bool exact = finalBytes is not null;
        // When neither is on disk, the latest record for the bundle, even if it no longer matches,
        // still gives a per-page size, but no total.
        if (!exact) {
            GenerateResultDto? record =
                GenerateRecords.Latest(session, bundle.Id)
                    ?.Result;
            if (record is not null) {
                finalBytes = OutputBytes(record.Sha256);
                pages = record.Pages;
            }
        }
        // Per-page size is bytes over pages, at least 1. For 1,000,000 bytes over 40 pages it is
        // 25,000; for 30 bytes over 40 pages integer division gives 0, raised to 1. Without bytes,
        // or with no pages, the fixed estimate is used.
        return finalBytes is { } finalSize && pages > 0
            ? new ExportViews.ExportSizes(
                Math.Max(1, finalSize / pages),
                exact ? finalSize : null)
            : ExportViews.ExportSizes.Estimate;

        long? OutputBytes(string? sha) {
            // An invalid or null hash yields no size, as does a valid hash whose file is missing
            // from the store.
            if (!Sha256Hex.IsValid(sha)) {
                return null;
            }
            FileInfo file = new(store.PathOf(sha!));
            return file.Exists ? file.Length : null;
        }
    }

    /// <summary>
    /// The issues the matter expects an export to carry — none for a
    /// final round.
    /// </summary>
    private static IReadOnlyList<ValidationIssueDto>
        ExpectedIssues(
            BindEngine engine,
            ViewMatter view,
            ViewBundle bundle,
            ExportRequestDto request,
            string audience) {
        // A final export expects no issues, so it never asks for acknowledgement.
        if (request.FinalNumber is not null) {
            return Array.Empty<ValidationIssueDto>();
        }
        // The issues are the warnings FieldTerms finds for this audience, using the settings' find
        // patterns and the matter's text.
        return FieldTerms.ForAudience(
            view,
            bundle,
            audience,
            engine.Settings.FindPatterns(), FinaliseHandlers.TextOf(engine, view)).Warnings;
    }

    /// <summary>
    /// What the run would refuse on: the preview's own block, an audit
    /// for an audience other than our side, or a term in the pack's
    /// text.
    /// </summary>
    private static ExportPreviewBlockedDto? RunBlock(
        BindEngine engine,
        ViewMatter view,
        ViewBundle bundle,
        ExportRequestDto request,
        ExportPreviewDto preview) {
        // Block order: the preview's own block first, then an audit for an audience other than our
        // side, then a term in the pack's text.
        if (preview.Blocked is not null) {
            return preview.Blocked;
        }
        if (request.IncludeAudit && preview.Audience.Id != view.OurSide) {
            return new ExportPreviewBlockedAuditOurSideOnlyDto {
                Params = new ExportPreviewBlockedParamsDto2 {
                    Audience = preview.Audience.Name,
                },
            };
        }
        return PackTextBlocked(
            engine, view, bundle, request, preview.Audience.Id);
    }

    /// <summary>
    /// A term written for the audience that would show in the file
    /// names (per-document output) or the manifest.
    /// </summary>
    private static ExportPreviewBlockedTermInPackTextDto?
        PackTextBlocked(
            BindEngine engine,
            ViewMatter view,
            ViewBundle bundle,
            ExportRequestDto request,
            string audience) {
        // Every form other than single and volumes counts as per-document; those forms produce
        // file names from the pattern.
        bool perDocument =
            request.Form is not (ExportFormSingle or ExportFormVolumes);
        // With no per-document names and no manifest there is no pack text to check.
        if (!perDocument && !request.IncludeManifest) {
            return null;
        }
        // A null query means there are no terms written for this audience.
        CompiledQuery? query =
            FieldTerms.WrittenFor(
                view,
                bundle,
                audience,
                engine.Settings.FindPatterns(), FinaliseHandlers.TextOf(engine, view));
        if (query is null) {
            return null;
        }
        RulePack pack = view.PackOf(bundle);
        // Candidates are checked in order: the file name pattern first, then the manifest's pack
        // name, audience name and redaction set names. The first candidate with any hit decides,
        // and its first hit is the term reported.
        List<(string Where, string Text)> candidates = [];
        if (perDocument) {
            candidates.Add(("fileNamePattern", ExportViews.FileNamePattern(
                view, bundle, ExportViews.FinalOf(bundle, request))));
        }
        if (request.IncludeManifest) {
            candidates.AddRange(
                new[] { pack.Name, view.AudienceName(audience), }
                    .Concat(view.RedactionSets.Select(
                        view.SetName))
                    .Select(t => ("manifest", t)));
        }
        (string Where, IReadOnlyList<string> Hits) blocked =
            candidates
                .Select(t => (t.Where,
                    Hits: FieldTerms.PackHits(t.Text, query)))
                .FirstOrDefault(
                    x => x.Hits.Count > 0);
        // When nothing hit, FirstOrDefault gives a default tuple whose Hits is null, which fails
        // the list pattern, so no block is returned.
        return blocked.Hits is [var term, ..]
            ? new ExportPreviewBlockedTermInPackTextDto {
                Params = new ExportPreviewBlockedParamsDto5 {
                    Term = FieldTerms.TermOf(term),
                    Where = blocked.Where == "manifest"
                        ? ExportPreviewBlockedParamsDto5Where.Manifest
                        : ExportPreviewBlockedParamsDto5Where.FileNamePattern,
                },
            }
            : null;
    }

    /// <summary>
    /// Maps a block onto the run refusal the same decision gets.
    /// </summary>
    private static RefusalDto BlockRefusal(
        ExportPreviewBlockedDto block)
    {
        switch (block) {
            // A guard with no recipient ids is reported as applying to the whole bundle.
            case ExportPreviewBlockedAudienceGuardDto guard:
                // Numbers go out as doubles.
                return new RefusalDto {
                    ReasonKey =
                        guard.RecipientIds.Count == 0
                        ? "audienceGuardBundle"
                        : "audienceGuard",
                    Params = new Dictionary<string, object?>(
                        StringComparer.Ordinal) {
                        ["recipient"] = guard.Params.Recipient,
                        ["audience"] = guard.Params.Audience,
                        ["bundleAudience"] =
                            guard.Params.BundleAudience,
                        ["marks"] = (double)guard.Params.Marks,
                    },
                };
            // The recipient is added only when the block names one.
            case ExportPreviewBlockedPendingForAudienceDto pending:
                Dictionary<string, object?> pendingParams =
                    new(StringComparer.Ordinal) {
                        ["audience"] =
                            pending.Params.Audience,
                        ["count"] = (double)pending.Params.Count,
                        ["documents"] =
                            (double)pending.Params.Documents,
                    };
                if (pending.Params.Recipient is { } recipient) {
                    pendingParams["recipient"] = recipient;
                }
                return new RefusalDto {
                    ReasonKey = "pendingForAudience",
                    Params = pendingParams,
                };
            // Recipients are joined into one comma-separated string of names.
            case
                ExportPreviewBlockedRecipientsNeedSeparateExportsDto
                recipients:
                return new RefusalDto {
                    ReasonKey =
                        "recipientsNeedSeparateExports",
                    Params =
                        new Dictionary<string, object?>(
                            StringComparer.Ordinal) {
                            ["recipients"] = string.Join(
                                ", ",
                                recipients.Params.Recipients
                                    .Select(r => r.Name)),
                        },
                };
            case
                ExportPreviewBlockedAuditOurSideOnlyDto audit:
                return new RefusalDto {
                    ReasonKey = "auditOurSideOnly",
                    Params = new Dictionary<string, object?>(
                        StringComparer.Ordinal) {
                        ["audience"] = audit.Params.Audience,
                    },
                };
            case
                ExportPreviewBlockedTermInPackTextDto packText:
                return new RefusalDto {
                    ReasonKey = "termInPackText",
                    Params = new Dictionary<string, object?>(
                        StringComparer.Ordinal) {
                        ["term"] = packText.Params.Term,
                        ["where"] =
                            packText.Params.Where
                            == ExportPreviewBlockedParamsDto5Where.Manifest
                            ? "manifest"
                            : "fileNamePattern",
                    },
                };
            // Any block type not listed here throws, so a new block type must be given its own
            // refusal mapping.
            default:
                throw new InvalidOperationException("unknown block "
                    + block.GetType().Name);
        }
    }

    /// <summary>
    /// The job-row label for an export destination: a short human
    /// string, never the wire object.
    /// </summary>
    internal static string DestinationName(
        ExportDestinationDto destination)
        => destination switch {
            ExportDestinationFileDto file => file.Folder,
            ExportDestinationDmsDto dms => dms.Folder.Length is 0
                || dms.Folder == dms.WorkspaceId
                || dms.Folder == dms.WorkspaceName
                ? $"{DmsName(dms.System)}: {dms.WorkspaceName}"
                : $"{DmsName(dms.System)}: {dms.WorkspaceName} "
                    + $"/ {dms.Folder}",
            ExportDestinationEmailDto => "an email draft",
            _ => "the system viewer",
        };

    /// <summary>The DMS names as people write them.</summary>
    private static string DmsName(DmsSystem system) => system switch {
        DmsSystem.Imanage => "iManage",
        DmsSystem.Netdocuments => "NetDocuments",
        DmsSystem.Sharepoint => "SharePoint",
        _ => Name(system),
    };

    /// <summary>
    /// The record inputs of an export: its id, audience, form,
    /// watermark and flags, the draft round when there is one, and the
    /// trimmed reason when given.
    /// </summary>
    private static Dictionary<string, object?> RecordInputs(
        string exportId,
        ExportRequestDto request,
        string audience,
        int? round) {
        // Flags are stored as the strings "true" and "false". A draft export always records the
        // draft watermark, whatever protection was requested.
        Dictionary<string, object?> inputs = new(StringComparer.Ordinal) {
            ["exportId"] = exportId,
            ["audience"] = audience,
            ["form"] = request.Form switch {
                ExportFormSingle => "single",
                ExportFormVolumes => "volumes",
                _ => "perDocument",
            },
            ["watermark"] = request.FinalNumber is null
                ? "draft"
                : request.Protection.Watermark switch {
                    WatermarkDraftDto => "draft",
                    WatermarkConfidentialDto => "confidential",
                    WatermarkCustomDto => "custom",
                    _ => "none",
                },
            ["permissions"] =
                ExportJob.Protects(request) ? "true" : "false",
            ["includeManifest"] =
                request.IncludeManifest ? "true" : "false",
            ["includeAudit"] = request.IncludeAudit ? "true" : "false",
        };
        // Run passes a round only for draft exports.
        if (round is { } number) {
            inputs["round"] = number;
        }
        // The reason is trimmed first, and a reason that trims to empty is left out.
        if (request.Reason?.Trim() is { Length: > 0 } reason) {
            inputs["reason"] = reason;
        }
        return inputs;
    }

    /// <summary>
    /// The matter record a draft export stores: the bundle's name and
    /// rule pack, the applied operations, the entries with their titles
    /// and versions, the documents' titles and content hashes, the
    /// numbering, the audience and its list, and the redaction sets
    /// that apply.
    /// </summary>
    private static MatterRecordInputs MatterRecordInputs(
        ViewMatter view,
        ViewBundle bundle,
        string audienceId) {
        // The numbering is taken once so the snapshot rows and the total page count come from the
        // same state.
        NumberingDto numbering = view.NumberingOf(bundle);
        RulePack pack = view.PackOf(bundle);
        // Each entry is stored with its resolved title and source version, so the record keeps
        // them even if the matter changes later.
        List<Entry> entries = [.. bundle.Entries.Select(e => e with {
            Title = view.EntryTitle(e),
            SourceVersion = view.VersionOf(e),
        })];
        // Titles and hashes are de-duplicated by document, and by document@version, before
        // becoming dictionaries, so a document used by several entries does not throw on a
        // duplicate key. Entries whose version has no hash are dropped from the hashes.
        return new MatterRecordInputs {
            BundleName = bundle.Name,
            RulePackId = pack.Id,
            RulePackVersion = pack.Version,
            AppliedOperationIds = [
                .. view.Ops.Where(o => view.State(o) == OperationState.Applied)
                    .Select(o => o.Id),
            ],
            Entries = entries,
            DocumentTitles = entries.Select(e => view.Doc(e.DocumentId))
                .OfType<LibraryDocument>()
                .DistinctBy(d => d.Id)
                .ToDictionary(d => d.Id, d => d.Title),
            ContentHashes = entries
                .Select(e =>
                    ( Doc: e.DocumentId + "@" + e.SourceVersion,
                        Sha256: view.Doc(e.DocumentId)?.Versions
                            .FirstOrDefault(v =>
                                v.Version == e.SourceVersion)
                            ?.Sha256 ))
                .Where(x => x.Sha256 is not null)
                .DistinctBy(x => x.Doc)
                .ToDictionary(x => x.Doc, x => x.Sha256!),
            NumberingSnapshot = [
                .. numbering.Rows.Select(row => new NumberingSnapshotRow {
                    EntryId = row.EntryId,
                    Label = row.Label,
                    PageCount = row.PageCount,
                }),
            ],
            PageCount = numbering.TotalPages,
            AudienceId = audienceId,
            AudienceList = view.AudienceList.Id
            + "@"
            + view.AudienceList.Version,
            RedactionSetIds = [
                .. view.RedactionSets
                    .Where(s => view.AppliesSet(audienceId, s.Id))
                    .Select(s => s.Id),
            ],
        };
    }

    /// <summary>
    /// An accepted export: its date, audience, planned files, applied
    /// set, contents and sizes.
    /// </summary>
    private sealed record ExportPlan(
        string Date,
        string AudienceId,
        IReadOnlyList<ExportViews.ExportFile> Files,
        string AppliedSet,
        string Contents,
        ExportViews.ExportSizes Sizes) {
        /// <summary>Whether both plans would write the same files.</summary>
        public bool SameWrite(ExportPlan other)
            => AudienceId == other.AudienceId
                && SameFiles(Files, other.Files)
                && AppliedSet == other.AppliedSet
                && Contents == other.Contents;
    }
}
