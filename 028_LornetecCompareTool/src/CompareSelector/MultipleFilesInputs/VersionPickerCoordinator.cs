using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Lornetec.CompareTool.CompareSelector.MultiplePairsUi;
using Lornetec.CompareTool.Configuration;
using Lornetec.CompareTool.InputFile;
using Lornetec.Dms;
using Lornetec.Dms.InputFile;
using Lornetec.ExceptionHandling;
using Lornetec.Utilities.NetFramework.Windows;
using Lornetec.Utilities.NetStandard.Extensions;
using log4net;

namespace Lornetec.CompareTool.CompareSelector.MultipleFilesInputs;

// Owns the per-file version-picker flow for the multi-file wizard: loading a file's
// versions (async, with sign-in) and opening the single- or bulk-add/replace dialog.
// It holds no UI state of its own — the per-slot loading flag and results are
// threaded via callbacks.
public class VersionPickerCoordinator
{
    private static readonly ILog sLog = LogManager.GetLogger(typeof(VersionPickerCoordinator));

    private readonly InputFileVersionsService mVersionsService;
    private readonly MultipleFilesInputDialogService mDialogService;
    private readonly IDesktopSettingsProvider mSettings;
    private readonly IDialogService mErrorDialog;

    public VersionPickerCoordinator(
        InputFileVersionsService versionsService,
        MultipleFilesInputDialogService dialogService,
        IDesktopSettingsProvider settings,
        IDialogService errorDialog)
    {
        mVersionsService = versionsService;
        mDialogService = dialogService;
        mSettings = settings;
        mErrorDialog = errorDialog;
    }

    // Single-file "Change version": pick one replacement for the slot.
    public void ChangeVersion(SideViewModel slot, Action<IInputFile> onSelected)
    {
        // A slot that is already loading ignores the request, so repeated clicks don't open a
        // second load or dialog.
        if (slot.IsLoadingVersions)
        {
            return;
        }

        ChangeVersion(slot.File, loading => slot.IsLoadingVersions = loading, onSelected);
    }

    // Single-file "Add versions": bulk dialog where the first selection replaces and
    // the rest are inserted into the column.
    public void AddVersions(SideViewModel slot, Action<IList<IInputFile>> onSelected)
    {
        if (slot.IsLoadingVersions)
        {
            return;
        }

        AddVersions(slot.File, loading => slot.IsLoadingVersions = loading, onSelected);
    }

    // Core: picks a replacement for one file (Change version flow), then hands it to
    // the caller on the UI thread.
    public void ChangeVersion(IInputFile currentFile, Action<bool> setLoading, Action<IInputFile> onSelected)
    {
        // Only DMS files have versions; any other file is a silent no-op and the loading flag is
        // never set.
        var dms = currentFile as IDmsInputFile;
        if (dms == null)
        {
            return;
        }

        setLoading(true);

        // The continuation runs on the captured UI context, so call this from the UI thread; the
        // dialog and callbacks then run there too.
        LoadVersionsAsync(dms).ContinueWith(task =>
        {
            Apply(task, setLoading,
                (versions, hideMinor) => mDialogService.ShowBulkDialog(versions, currentFile, hideMinor, false),
                selected =>
                {
                    // Anything other than exactly one selection, including a cancel (null) or
                    // multi-select, leaves the slot unchanged.
                    if (selected != null && selected.Count == 1)
                    {
                        TrackInsightsPubSub.Instance.TrackCustomRequest(
                            LoggingDtoBuilder.BuildForOptionChange("CompareSelectorVersionChange", dms.Source.ToString(), ""));
                        onSelected(selected[0]);
                    }
                });
        }, TaskScheduler.FromCurrentSynchronizationContext());
    }

    // Core: opens the bulk dialog where the first selection replaces the current file
    // and the rest are inserted into the column. Passes the current version when
    // preCheckCurrent is set (so it's pre-checked); otherwise nothing is pre-checked.
    public void AddVersions(IInputFile currentFile, Action<bool> setLoading, Action<IList<IInputFile>> onSelected,
        bool preCheckCurrent = false, IList<IInputFile>? prefetchedVersions = null)
    {
        var dms = currentFile as IDmsInputFile;
        if (dms == null)
        {
            return;
        }

        setLoading(true);

        (PrefetchedSource(prefetchedVersions) ?? LoadVersionsAsync(dms)).ContinueWith(task =>
        {
            Apply(task, setLoading, ShowAddVersionsDialog(preCheckCurrent ? currentFile : null),
                selected =>
                {
                    // Null or empty selection means the dialog was cancelled, so nothing is
                    // tracked or applied.
                    if (selected != null && selected.Count > 0)
                    {
                        TrackInsightsPubSub.Instance.TrackCustomRequest(
                            LoggingDtoBuilder.BuildForOptionChange("CompareSelectorVersionAdd", dms.Source.ToString(),
                                selected.Count.ToString(CultureInfo.InvariantCulture)));
                        onSelected(selected);
                    }
                });
        }, TaskScheduler.FromCurrentSynchronizationContext());
    }

    // Async version load inside the DMS sign-in scope, so an expired token can prompt
    // the user to sign in.
    private Task<IEnumerable<IInputFile>> LoadVersionsAsync(IDmsInputFile dms)
    {
        // The list is materialised inside the sign-in scope so enumeration, which may hit the
        // server, happens while sign-in is still allowed.
        return DmsSignInScope.RunAllowingSignIn<IEnumerable<IInputFile>>(
            () => mVersionsService.GetVersionsDescending(dms).Cast<IInputFile>().ToList());
    }

    // The pre-fetched set as a completed task; null when there's nothing prefetched
    // (caller falls back to LoadVersionsAsync).
    internal static Task<IEnumerable<IInputFile>>? PrefetchedSource(IList<IInputFile>? prefetchedVersions)
    {
        return prefetchedVersions != null && prefetchedVersions.Count > 0
            ? Task.FromResult<IEnumerable<IInputFile>>(prefetchedVersions)
            : null;
    }

    // The bulk-dialog launch used by the Add flow. preCheckFile null means no
    // version starts ticked.
    internal Func<IList<IInputFile>, bool, IList<IInputFile>> ShowAddVersionsDialog(IInputFile? preCheckFile)
    {
        return (versions, hideMinor) => mDialogService.ShowBulkDialog(versions, preCheckFile,
            hideMinor, true);
    }

    /// <summary>
    /// Shared continuation body: unwraps the load result, shows the dialog and applies the
    /// selection. The finally always clears the loading flag, even on an empty result or an error.
    /// </summary>
    internal void Apply(Task<IEnumerable<IInputFile>> task, Action<bool> setLoading,
        Func<IList<IInputFile>, bool, IList<IInputFile>> showDialog, Action<IList<IInputFile>> applySelection)
    {
        try
        {
            if (task.IsFaulted)
            {
                // Rethrowing the inner exception lets the typed catch below see the real
                // InputFileException rather than the AggregateException.
                var ex = task.Exception?.InnerException;
                if (ex != null)
                {
                    throw ex;
                }
            }

            // No versions means no dialog at all; the caller receives no callback.
            var versions = task.Result?.AsList();
            if (versions is not { Count: > 0 })
            {
                return;
            }

            // Hide-minor defaults on only when the setting is on AND every version is an
            // actual SharePoint version (an explicit SharePointFileDescriptor).
            var hideMinor = mSettings.IsSharePointHideMinorVersionsByDefaultEnabled
                && versions.All(v => v is Dms.SharePoint.Adapters.SharePointFileDescriptor);

            applySelection(showDialog(versions, hideMinor));
        }
        catch (InputFileException ex)
        {
            // Load failures get a user-visible message; unexpected ones are only logged and
            // forwarded.
            sLog.Error("Unable to load file versions", ex);
            ExceptionsPubSub.Instance.RequestHandling(ex);
            mErrorDialog.Error(ex.Message);
        }
        catch (Exception ex)
        {
            sLog.Error("Unexpected error while loading file versions", ex);
            ExceptionsPubSub.Instance.RequestHandling(ex);
        }
        finally
        {
            setLoading(false);
        }
    }
}
