using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Reflection;
using System.Text.Json;
using Lornetec.Bind.Engine;
using Lornetec.Bind.UI.Shell.Host.Imanage;
using Lornetec.Bind.UI.Shell.Licensing;
using Lornetec.Bind.UI.Shell.Telemetry;
using Lornetec.Bind.UI.Shell.Updates;
using Lornetec.Bind.Types;
using Lornetec.Telemetry;
using Lornetec.WebFrame.Abstractions.Queries;
using Lornetec.WebFrame.Abstractions.Transport;
using log4net;
using Newtonsoft.Json.Linq;

namespace Lornetec.Bind.UI.Shell.Host;

/// <summary>
/// What the Bind web view reaches into the native Shell for.
///
/// The sides of bind.* the page asks the Shell are:
///
///   - host.info. The Shell's version, the Matters folder and the documents
///     folder, answered on demand once the page is ready (<c>appReady</c>).
///   - matter.pickLocation. The host's native picker for opening or saving a
///     matter, defaulting to the Matters folder; opening may also go through
///     the DMS picker.
///   - host.pickOutputLocation. The native folder or save-as picker for an
///     output, defaulting to the documents folder.
///   - sources.pick. Local files, local folders, a DMS folder or a DMS pick.
///     Local files become the same staging ref a drag does; folders become
///     folder sources that intake expands with the intake defaults.
///   - settings.effective and settings.syncLibrary.
///   - update.*. The running version and the lifecycle status, pulled when the
///     page asks and pushed on a change, check now on demand, restart now when
///     a version is staged.
///   - licence.*. Status, activation and deactivation, pushed on a change.
///   - telemetry.*, terms.*, support.*, dms.* and shell.openExternal.
///   - rulePacks.pickCover. The native picker for a Word template cover.
///     A picker the user cancels answers nothing.
///   - window.*. Minimise, maximise and close. Closing while the page is up
///     asks the page first; it answers window.close with proceed or cancel,
///     and says window.closeReceived once it has the question.
/// </summary>
public sealed class BindHostServices : IDisposable
{
    private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod()!.DeclaringType!);
    private readonly TransportHost _transport;
    private readonly IBindDialogs _dialogs;
    private readonly IDmsPicker? _dms;
    private readonly IntakeDefaults _intake;
    private readonly BindFolders _folders;
    private readonly string _appVersion;
    private readonly bool _adminEditor;
    private readonly BindTelemetry? _telemetry;
    private readonly Action _closeWindow;
    private readonly IShellWindow? _window;
    private readonly TimeSpan _answerTimeout;
    private readonly Lornetec.Bind.UI.Shell.Updates.IBindUpdates? _updates;
    private readonly IBindLicence _licence;
    private readonly Func<bool> _engineSaving;
    private readonly object _gate = new();
    private readonly List<DroppedFileDto> _unheard = [];
    private bool _pageUp;
    private bool _asking;
    private bool _restarting;
    private bool _maximized;
    private CancellationTokenSource? _fallback;

    public BindHostServices(
        TransportHost transport,
        IBindDialogs dialogs,
        IDmsPicker? dms,
        IntakeDefaults intake,
        BindFolders folders,
        string appVersion,
        Action closeWindow,
        TimeSpan answerTimeout,
        Func<EffectiveSettingsDto>? effective = null,
        bool adminEditor = false,
        Func<Task<LibraryStatusDto?>>? syncLibrary = null,
        BindTelemetry? telemetry = null,
        IShellWindow? window = null,
        BindSupport? support = null,
        ImanageConnection? imanage = null,
        Lornetec.Bind.UI.Shell.Updates.IBindUpdates? updates = null,
        Func<bool>? engineSaving = null,
        BindTerms? terms = null,
        IBindLicence? licence = null,
        ExternalLinks? links = null)
    {
        // With no licence passed in, a preview licence is used, so the licence queries and the
        // Changed hook always have something to work with.
        _licence = licence ?? new PreviewBindLicence();
        _updates = updates;
        // With no probe supplied, the engine is treated as never saving, so a staged restart is
        // never refused for a save.
        _engineSaving = engineSaving ?? (() => false);
        _window = window;
        _adminEditor = adminEditor;
        _telemetry = telemetry;
        _answerTimeout = answerTimeout;
        // Subscribed before any query is registered, so an appReady that arrives early still marks
        // the page as up.
        transport.OnAppReady += (_, _) => PageUp();
        _transport = transport;
        _dialogs = dialogs;
        _dms = dms;
        _intake = intake;
        _folders = folders;
        _appVersion = appVersion;
        _closeWindow = closeWindow;

        Answer("host.info", (EmptyRequest _) =>
        {
            // Created here rather than by the first intake run, so a matter built from scratch
            // has somewhere to land even before anyone has opened its folder.
            Directory.CreateDirectory(_folders.Matters);
            // Null rather than false when the editor is off.
            return Task.FromResult(new HostInfoDto
            {
                AppVersion = _appVersion,
                MatterFolder = _folders.Matters,
                AdminEditor = _adminEditor ? true : null,
                DocumentsFolder = _folders.Exports,
            });
        });

        if (effective != null)
            Answer<EmptyRequest, EffectiveSettingsDto>("settings.effective",
                _ => Task.FromResult(effective()));

        if (telemetry != null)
        {
            Answer<EmptyRequest, TelemetryStatusDto>("telemetry.get",
                _ => Task.FromResult(telemetry.Status()));
            Answer<TelemetrySetRequest, TelemetryStatusDto>("telemetry.set",
                r => Task.FromResult(telemetry.Set(r)));
            Answer<TelemetryTrackFromPageRequest, object?>("telemetry.trackFromPage",
                r => { telemetry.TrackFromPage(r); return Task.FromResult<object?>(null); });
            Answer<TelemetryPageErrorRequest, object?>("telemetry.pageError",
                r => { telemetry.PageError(r); return Task.FromResult<object?>(null); });
        }

        if (terms != null)
        {
            Answer<EmptyRequest, TermsDto>("terms.get",
                _ => Task.FromResult(terms.Status()));
            Answer<TermsAcceptRequest, object?>("terms.accept", r =>
            {
                terms.Accept(r);
                return Task.FromResult<object?>(null);
            });
        }

        if (links != null)
            Answer<ShellOpenExternalRequest, object?>("shell.openExternal", r =>
            {
                links.Open(r.Url);
                return Task.FromResult<object?>(null);
            });

        if (support != null)
        {
            Answer<EmptyRequest, SupportStatusDto>("support.status",
                _ => Task.FromResult(support.Status()));
            Answer<SupportSetDetailedLoggingRequest, SupportStatusDto>("support.setDetailedLogging",
                r => Task.FromResult(support.SetDetailedLogging(r.On)));
            // The save callback opens in the exports folder under the name support chooses.
            Answer<SupportSaveLogsRequest, SupportLogsDto>("support.saveLogs",
                r => support.SaveLogsAsync(r.Via, name => _dialogs.SaveOutput(_folders.Exports, name)));
        }

        // A stand-in picker counts as signed in, so the page offers it without an account.
        DmsStatusDto DmsStatus() => new()
        {
            Imanage = imanage?.Account()
                ?? (dms is StandInDmsPicker
                    ? new ImanageAccountDto { Server = "", ServerLocked = false, SignedIn = true }
                    : null),
        };

        Answer<EmptyRequest, DmsStatusDto>("dms.status", _ => Task.FromResult(DmsStatus()));

        // Without a connection, signing in, signing out and setting the server are refused with
        // noDms. dms.status still answers, just with no account.
        Answer<EmptyRequest, DmsStatusDto>("dms.signIn", async _ =>
        {
            await (imanage ?? throw new BindQueryException("noDms")).SignInAsync().ConfigureAwait(false);
            return DmsStatus();
        });

        Answer<EmptyRequest, DmsStatusDto>("dms.signOut", _ =>
        {
            (imanage ?? throw new BindQueryException("noDms")).SignOut();
            return Task.FromResult(DmsStatus());
        });

        Answer<DmsSetServerRequest, DmsStatusDto>("dms.setServer", r =>
        {
            (imanage ?? throw new BindQueryException("noDms")).SetServer(r.Server);
            return Task.FromResult(DmsStatus());
        });

        // With no updater this answers null, whereas update.check refuses with noUpdate.
        Answer<EmptyRequest, UpdateStatusDto?>("update.status",
            _ => Task.FromResult(_updates?.Status()));

        // Refused when nothing is staged or a save is in flight; otherwise the
        // window closes with the restart to follow.
        Answer<EmptyRequest, object?>("update.restart", _ =>
        {
            Restart();
            return Task.FromResult<object?>(null);
        });

        Answer<EmptyRequest, UpdateStatusDto?>("update.check", async _ =>
        {
            var updater = _updates ?? throw new BindQueryException("noUpdate");
            // A failed check is a refusal with its own key, not an empty status.
            if (!await updater.CheckNow().ConfigureAwait(false))
                throw new BindQueryException("checkFailed");
            return updater.Status();
        });

        if (_updates != null)
            _updates.Changed += PushUpdate;

        Answer<EmptyRequest, LicenceStatusDto>("licence.status", async _ =>
        {
            // Status and activation wait until the licence has finished starting. Deactivation
            // does not wait.
            await _licence.Started.ConfigureAwait(false);
            return _licence.Status.ToDto();
        });

        Answer<LicenceActivateRequest, LicenceActivateResponse>("licence.activate", async r =>
        {
            await _licence.Started.ConfigureAwait(false);
            return (await _licence.ActivateAsync(r.ProductKey).ConfigureAwait(false)).ToDto();
        });

        Answer<EmptyRequest, LicenceStatusDto>("licence.deactivate", _ =>
        {
            return Task.FromResult(_licence.Deactivate().ToDto());
        });

        _licence.Changed += PushLicence;

        // With no sync configured this answers null rather than refusing.
        Answer<EmptyRequest, LibraryStatusDto?>("settings.syncLibrary",
            _ => syncLibrary?.Invoke() ?? Task.FromResult<LibraryStatusDto?>(null));

        Answer<MatterPickLocationRequest, MatterLocationDto?>("matter.pickLocation", PickLocation);

        Answer<HostPickOutputLocationRequest, OutputLocationDto?>("host.pickOutputLocation",
            PickOutputLocation);

        // sources.pick answers from the Shell's dialogs or the DMS picker, both of
        // which live here rather than on the page.
        Answer<SourcesPickRequest, IReadOnlyList<NewSourceDto>>("sources.pick", PickSources);

        Answer<EmptyRequest, RulePacksPickCoverResponse?>("rulePacks.pickCover", async _ =>
        {
            var path = await _dialogs.OpenWordCover().ConfigureAwait(false);
            return path == null ? null : new RulePacksPickCoverResponse { Path = path };
        });

        transport.OnCommand("window.close", payload =>
        {
            var close = Read<WindowCloseCommand>(payload);
            Log.Info($"window.close proceed={close.Proceed}");
            bool restart;
            lock (_gate)
            {
                // Both steps happen under one lock so the restart flag is taken exactly once. An
                // answer of cancel still clears the flag, so a restart the page turned down is not
                // applied on a later close.
                StopAsking();
                restart = TakeRestart();
            }
            if (close.Proceed)
                Close(restart);
        });

        transport.OnCommand("window.closeReceived", _ =>
        {
            // Only the timer is cancelled: _asking stays set, so once the page has the question
            // the Shell waits for window.close with no time limit, and a second close still goes
            // straight through.
            lock (_gate) _fallback?.Cancel();
        });

        transport.OnCommand("window.minimize", _ => _window?.Minimize());

        transport.OnCommand("window.toggleMaximize", _ => _window?.ToggleMaximize());

        // A close the page asks for goes through the same approval, so while the page is up it is
        // asked back with window.closeRequested.
        transport.OnCommand("window.requestClose", _ =>
        {
            if (ApproveClose()) _closeWindow();
        });
    }

    /// <summary>The native window changed its state: tell the page, or remember.</summary>
    public void WindowStateChanged(bool maximized)
    {
        bool up;
        lock (_gate)
        {
            _maximized = maximized;
            up = _pageUp;
        }
        // Pushed outside the lock. When the page is not up, the state is still recorded so PageUp
        // can send it later.
        if (up) PushWindowState(maximized);
    }

    private void PushWindowState(bool maximized)
        => _transport.PushEvent("window.stateChanged",
            ToToken(new WindowStateChangedEvent { Maximized = maximized }));

    /// <summary>
    /// The page is about to be replaced by a fresh load. Until its appReady nothing
    /// is pushed, and any close question still out or restart asked for is dropped.
    /// </summary>
    public void PageLoading()
    {
        // Dropped files waiting in _unheard and the last window state are kept, so the next page
        // still receives them at its appReady.
        lock (_gate)
        {
            _pageUp = false;
            StopAsking();
            _restarting = false;
        }
    }

    /// <summary>
    /// True when the window may close now: the page is not up, or a close was
    /// already asked and this is the second. Otherwise sends window.closeRequested;
    /// the shell holds the window open until the page's window.close comes back,
    /// falling back after <see cref="_answerTimeout"/> with no answer at all.
    /// </summary>
    public bool ApproveClose()
    {
        lock (_gate)
        {
            // A second close while the page is already being asked goes ahead.
            if (!_pageUp || _asking)
            {
                StopAsking();
                return true;
            }
            _asking = true;
            var cts = _fallback = new CancellationTokenSource();
            // The fallback only fires if the delay ran out uncancelled. window.closeReceived,
            // StopAsking and Dispose all cancel it. The continuation runs on a pool thread, so the
            // close it makes comes from there rather than from the caller's thread.
            Task.Delay(_answerTimeout, cts.Token).ContinueWith(t =>
            {
                if (t.IsCanceled) return;
                Log.Warn($"No answer to window.closeRequested within {_answerTimeout}; closing");
                bool restart;
                lock (_gate) { StopAsking(); restart = TakeRestart(); }
                Close(restart);
            }, TaskScheduler.Default);
        }
        // Pushed outside the lock; the fallback timer is already running by this point.
        _transport.PushEvent("window.closeRequested", null);
        return false;
    }

    public void Dispose()
    {
        // Unhooked here so a disposed host pushes nothing more.
        if (_updates != null) _updates.Changed -= PushUpdate;
        _licence.Changed -= PushLicence;
        lock (_gate) StopAsking();
    }

    /// <summary>Closes the window so the staged update is applied on the way out.</summary>
    /// <exception cref="BindQueryException">noUpdate or saving, each toastable.</exception>
    private void Restart()
    {
        // Null when there is no updater, so this refuses both that case and a version not yet
        // staged.
        if (_updates?.Status().Staged != true)
            throw new BindQueryException("noUpdate");
        if (_engineSaving()) throw new BindQueryException("saving");
        Log.Info("update.restart: closing the window to restart");
        // The flag is set before asking so that whichever path ends up closing picks it up: the
        // immediate close below, the page's window.close, or the fallback timer.
        lock (_gate) _restarting = true;
        // False when the page is up and has just been asked; the restart then waits on the page's
        // answer.
        if (ApproveClose())
        {
            bool restart;
            lock (_gate) restart = TakeRestart();
            Close(restart);
        }
    }

    private bool TakeRestart()
    {
        var restart = _restarting;
        _restarting = false;
        return restart;
    }

    // Closing is the whole press: when a restart was asked for, the update
    // lifecycle launches the new build once the window has closed.
    private void Close(bool restart)
    {
        // The update lifecycle is told about the restart before the window closes, so the restart
        // is already registered when the window goes.
        if (restart) _updates?.RestartAfterClose();
        _closeWindow();
    }

    private void PushUpdate()
    {
        bool up;
        lock (_gate) up = _pageUp;
        if (up && _updates != null)
            _transport.PushEvent("update.changed", ToToken(_updates.Status()));
    }

    private void PushLicence()
    {
        bool up;
        lock (_gate) up = _pageUp;
        if (up)
            _transport.PushEvent("licence.changed", ToToken(_licence.Status.ToDto()));
    }

    /// <summary>
    /// Callers hold _gate. Cancelling before disposing makes a pending fallback delay end as
    /// cancelled, so its continuation returns without closing.
    /// </summary>
    private void StopAsking()
    {
        _asking = false;
        _fallback?.Cancel();
        _fallback?.Dispose();
        _fallback = null;
    }

    /// <summary>
    /// Files the Shell caught over the native window (the browser never sees them).
    /// Pushed only once the page is up; until then they wait here, so a drop that
    /// lands before the page is up is not thrown away.
    ///
    /// Dropped files are local and already there to read: each carries its size
    /// for the page's limit copy, nothing more, on the plain
    /// <c>window.filesDropped</c> event.
    /// </summary>
    public void FilesDropped(IEnumerable<string> paths)
    {
        // File.Exists is false for directories, so a dropped folder is left out here even though
        // dragging it shows it as a source. If nothing survives, no event is sent and nothing is
        // queued.
        var files = paths.Where(File.Exists)
            .Select(p => new DroppedFileDto { Path = p, Bytes = new FileInfo(p).Length }).ToArray();
        if (files.Length == 0) return;

        lock (_gate)
        {
            if (!_pageUp)
            {
                _unheard.AddRange(files);
                return;
            }
        }
        _transport.PushEvent("window.filesDropped",
            ToToken(new WindowFilesDroppedEvent { Files = files }));
    }

    /// <summary>
    /// Paths being dragged over the native window, as the sources a drop would
    /// add: the files together, and each folder on its own.
    /// </summary>
    public void FilesDragging(IEnumerable<string> paths)
    {
        // Drop comes from outside, so only absolute paths survive,
        // checked here rather than assumed.
        var absolute = paths.Where(Path.IsPathRooted).ToArray();
        var files = absolute.Where(File.Exists).Select(LocalFile).ToArray();
        var folders = absolute.Where(Directory.Exists).Select(FolderSource);
        // All files go into one files source, placed first, followed by one source per folder. For
        // example, three files and two folders give three sources.
        var sources = (files.Length == 0
                ? Array.Empty<NewSourceDto>()
                : [new NewSourceFilesDto { Files = files }])
            .Concat(folders).ToArray();
        bool up;
        lock (_gate) up = _pageUp;
        // Folders are counted by taking away the single files source: with three sources, one of
        // them files, this logs two folders.
        Log.Debug($"filesDragging: {absolute.Length} rooted path(s), {files.Length} file(s), {sources.Length - (files.Length == 0 ? 0 : 1)} folder(s); page up {up}");
        // Dragging needs no catching up -- a ring is only true while the
        // pointer is there.
        if (!up) return;
        _transport.PushEvent("window.filesDragging", ToToken(new WindowFilesDraggingEvent { Sources = sources }));
    }

    // A folder becomes a source whose files intake lists later, starting from
    // the intake defaults.
    private NewSourceDto FolderSource(string path) => new NewSourceFolderDto
    {
        Path = path,
        IncludeSubfolders = _intake.IncludeSubfolders,
        FileTypes = _intake.FileTypes,
    };

    /// <summary>
    /// The snapshot is taken under the lock and the pushes are made outside it. Files are moved out
    /// before pushing, so each dropped file is handed over once.
    /// </summary>
    private void PageUp()
    {
        DroppedFileDto[] unheard;
        bool maximized;
        lock (_gate)
        {
            _pageUp = true;
            unheard = _unheard.ToArray();
            _unheard.Clear();
            maximized = _maximized;
        }
        // The native window saw these first: hand them over
        // now the page can hear the event they ride on.
        if (unheard.Length != 0)
            _transport.PushEvent("window.filesDropped",
                ToToken(new WindowFilesDroppedEvent { Files = unheard }));
        // Same for the state: the change crossed before the page could hear it,
        // and the titlebar must land on the window as it actually is.
        if (_window != null) PushWindowState(maximized);
    }

    /// <exception cref="InvalidOperationException">
    /// noDmsPicker when taking files from DMS with no plugin seated.
    /// </exception>
    private Task<IReadOnlyList<NewSourceDto>> PickSources(SourcesPickRequest r) => r.From switch
    {
        SourcesPickRequestFrom.Local => PickLocal(),
        SourcesPickRequestFrom.DmsFolder => PickDmsFolder(r.System.GetValueOrDefault(), r.At),
        SourcesPickRequestFrom.LocalFolder => PickLocalFolders(),
        _ => PickDms(r.System.GetValueOrDefault()),
    };

    private async Task<IReadOnlyList<NewSourceDto>> PickLocal()
    {
        var paths = await _dialogs.PickFiles().ConfigureAwait(false);
        return paths.Count == 0
            ? []
            : [new NewSourceFilesDto { Files = paths.Select(LocalFile).ToArray() }];
    }

    private async Task<IReadOnlyList<NewSourceDto>> PickLocalFolders()
        => (await _dialogs.PickFolders().ConfigureAwait(false)).Select(FolderSource).ToArray();

    private async Task<IReadOnlyList<NewSourceDto>> PickDmsFolder(DmsSystem system, RevisionPointDto? at)
    {
        // This is not a BindQueryException, so it reaches the page through the general catch: its
        // message text, an error log and an error report, not a keyed refusal.
        if (_dms == null) throw new InvalidOperationException("noDmsPicker");
        var pick = await _dms.PickFolder(system, at).ConfigureAwait(false);
        return pick == null ? [] : [WorkspacePick(system, pick)];
    }

    private async Task<IReadOnlyList<NewSourceDto>> PickDms(DmsSystem system)
    {
        if (_dms == null) throw new InvalidOperationException("noDmsPicker");
        var picks = await _dms.Pick(system).ConfigureAwait(false);
        // All picked documents share one files source, and each picked folder becomes its own
        // workspace source. An empty pick gives an empty list.
        var documents = picks.OfType<DmsDocumentPick>()
            .Select(d => new SourceFileDto
            {
                Name = d.Name,
                Ref = new SourceRefDms { System = system, Id = d.DocumentId },
                Type = Lornetec.Bind.Engine.Jobs.SourceFiles.TypeOf(d.Name),
                // The plugin sends the size where it knows it; 0 otherwise.
                Bytes = d.Bytes ?? 0,
            })
            .ToArray();
        return (documents.Length == 0
                ? Array.Empty<NewSourceDto>()
                : [new NewSourceFilesDto { Files = documents }])
            .Concat(picks.OfType<DmsFolderPick>().Select(f => (NewSourceDto)WorkspacePick(system, f))).ToArray();
    }

    private NewSourceDmsWorkspaceDto WorkspacePick(DmsSystem system, DmsFolderPick f) => new()
    {
        System = system, WorkspaceId = f.WorkspaceId, Name = f.WorkspaceName, Folder = f.Folder,
        IncludeSubfolders = _intake.IncludeSubfolders, FileTypes = _intake.FileTypes,
    };

    /// <remarks>
    /// Bytes is a file-info read with disk access, per call, so a large drag
    /// costs a few milliseconds per file.
    /// </remarks>
    private static SourceFileDto LocalFile(string path) => new()
    {
        Name = Path.GetFileName(path),
        Ref = new SourceRefLocal { Path = path },
        Type = Lornetec.Bind.Engine.Jobs.SourceFiles.TypeOf(path),
        // The file can vanish between the drop and this read; the page's cap treats an
        // unknown size as zero, so a missing file only loses the size label.
        Bytes = File.Exists(path) ? new FileInfo(path).Length : 0,
    };

    /// <exception cref="InvalidOperationException">
    /// noDmsPicker from save or open over DMS with no plugin seated.
    /// </exception>
    private async Task<MatterLocationDto?> PickLocation(MatterPickLocationRequest r)
    {
        if (r.From == MatterPickLocationRequestFrom.Dms)
        {
            // Saving a matter over DMS is refused even when a picker is present. Only opening is
            // offered, and always against iManage.
            if (r.Purpose != MatterPickLocationRequestPurpose.Open || _dms == null)
                throw new InvalidOperationException("noDmsPicker");
            var picked = await _dms.PickMatter(DmsSystem.Imanage).ConfigureAwait(false);
            return picked == null ? null : new MatterLocationDmsDto
            {
                System = DmsSystem.Imanage, DocumentId = picked.DocumentId, Name = picked.Name,
            };
        }
        // A blank or whitespace folder falls back to the Matters folder, and a blank name falls
        // back to a fixed default.
        var folder = string.IsNullOrWhiteSpace(r.Folder) ? _folders.Matters : r.Folder;
        var path = r.Purpose == MatterPickLocationRequestPurpose.Open
            ? await _dialogs.OpenMatter(folder).ConfigureAwait(false)
            : await _dialogs.SaveMatter(folder,
                string.IsNullOrWhiteSpace(r.SuggestedName) ? "Untitled bundle" : r.SuggestedName).ConfigureAwait(false);
        return path == null ? null : new MatterLocationLocalDto { Path = path };
    }

    private async Task<OutputLocationDto?> PickOutputLocation(HostPickOutputLocationRequest r)
    {
        var folder = string.IsNullOrWhiteSpace(r.Folder) ? _folders.Exports : r.Folder;
        string? picked, picked_file;
        // With no file name the folder picker runs and FileName comes back null. With one, the
        // save-as result is split into its folder and its name.
        if (string.IsNullOrWhiteSpace(r.FileName))
        {
            picked = await _dialogs.PickOutputFolder(folder).ConfigureAwait(false);
            picked_file = null;
        }
        else
        {
            var file = await _dialogs.SaveOutput(folder, r.FileName!).ConfigureAwait(false);
            (picked, picked_file) = file == null ? (null, null)
                : (Path.GetDirectoryName(file), Path.GetFileName(file));
        }
        return picked == null ? null
            : new OutputLocationDto { Folder = picked, FileName = picked_file };
    }

    /// <summary>
    /// Registers a query the Shell answers. Each answer is timed for telemetry;
    /// a refusal carries its key to the page, and any other failure its message.
    /// </summary>
    private void Answer<TRequest, TResponse>(string query, Func<TRequest, Task<TResponse>> handler)
        => _transport.OnQuery(query, (queryId, payload) => AnswerAsync(query, handler, queryId, payload));

    /// <summary>
    /// The catch order matters: FileNotFoundException and BindQueryException reject with a JSON key
    /// the page can look up, while anything else rejects with the raw exception message and is also
    /// reported as an error.
    /// </summary>
    private async Task AnswerAsync<TRequest, TResponse>(string query, Func<TRequest, Task<TResponse>> handler, string queryId, JToken? payload)
    {
        // Disposed when the answer finishes, on every path including a refusal.
        using var qc = QueryContext.Track(_transport, queryId, query);
        var timer = TelemetryTimer.Start();
        try
        {
            var result = await handler(Read<TRequest>(payload)).ConfigureAwait(false);
            _transport.ResolveQuery(queryId, ToToken(result));
            _telemetry?.OpDone(query, timer, "ok");
        }
        catch (FileNotFoundException)
        {
            _transport.RejectQuery(queryId,
                JsonSerializer.Serialize(new { key = "notFound" }));
            _telemetry?.OpDone(query, timer, "refused", "notFound");
        }
        catch (BindQueryException e)
        {
            Log.Warn($"{query} refused: {e.Key}");
            _transport.RejectQuery(queryId,
                JsonSerializer.Serialize(new { key = e.Key, parameters = e.Parameters }));
            _telemetry?.OpDone(query, timer, "refused", e.Key);
        }
        catch (Exception e)
        {
            Log.Error($"{query} failed: {e.GetType().FullName}\n{e.StackTrace}");
            _transport.RejectQuery(queryId, e.Message);
            _telemetry?.OpDone(query, timer, "failed");
            _telemetry?.Error(e, "host", query, alreadySent: true);
        }
    }

    private sealed record EmptyRequest;

    /// <summary>
    /// The empty request is never parsed, so its handlers get null whatever the page sent. Any
    /// other payload is written out by Newtonsoft and read back by System.Text.Json with
    /// BindJson.Options; a missing or JSON null payload reads as null and is refused with
    /// ArgumentException, which the page sees as a plain failure message.
    /// </summary>
    private static T Read<T>(JToken? payload) => typeof(T) == typeof(EmptyRequest)
        ? default!
        : JsonSerializer.Deserialize<T>(payload?.ToString(Newtonsoft.Json.Formatting.None) ?? "null", BindJson.Options) ?? throw new ArgumentException($"no {typeof(T).Name} payload");

    /// <summary>
    /// Results go through System.Text.Json first, so the token the page gets follows
    /// BindJson.Options rather than Newtonsoft's own naming. A null result resolves the query with
    /// no token, which is how a cancelled picker answers nothing.
    /// </summary>
    private static JToken? ToToken<T>(T value)
        => value == null ? null
            : JToken.Parse(JsonSerializer.Serialize(value, BindJson.Options));
}
