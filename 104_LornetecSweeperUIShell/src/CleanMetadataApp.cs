/*
 * Connects the metadata shell's frontend commands and events to the host's web transport. The
 * constructor takes its services from the shared `ShellServices.Container`: required ones throw if
 * missing, optional ones fall back to no-op implementations. It then registers one handler per
 * command and subscribes to journal and updater events so changes are pushed to the page. Settings
 * are registered once, on the host's first `BeforeAppReady`, which also installs the global
 * file-import hooks. `PushFiles` stages dropped paths, and `AddFiles` journals them as imported
 * before raising `files.add`. `Dispose` undoes the hooks and subscriptions this instance made.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Input.Platform;
using Avalonia.Threading;
using Autofac;
using Autofac.Core;
using Lornetec.Licensing.Validation;
using Lornetec.Metadata.WebHost;
using Lornetec.Platform.Email;
using Lornetec.Sweeper.Types;
using Lornetec.Sweeper.Types.Dms;
using Lornetec.Sweeper.Types.Storage;
using Lornetec.Sweeper.Types.Transport;
using Lornetec.Sweeper.UI.Shell.Metadata;
using Lornetec.Sweeper.UI.Shell.Platform;
using Lornetec.Sweeper.UI.Shell.Telemetry;
using Lornetec.Sweeper.UI.Shell.Updater;
using Lornetec.Velopack;
using Lornetec.WebFrame.Abstractions.Settings;
using Lornetec.WebFrame.Avalonia;
using log4net;
using LicenseSnapshot = Lornetec.Licensing.Validation.LicenseSnapshot;
using LicenseStatus = Lornetec.Licensing.Validation.LicenseStatus;

namespace Lornetec.Sweeper.UI.Shell;

internal sealed class CleanMetadataApp : IDisposable
{
    private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType!);
    /// <summary>
    /// Upper bound on a clipboard read; once it passes, the task returned by `ReadClipboardText`
    /// faults with a `TimeoutException` instead of waiting on the provider.
    /// </summary>
    private static readonly TimeSpan ClipboardReadTimeout = TimeSpan.FromSeconds(5);

    private readonly AvaloniaWebFrameHost _host;
    private readonly SettingsBinder _settingsBinder;
    /// <summary>
    /// When null, no update-status or restart handlers are registered and no updater events are
    /// subscribed, so `Dispose` skips the matching unsubscribe.
    /// </summary>
    private readonly VelopackUpdater? _updater;
    private readonly ArtefactRegistry _artefactRegistry;
    private readonly SessionActivityJournal _journal;
    private readonly IProfileStore _profileStore;
    private readonly DomainRulesStore _domainRulesStore;
    private readonly AddInSettingsStore _addInSettingsStore;
    /// <summary>
    /// Materialised once so that `Attach` in the constructor and `CreateSettings` in
    /// `BeforeAppReady` run against the same contributor instances.
    /// </summary>
    private readonly IReadOnlyList<IShellTransportContributor> _transportContributors;
    /// <summary>
    /// Set on the first `BeforeAppReady`, so later firings of that event do not register the
    /// settings a second time.
    /// </summary>
    private bool _settingsRegistered;

    public CleanMetadataApp(AvaloniaWebFrameHost host, IDmsFileSelector dmsSelector, ShellAppMode appMode, VelopackUpdater? updater = null, IChannelManager? channelManager = null)
    {
        _host = host;
        _updater = updater;
        // These required services go through `ResolveFromContainer`, so construction fails with an
        // `InvalidOperationException` if the container is not yet set.
        _artefactRegistry = ResolveArtefactRegistry();
        _journal = ResolveFromContainer<SessionActivityJournal>();
        _profileStore = ResolveFromContainer<IProfileStore>();
        _domainRulesStore = ResolveFromContainer<DomainRulesStore>();
        _addInSettingsStore = ResolveFromContainer<AddInSettingsStore>();
        var transport = _host.Transport;

        var telemetry = ResolveTelemetrySink();
        var mipPrologue = ResolveMipPrologue();
        // `ResolveMipPrologue` returns a `NoMipPrologue` when the container has no `IMipPrologue`,
        // so this type test decides whether the MIP capability is reported to the frontend.
        var supportsMip = mipPrologue is not NoMipPrologue;

        // The handlers share one registry and one journal, so a handle staged by one command can
        // be scanned, cleaned or exported by another, and every action lands in the same activity
        // list.
        new MetadataStageHandler(_artefactRegistry, _journal).Register(transport);
        new MetadataScanHandler(_artefactRegistry, telemetry, _journal, mipPrologue).Register(transport);
        new MetadataCleanHandler(_artefactRegistry, _profileStore, telemetry, _journal, mipPrologue).Register(transport);
        new MetadataConvertToPdfHandler(ResolveFromContainer<PdfConversionRunner>(), _journal, mipPrologue).Register(transport);
        new MetadataFileSelectHandler(dmsSelector, _artefactRegistry, telemetry, _journal).Register(transport);
        new MetadataExportHandler(_artefactRegistry, ResolveDmsExporter(), ResolveLocalExporter(), telemetry, ResolveExportAnnouncer(), ResolveFromContainer<IPdfBundleWriter>(), _journal, ResolveFromContainer<MipExportGate>(), ResolveEmailExporter(), ResolveDmsExportGate()).Register(transport);
        new MetadataActivityListHandler(_journal).Register(transport);
        // Each appended record is forwarded as an `activity.appended` event; `Dispose` removes
        // this subscription.
        _journal.Appended += PushActivity;

        new MetadataProfilesHandler(_profileStore).Register(transport);
        new MetadataLicenseStatusHandler(appMode).Register(transport);
        new MetadataLicenseRefreshHandler(appMode).Register(transport);
        new MetadataLicenseActivateHandler(telemetry).Register(transport);
        new MetadataLicenseDeactivateHandler(telemetry).Register(transport);
        new MetadataOnboardingStatusHandler().Register(transport);
        new MetadataChannelInfoHandler(channelManager).Register(transport);
        new MetadataOpenUrlHandler().Register(transport);
        new MetadataClipboardReadHandler(ReadClipboardText).Register(transport);
        MetadataAcceptTermsHandler.Register(transport);
        MetadataAcknowledgeTelemetryHandler.Register(transport);
        new MetadataTelemetryTrackHandler(telemetry).Register(transport);
        var addinCacheCleaner = ResolveAddinCacheCleaner();
        new MetadataClearAddinCacheHandler(addinCacheCleaner).Register(transport);
        new MetadataLogExportHandler(() => CleanLicenseLocator.Current, ResolveEmailExporter()).Register(transport);
        new MetadataChannelSwitchHandler(channelManager).Register(transport);

        // Handled inline because it needs both the registry and the journal; null payloads and
        // requests with no handles do nothing.
        transport.OnCommand("document.abandonArtifact", HandleAbandonArtifact);

        // `ResolvePlatformTransportHandlers` yields an empty array when the container is unset or
        // has no registrations, so this loop then registers nothing.
        foreach (var platform in ResolvePlatformTransportHandlers())
        {
            platform.Register(transport);
        }

        if (updater is not null)
        {
            new MetadataUpdateStatusHandler(updater).Register(transport);
            new MetadataUpdateRestartHandler(updater, telemetry).Register(transport);
        }

        // The binder exists before the contributors attach to it, but settings are only registered
        // on it later, inside `BeforeAppReady`.
        _settingsBinder = new SettingsBinder(transport);
        _transportContributors = ResolveTransportContributors();
        foreach (var contributor in _transportContributors)
        {
            contributor.Attach(transport, _settingsBinder);
        }
        // Each callback re-pushes the setting key whose store was just changed, so the frontend
        // reloads that state; a failed push is logged and not thrown back to the command.
        new MetadataProfileCommandHandlers(_profileStore, _domainRulesStore, _addInSettingsStore,
            () => SafePush("profiles.collection"),
            () => SafePush("domainRules.config"),
            () => SafePush("addIn.settings")).Register(transport);
        // Admin profile editing commands are only available in `AdminProfileEditor` mode.
        if (appMode == ShellAppMode.AdminProfileEditor)
        {
            new MetadataAdminProfileHandlers(ResolveFromContainer<AdminProfileWorkspace>(),
                () => SafePush("profiles.collection")).Register(transport);
        }
        if (updater is not null)
        {
            // Both updater events push the same `update.status` key, which the frontend reads
            // through the config's `GetUpdateStatus`.
            UpdaterState.UpdateStateChanged += PushUpdateStatusState;
            UpdaterState.UpdateFinished += PushUpdateStatusState;
        }
        _host.BeforeAppReady += (_, _) =>
        {
            // The hooks are reassigned on every firing, before the guard, so they point at this
            // instance even if another instance set them in between.
            ShellServices.PushFilesHandler = PushFiles;
            ShellServices.AddFilesHandler = AddFiles;
            ShellServices.AddFileErrorsHandler = AddFileErrors;
            if (_settingsRegistered)
            {
                return;
            }
            _settingsRegistered = true;
            // The config captures `appMode`, `updater`, the selector and the MIP flag at the
            // moment settings are first registered.
            var settings = MetadataSettingsSchema.CreateSettings(BuildConfig(appMode, updater, dmsSelector, supportsMip), _profileStore, _domainRulesStore, _addInSettingsStore);
            foreach (var contributor in _transportContributors)
            {
                // Contributor settings are appended after the metadata schema, in the order the
                // container returned the contributors.
                settings = settings.Concat(contributor.CreateSettings());
            }
            _settingsBinder.RegisterSettings(settings);
        };
        Log.Info("CleanMetadataApp wired");
    }

    #region Service resolution helpers
    private static ArtefactRegistry ResolveArtefactRegistry() => ResolveFromContainer<ArtefactRegistry>();

    /// <summary>
    /// Throws with the requested type's name when the container has not been set; an unregistered
    /// type is left to Autofac's own `Resolve` failure.
    /// </summary>
    private static T ResolveFromContainer<T>() where T : notnull => (ShellServices.Container ?? throw new InvalidOperationException("Shell container not initialized; cannot resolve " + typeof(T).Name + ".")).Resolve<T>();

    /// <summary>
    /// Malformed payloads and registry failures are logged rather than thrown, so a bad abandon
    /// command does not surface on the transport.
    /// </summary>
    private void HandleAbandonArtifact(Newtonsoft.Json.Linq.JToken? payload)
    {
        try
        {
            var request = payload?.ToObject<AbandonArtifactRequest>();
            if (request is null || request.Handles.Count == 0)
            {
                return;
            }
            AbandonArtifacts(_artefactRegistry, _journal, request);
        }
        catch (Exception ex)
        {
            Log.Error("Failed to handle document.abandonArtifact", ex);
        }
    }

    /// <summary>
    /// Uses the container's `IDmsExporter` when one is registered, otherwise an exporter that does
    /// nothing; the resolvers below follow the same pattern.
    /// </summary>
    private static IDmsExporter ResolveDmsExporter()
    {
        var container = ShellServices.Container;
        return container is not null && container.TryResolve<IDmsExporter>(out var exporter)
            ? exporter
            : new NoOpDmsExporter();
    }

    private static DmsExportGate ResolveDmsExportGate()
    {
        var container = ShellServices.Container;
        return container is not null && container.TryResolve<DmsExportGate>(out var gate)
            ? gate
            : new DmsExportGate();
    }

    private static ILocalExporter ResolveLocalExporter()
    {
        var container = ShellServices.Container;
        return container is not null && container.TryResolve<ILocalExporter>(out var exporter)
            ? exporter
            : new NoOpLocalExporter();
    }

    private static IEmailExporter ResolveEmailExporter()
    {
        var container = ShellServices.Container;
        return container is not null && container.TryResolve<IEmailExporter>(out var exporter)
            ? exporter
            : new NoOpEmailExporter();
    }

    private static IDesktopExportAnnouncer ResolveExportAnnouncer()
    {
        var container = ShellServices.Container;
        return container is not null && container.TryResolve<IDesktopExportAnnouncer>(out var announcer)
            ? announcer
            : new NoOpDesktopExportAnnouncer();
    }

    private static IMipPrologue ResolveMipPrologue()
    {
        var container = ShellServices.Container;
        return container is not null && container.TryResolve<IMipPrologue>(out var prologue)
            ? prologue
            : new NoMipPrologue();
    }

    private static IShellTelemetrySink ResolveTelemetrySink()
    {
        var container = ShellServices.Container;
        return container is not null && container.TryResolve<IShellTelemetrySink>(out var sink)
            ? sink
            : new NoopTelemetrySink();
    }

    private static IEnumerable<IPlatformTransportHandlers> ResolvePlatformTransportHandlers()
    {
        var container = ShellServices.Container;
        return container is not null && container.TryResolve<IEnumerable<IPlatformTransportHandlers>>(out var platforms)
            ? platforms
            : Array.Empty<IPlatformTransportHandlers>();
    }

    /// <summary>
    /// `ToArray` fixes the set of contributors; with no container or no registrations it yields an
    /// empty list, and no contributor settings are added.
    /// </summary>
    private static IReadOnlyList<IShellTransportContributor> ResolveTransportContributors()
    {
        var container = ShellServices.Container;
        return container is not null && container.TryResolve<IEnumerable<IShellTransportContributor>>(out var contributors)
            ? contributors.ToArray()
            : Array.Empty<IShellTransportContributor>();
    }

    private static IAddinCacheCleaner ResolveAddinCacheCleaner()
    {
        var container = ShellServices.Container;
        return container is not null && container.TryResolve<IAddinCacheCleaner>(out var cleaner)
            ? cleaner
            : new NoopAddinCacheCleaner();
    }

    /// <summary>
    /// Shared by the save callbacks and the updater events; a failing push is logged as a warning
    /// and swallowed.
    /// </summary>
    private void SafePush(string stateKey)
    {
        try
        {
            _settingsBinder.PushSetting(stateKey);
        }
        catch (Exception ex)
        {
            Log.Warn("Failed to push state " + stateKey, ex);
        }
    }

    /// <summary>
    /// Read the clipboard in the foreground (clipboard APIs must run on the UI
    /// thread) and bound the wait so a wedged clipboard provider can't hang the
    /// page-load Clipboard Promise — the fallback paste chip then shows instead.
    /// </summary>
    private Task<string?> ReadClipboardText()
    {
        var read = Dispatcher.UIThread.InvokeAsync(() =>
        {
            // If the web view has no top-level window or no clipboard, the read completes with
            // null rather than failing.
            var topLevel = TopLevel.GetTopLevel(_host.WebView);
            return topLevel?.Clipboard?.TryGetTextAsync() ?? Task.FromResult<string?>(null);
        });
        // Observe the inner task's outcome so a timed-out read that later faults doesn't go unobserved.
        read.ContinueWith(t => t.Exception, TaskContinuationOptions.NotOnRanToCompletion | TaskContinuationOptions.NotOnCanceled | TaskContinuationOptions.ExecuteSynchronously);
        // The timeout only stops the wait; the dispatched read keeps running and its outcome is
        // observed by the continuation above.
        return read.WaitAsync(ClipboardReadTimeout);
    }
    #endregion

    #region PublicAPI
    /// <summary>
    /// Handler for both updater events; it ignores its arguments and re-pushes `update.status`.
    /// </summary>
    private void PushUpdateStatusState(object? sender, EventArgs e) => SafePush("update.status");

    /// <summary>
    /// Every capability except the convert extensions requires `Normal` mode. For example, in
    /// `AdminProfileEditor` a selector that supports SharePoint still yields `SupportsSharePoint`
    /// false. Outside `Normal` mode the license getter always reports a valid `Admin` edition.
    /// </summary>
    internal static CleanMetadataConfig BuildConfig(ShellAppMode appMode, VelopackUpdater? updater, IDmsFileSelector dmsSelector, bool supportsMip = false)
    {
        var normalMode = appMode == ShellAppMode.Normal;
        var capabilities = new ShellCapabilities
        {
            SupportsExport = normalMode,
            SupportsIManage = normalMode && dmsSelector.SupportsImanage,
            SupportsNetDocuments = normalMode && dmsSelector.SupportsNetDocuments,
            SupportsSharePoint = normalMode && dmsSelector.SupportsSharePoint,
            SupportsQuaritra = normalMode && dmsSelector.SupportsQuaritra,
            SupportsMip = normalMode && supportsMip,
            ConvertSupportedExtensions = PdfConverterSupportedExtensions()
        };
        return new CleanMetadataConfig
        {
            AppMode = appMode,
            Capabilities = capabilities,
            GetLicense = normalMode ? BuildLicenseInfo : static () => new ShellLicenseInfo { IsValid = true, Edition = "Admin" },
            GetUpdateStatus = () => UpdateStatusFactory.Build(updater)
        };
    }

    /// <summary>
    /// Extensions are given without a leading dot and are the same in every mode.
    /// </summary>
    private static IReadOnlyList<string> PdfConverterSupportedExtensions() =>
        ["docx", "xlsx", "pptx"];

    /// <summary>
    /// With no license snapshot, the default `ShellLicenseInfo` is returned. Otherwise `IsValid` is
    /// true only for `LicenseStatus.Valid`, a null product becomes an empty edition, and no expiry
    /// is reported.
    /// </summary>
    private static ShellLicenseInfo BuildLicenseInfo()
    {
        var snapshot = CleanLicenseLocator.Current;
        if (snapshot is null)
        {
            return new ShellLicenseInfo();
        }
        return new ShellLicenseInfo
        {
            IsValid = snapshot.Status == LicenseStatus.Valid,
            Edition = snapshot.Product ?? string.Empty,
            ExpiresAt = null,
        };
    }

    /// <summary>
    /// Asks the frontend to open the general settings view through a `view.navigate` event.
    /// </summary>
    public void NavigateToSettings() => Navigate(ENavigationTarget.GeneralSettings);

    /// <summary>
    /// Returns the frontend to its home view through the same `view.navigate` event.
    /// </summary>
    public void DismissSettings() => Navigate(ENavigationTarget.Home);

    private void Navigate(ENavigationTarget destination) =>
        _host.Transport.PushEvent("view.navigate", new NavigateEvent { Destination = destination });

    /// <summary>
    /// A drop is the same import act as picking with the +Add button: stage each
    /// resolvable path (IMPORTED) and hand the batch to the frontend.
    /// </summary>
    public void PushFiles(IReadOnlyList<string> paths)
    {
        // An empty drop raises no event.
        if (paths.Count == 0) return;

        var staged = new List<StagedFileDto>(paths.Count);
        foreach (var path in paths)
        {
            try
            {
                // A missing path is skipped with a warning and a staging failure is logged, so the
                // rest of the batch still goes through. For example, three paths with one missing
                // push two files; if every path fails, `AddFiles` gets an empty list and pushes
                // nothing.
                if (!File.Exists(path))
                {
                    Log.Warn("Dropped path missing: " + path);
                    continue;
                }

                // The registry is given the file's last path segment as its name and the full path
                // as its source, and returns the handle the frontend uses afterwards.
                var handle = _artefactRegistry.StageFromFile(Utilities.NetStandard.Files.FileName.Parse(Path.GetFileName(path)), new Utilities.NetStandard.Files.FilePath(path));
                staged.Add(new StagedFileDto { Path = path, Handle = handle });
            }
            catch (Exception ex)
            {
                Log.Error("Failed to stage dropped file: " + path, ex);
            }
        }

        AddFiles(staged);
    }

    /// <summary>
    /// Reached directly through `ShellServices.AddFilesHandler`, and from `PushFiles` after
    /// staging; an empty list raises no event and journals nothing.
    /// </summary>
    public void AddFiles(IReadOnlyList<StagedFileDto> files)
    {
        if (files.Count == 0) return;

        // Append before the event so an activity subscriber that invokes the
        // frontend synchronously can't reorder the IMPORTED record behind an
        // ANALYZED record its own push triggered.
        RecordImportedFiles(_artefactRegistry, _journal, files);

        Log.Info($"Pushing {files.Count} file(s) to frontend via files.add event");
        // The payload is an object with a single `files` property holding the staged path and
        // handle pairs.
        _host.Transport.PushEvent("files.add", new { files });
    }

    /// <summary>Frees staged artefacts; a user-initiated abandon is recorded as REMOVED.</summary>
    internal static void AbandonArtifacts(ArtefactRegistry registry, SessionActivityJournal journal, AbandonArtifactRequest request)
    {
        foreach (var handle in request.Handles)
        {
            registry.Abandon(handle);
        }
        if (request.Reason == EArtifactAbandonReason.Undo)
        {
            foreach (var handle in request.Handles)
            {
                journal.Append(new ActivityRecordDto
                {
                    Kind = EActivityKind.Undone,
                    Handles = [handle.ToString()],
                    Status = EActivityStatus.Success,
                });
            }
        }
    }

    /// <summary>Records the batch's IMPORTED activity in one pass; a lineage that can't be read is skipped so the batch still delivers.</summary>
    internal static void RecordImportedFiles(ArtefactRegistry artefactRegistry, SessionActivityJournal journal, IReadOnlyList<StagedFileDto> files)
    {
        // Each file gets its own IMPORTED record, naming the lineage's export name and origin; a
        // failing lineage lookup only drops that file's record.
        foreach (var file in files)
        {
            try
            {
                var lineage = artefactRegistry.GetLineage(file.Handle);
                journal.Append(new ActivityRecordDto
                {
                    Kind = EActivityKind.Imported,
                    Handles = [file.Handle.ToString()],
                    FileName = lineage.ExportName,
                    Origin = lineage.Origin,
                });
            }
            catch (Exception ex)
            {
                Log.Warn("Could not record imported file " + file.Path + "; continuing delivery.", ex);
            }
        }
    }

    /// <summary>
    /// An empty list raises no event. Each failure is sent as an object with lowercase `path` and
    /// `reason` properties inside an `errors` array.
    /// </summary>
    public void AddFileErrors(IReadOnlyList<(string Path, string Reason)> failures)
    {
        if (failures.Count == 0) return;
        var errors = new List<object>(failures.Count);
        foreach (var (failedPath, reason) in failures)
        {
            errors.Add(new { path = failedPath, reason = reason });
        }

        Log.Info($"Pushing {errors.Count} file error(s) to frontend via files.add.errors event");
        _host.Transport.PushEvent("files.add.errors", new { errors });
    }

    /// <summary>Fan appended activity records out to the frontend (the request/response trigger exists only for the initial seed).</summary>
    private void PushActivity(ActivityRecordDto record)
    {
        _host.Transport.PushEvent("activity.appended", record);
    }

    /// <summary>
    /// Delegate equality compares both target and method, so hooks installed by another instance do
    /// not match and are left in place. The cast on the third check gives `AddFileErrors` the
    /// hook's delegate type for the comparison. The settings binder is disposed last, after all
    /// subscriptions that push through it are gone.
    /// </summary>
    public void Dispose()
    {
        // Only release the global hooks if they still point at THIS instance.
        if (ShellServices.PushFilesHandler == PushFiles)
        {
            ShellServices.PushFilesHandler = null;
        }
        if (ShellServices.AddFilesHandler == AddFiles)
        {
            ShellServices.AddFilesHandler = null;
        }
        if (ShellServices.AddFileErrorsHandler == (Action<IReadOnlyList<(string Path, string Reason)>>)AddFileErrors)
        {
            ShellServices.AddFileErrorsHandler = null;
        }
        if (_updater is not null)
        {
            UpdaterState.UpdateStateChanged -= PushUpdateStatusState;
            UpdaterState.UpdateFinished -= PushUpdateStatusState;
        }
        _journal.Appended -= PushActivity;
        _settingsBinder.Dispose();
    }
    #endregion

    /// <summary>
    /// Used when the container has no `IShellTelemetrySink`; tracked events are dropped.
    /// </summary>
    private sealed class NoopTelemetrySink : IShellTelemetrySink
    {
        public void Track(string eventName, IReadOnlyDictionary<string, string>? properties = null, IReadOnlyDictionary<string, double>? metrics = null)
        {
        }
    }

    /// <summary>
    /// Used when the container has no `IAddinCacheCleaner`, so the clear-cache command then has no
    /// effect.
    /// </summary>
    private sealed class NoopAddinCacheCleaner : IAddinCacheCleaner
    {
        public void Clear()
        {
        }
    }
}
