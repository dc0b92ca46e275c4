/*
 * Serves the "document.clean" query. It runs the MIP prologue on the requested artefact and
 * returns a refused report if the prologue blocks. Otherwise it resolves the chosen profile into a
 * policy and runs the engine's Clean on a pool thread against the source file. The cleaned output
 * is buffered into a temp file, registered as a Cleaned artefact derived from the request handle,
 * and journaled. Any exception turns into a refused report with an EngineError issue plus a failed
 * journal entry. Telemetry is sent after every path with the elapsed time and a success flag
 * derived from the response's issues.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Autofac;
using Autofac.Features.OwnedInstances;
using Lornetec.Sweeper.UI.Shell.Platform;
using Lornetec.Sweeper.UI.Shell.Telemetry;
using Lornetec.Metadata.WebHost;
using Lornetec.Sweeper.Engine;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;
using Lornetec.Sweeper.Types.Extensions;
using Lornetec.Sweeper.Types.Storage;
using Profile = Lornetec.Sweeper.Types.Storage.Profile;
using Lornetec.Sweeper.Types.Transport;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;
using Lornetec.WebFrame.Abstractions.Queries;
using log4net;

namespace Lornetec.Sweeper.UI.Shell.Metadata;

internal sealed class MetadataCleanHandler(ArtefactRegistry artefactRegistry, IProfileStore profileStore, IShellTelemetrySink telemetry, SessionActivityJournal journal, IMipPrologue mipPrologue)
    : QueryHandler<MetadataCleanRequest, CleanResponse>("document.clean")
{
    private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod()!.DeclaringType!);

    /// <summary>
    /// Creates a new owned engine from the shell container each time it is called, and throws if
    /// the container has not been set. The caller disposes the Owned wrapper, which releases the
    /// engine's Autofac lifetime scope.
    /// </summary>
    private static Owned<ISweeperEngine> ResolveEngine()
    {
        return (ShellServices.Container
            ?? throw new InvalidOperationException("Shell container not initialized; cannot resolve ISweeperEngine."))
            .Resolve<Owned<ISweeperEngine>>();
    }

    /// <summary>
    /// A single issue of type Issue.Failure marks the whole clean as Failed. Other issues, and an
    /// empty list, give Success.
    /// </summary>
    internal static EActivityStatus CleanStatus(CleaningReport report) =>
        report.Issues.Any(item => item.Issue is Issue.Failure)
            ? EActivityStatus.Failed
            : EActivityStatus.Success;

    /// <summary>
    /// Only the first failure issue is used. Load and engine failures give their own message, the
    /// two password cases give fixed text, and other failures fall back to ToString. With no
    /// failure, the null-conditional yields null, so the reason is null.
    /// </summary>
    internal static string? CleanFailureReason(CleaningReport report) =>
        report.Issues.FirstOrDefault(item => item.Issue is Issue.Failure)?.Issue switch
        {
            Issue.LoadFailure lf => lf.Message,
            Issue.EngineFailure ef => ef.Message,
            Issue.PasswordRequired => "Password required.",
            Issue.PasswordInvalid => "Incorrect password.",
            var x => x?.ToString(),
        };

    public override async Task<CleanResponse> HandleAsync(MetadataCleanRequest request, QueryContext context)
    {
        Log.Info($"Cleaning document: {request.Path}");

        Stopwatch stopwatch = Stopwatch.StartNew();
        // Starts with the requested id, which may be null, so that a failure before the profile
        // resolves still journals what was asked for.
        string? profileId = request.ProfileId;
        string? profileName = null;
        CleanResponse response;
        try
        {
            context.Progress(0, 1, $"Cleaning {request.Path}...");

            // The prologue runs before the file is opened, so a blocked document is never read.
            MipPrologue mip = await mipPrologue.RunAsync(request.Handle, request.Path).ConfigureAwait(false);
            if (mip.Blocked is { } mipBlockedDto)
            {
                context.Progress(1, 1, $"Clean failed: {request.Path}");
                response = new()
                {
                    Handle = ArtefactHandle.None,
                    Report = RefusedReports.Cleaning(mipBlockedDto),
                };
                // The profile has not been loaded yet, so profileName is still null in this entry.
                JournalFailure(request, profileId, profileName, mipBlockedDto.Message);
            }
            else
            {
                // The using declaration keeps the stream open until the end of this block, so it
                // stays readable while the engine consumes it on the pool thread.
                FilePath sourcePath = artefactRegistry.Resolve(request.Handle).Source;
                using FileStream stream = File.OpenRead(sourcePath.ToString());
                Profile profile = profileStore.Load().Profiles.ResolveProfile(request.ProfileId);
                // The resolved profile's id replaces the requested one, so later journal entries
                // and the derived artefact record the profile actually used.
                profileId = profile.Id;
                profileName = profile.Name;
                List<PolicyOverride>? overrides = request.Overrides?.FromDto();
                Policy policy = profile.ToPolicy(overrides);
                // When the request carries no passwords, the null resolver stands in.
                IPasswordResolver passwords = request.Passwords?.ToPasswordResolver() ?? NullPasswordResolver.Instance;
                // Engine progress reports are forwarded to the query context as they arrive.
                Progress<EngineProgress> progress = new(p => context.Progress(p.Current, p.Total, p.Message));
                Config config = new(policy, passwords, System.Globalization.CultureInfo.CurrentCulture, TimeZoneInfo.Local, progress);
                (Stream output, CleaningReport report) = await Task.Run(
                    () =>
                    {
                        using Owned<ISweeperEngine> engine = ResolveEngine();
                        // The engine is disposed as soon as Clean returns, so the output stream is
                        // read afterwards without it.
                        return engine.Value.Clean(config, request.Path, stream);
                    })
                    .ConfigureAwait(false);

                // The capacity is preallocated to the output's length, so the copy below does not
                // need to grow the buffer.
                MemoryStream buffered = new((int)output.Length);
                try
                {
                    output.CopyTo(buffered);
                    output.Dispose();

                    FileName fileName = FileName.Parse(request.Path);
                    TempFile tempOutput = TempFileFactory.Default.FromStream(fileName, buffered);
                    // The temp file is passed as owner alongside the parent handle, tying its
                    // lifetime to the new Cleaned handle within the registry.
                    ArtefactHandle newHandle = artefactRegistry.RegisterDerived(
                        source: tempOutput.FilePath,
                        exportName: fileName,
                        owner: tempOutput,
                        parent: request.Handle,
                        kind: EArtefactKind.Cleaned,
                        profileId: profileId,
                        profileName: profileName);
                    // The entry links the new handle to its source. Its status comes from the
                    // engine report, so a produced file can still be journaled as Failed.
                    journal.Append(new ActivityRecordDto
                    {
                        Kind = EActivityKind.Cleaned,
                        Handles = [newHandle.ToString()],
                        RelatedHandles = [request.Handle.ToString()],
                        FileName = fileName.ToString(),
                        ProfileId = profileId,
                        ProfileName = profileName,
                        Status = CleanStatus(report),
                        Reason = CleanFailureReason(report),
                    });

                    context.Progress(1, 1, $"Clean complete: {request.Path}");

                    CleaningReportDto reportDto = report.ToDto();
                    // The MIP warning goes only into the outgoing DTO, not into the engine report
                    // that CleanStatus read.
                    if (mip.Warning is { } mipWarningDto)
                    {
                        reportDto.Issues.Add(mipWarningDto);
                    }

                    response = new CleanResponse
                    {
                        Handle = newHandle,
                        Report = reportDto,
                        HasTrackedChanges = report.Entries.Any(e => e.Entry.Kind.IsTrackedChanges()),
                        HasComments = report.Entries.Any(e => e.Entry.Kind.IsComments()),
                    };
                }
                finally
                {
                    // The buffer is released only after the temp file has been created from it.
                    buffered.Dispose();
                }
            }
        }
        catch (Exception ex)
        {
            Log.Error($"Clean failed for {request.Path}", ex);

            response = new()
            {
                Handle = ArtefactHandle.None,
                Report = RefusedReports.Cleaning(IssueDto.From([request.Path], EIssueKind.EngineError, ex.Message)),
            };

            JournalFailure(request, profileId, profileName, ex.Message);
        }

        stopwatch.Stop();

        // For example, "C:\docs\Report.DOCX" gives "docx", and a path with no extension gives an
        // empty string.
        string? fileType = Path.GetExtension(request.Path)?.TrimStart('.').ToLowerInvariant();
        // Only issues flagged as request failures count as failures. A null report or a null issue
        // list still counts as success.
        bool success = response.Report?.Issues?.Any(i => i.IsRequestFailure()) != true;
        ShellTelemetryBuilder.TrackCleanCompleted(telemetry, success, fileType, stopwatch.Elapsed.TotalMilliseconds);

        return response;
    }

    /// <summary>
    /// The entry records only the source handle and the raw request path, because no derived
    /// artefact exists on these paths.
    /// </summary>
    private void JournalFailure(MetadataCleanRequest request, string? profileId, string? profileName, string reason)
    {
        journal.Append(new ActivityRecordDto
        {
            Kind = EActivityKind.Cleaned,
            Handles = [request.Handle.ToString()],
            FileName = request.Path,
            ProfileId = profileId,
            ProfileName = profileName,
            Status = EActivityStatus.Failed,
            Reason = reason,
        });
    }
}
