/*
 * Backs the recent-files pane. It rebuilds the row view models from the recent-documents service
 * when the pane opens, and again when the stored data changes while it is open. Its commands add
 * the selected rows to the left, right or timeline slot. Configure supplies the callback that
 * receives resolved files and the layout query; until then the callback is skipped and the layout
 * reads as Single. An add resolves the selected identifiers on a worker thread and hands the
 * results to the callback through the dispatcher, while IsResolvingFiles blocks overlapping adds.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Lornetec.CompareTool.InputFile;
using Lornetec.CompareTool.Recent;
using Lornetec.Culture;
using Lornetec.Dms.InputFile;
using log4net;
using Lornetec.Utilities.NetFramework.Windows;
using Lornetec.Utilities.NetStandard.Text;
using Lornetec.WPF.Extensions;

namespace Lornetec.CompareTool.CompareSelector.RecentDocuments;

public sealed class RecentFilesPaneViewModel : ObservableObject, IDisposable
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(RecentFilesPaneViewModel));

    private readonly IRecentDocumentsService _recentDocumentsService;
    private readonly IDispatcherWrapper _dispatcherWrapper;
    private readonly IInputResourceIdentifierResolverService _resourceIdentifierResolverService;
    private readonly IDialogService _dialogService;
    /// <summary>
    /// Cancelled in Dispose, so a resolution already in flight delivers nothing afterwards.
    /// </summary>
    private readonly CancellationTokenSource _disposeCancellation = new();

    private Action<RecentFilesPaneAddTarget, IList<IInputFile>>? _addFiles;
    private Func<ComparisonLayout>? _getLayout;
    private bool _isDisposed;
    private bool _isOpen;
    /// <summary>
    /// Sent with the close event to report whether anything was added during this opening.
    /// </summary>
    private bool _hasAddedFilesSinceOpen;
    private bool _isResolvingFiles;
    /// <summary>
    /// Kept so the close event reports the same source as the matching open event.
    /// </summary>
    private RecentFilesDialogSource _openSource;

    public RecentFilesPaneViewModel(
        IRecentDocumentsService recentDocumentsService,
        IDispatcherWrapper dispatcherWrapper,
        IInputResourceIdentifierResolverService inputResourceIdentifierResolverService,
        IDialogService dialogService)
    {
        _recentDocumentsService = recentDocumentsService;
        _dispatcherWrapper = dispatcherWrapper;
        _resourceIdentifierResolverService = inputResourceIdentifierResolverService;
        _dialogService = dialogService;
        _recentDocumentsService.DataUpdated += RecentDocumentsService_OnDataUpdated;
        
        DismissCommand = new RelayCommand(Dismiss);
        AddLeftCommand = new RelayCommand(
            AddSelectedToLeftSlot,
            CanAddSelectedFiles);
        AddRightCommand = new RelayCommand(
            AddSelectedToRightSlot,
            CanAddSelectedFiles);
        AddTimelineCommand = new RelayCommand(
            AddSelectedToTimelineSlot,
            CanAddSelectedFiles);
    }

    public ObservableCollection<RecentFileViewModel> RecentFiles { get; } = [];
    public IRelayCommand DismissCommand { get; }
    public IRelayCommand AddLeftCommand { get; }
    public IRelayCommand AddRightCommand { get; }
    public IRelayCommand AddTimelineCommand { get; }

    public bool IsOpen
    {
        get => _isOpen;
        private set
        {
            // IsClosed is derived, so it is notified only when IsOpen actually changes.
            if (!SetProperty(ref _isOpen, value)) return;
            OnPropertyChanged(nameof(IsClosed));
        }
    }
    public bool IsClosed => !IsOpen;

    public bool HasRecentFiles => RecentFiles.Any();
    public bool HasSelectedFiles => RecentFiles.Any(f => f.IsSelected);
    /// <summary>
    /// When files are selected, exactly one of the side or timeline action sets is shown, chosen by
    /// the current layout.
    /// </summary>
    public bool ShowSideAddActions =>
        HasSelectedFiles && CurrentLayout != ComparisonLayout.Timeline;
    public bool ShowTimelineAddAction =>
        HasSelectedFiles && CurrentLayout == ComparisonLayout.Timeline;

    public bool IsResolvingFiles
    {
        get => _isResolvingFiles;
        private set
        {
            if (!SetProperty(ref _isResolvingFiles, value)) return;
            // CanExecute of the add commands depends on this flag, so the commands are re-queried
            // whenever it changes.
            NotifyAddActionAvailabilityChanged();
        }
    }

    public void Configure(
        Action<RecentFilesPaneAddTarget, IList<IInputFile>> addFiles,
        Func<ComparisonLayout> getLayout)
    {
        _addFiles = addFiles;
        _getLayout = getLayout;
        NotifyAddActionAvailabilityChanged();
    }

    public void Open(RecentFilesDialogSource source)
    {
        _openSource = source;
        _hasAddedFilesSinceOpen = false;
        // The list is rebuilt before IsOpen is raised, so it is already current when the open
        // state changes.
        RefreshRecentFiles();
        IsOpen = true;
        SlotBrowseService.EmitRecentFilesDialogOpened(source);
    }

    public void Toggle(RecentFilesDialogSource source)
    {
        if (IsOpen) Dismiss();
        else Open(source);
    }
    
    public void NotifyLayoutChanged() => NotifyAddActionAvailabilityChanged();

    private void Dismiss()
    {
        IsOpen = false;
        SlotBrowseService.EmitRecentFilesDialogClosed(
            _openSource,
            _hasAddedFilesSinceOpen);
    }

    private void RecentDocumentsService_OnDataUpdated(object? sender, EventArgs args)
    {
        // Updates that arrive while the pane is closed are ignored; Open always refreshes, so
        // nothing is missed.
        if (!IsOpen) return;
        // The rebuild goes through the dispatcher wrapper because RecentFiles is an observable
        // collection bound to the UI.
        _dispatcherWrapper.Run(RefreshRecentFiles);
    }

    private void RefreshRecentFiles()
    {
        // Preserve the current selection across the rebuild by identifier.
        var selectedUrls = RecentFiles
            .Where(f => f.IsSelected)
            .Select(f => f.RecentFile.Url)
            .ToHashSet(StringComparer.Ordinal);
        // Handlers are detached from the old rows before clearing, so discarded rows stop
        // notifying this view model.
        foreach (var file in RecentFiles) file.PropertyChanged -= RecentFile_OnPropertyChanged;
        RecentFiles.Clear();
        foreach (var recentFile in _recentDocumentsService.GetFromLocalStorage())
        {
            // IsSelected is set before the handler is attached, so restoring a selection raises no
            // per-row notification; one notification follows the loop. Example: if rows A and C
            // were selected and the service now returns A, B, C and D, the new A and C rows start
            // selected.
            var viewModel = new RecentFileViewModel(recentFile)
            {
                IsSelected = selectedUrls.Contains(recentFile.Url)
            };
            viewModel.PropertyChanged += RecentFile_OnPropertyChanged;
            RecentFiles.Add(viewModel);
        }
        OnPropertyChanged(nameof(HasRecentFiles));
        NotifyAddActionAvailabilityChanged();
    }
    
    private void RecentFile_OnPropertyChanged(object? sender, PropertyChangedEventArgs args)
    {
        // Only selection changes affect which add actions are available.
        if (args.PropertyName != nameof(RecentFileViewModel.IsSelected)) return;

        NotifyAddActionAvailabilityChanged();
    }

    private bool CanAddSelectedFiles() =>
        HasSelectedFiles && !IsResolvingFiles;

    private void AddSelectedToLeftSlot() =>
        AddSelectedRecentFiles(RecentFilesPaneAddTarget.Left);

    private void AddSelectedToRightSlot() =>
        AddSelectedRecentFiles(RecentFilesPaneAddTarget.Right);

    private void AddSelectedToTimelineSlot() =>
        AddSelectedRecentFiles(RecentFilesPaneAddTarget.Timeline);

    private void AddSelectedRecentFiles(
        RecentFilesPaneAddTarget target)
    {
        if (_isDisposed) return;
        var resourceIdentifiers = RecentFiles
            .Where(f => f.IsSelected)
            .Select(f => f.RecentFile.Url)
            .ToList();
        // Returns when nothing is selected, or when a resolution is still running and the method
        // is reached before the commands are re-queried.
        if (resourceIdentifiers.Count == 0 || IsResolvingFiles) return;
        var timing = FileAddTiming.Start(Log, "recent add click");
        IsResolvingFiles = true;
        // The token is captured now so the dispatched continuation can check for disposal after
        // the add has started.
        var cancellation = _disposeCancellation.Token;

        // Resolution runs on a worker thread. The callback, the error dialog and the
        // IsResolvingFiles reset are all run back through the dispatcher.
        Task.Run(() =>
        {
            timing.Mark("resolve started");
            var inputFiles = ResolveRecentFiles(resourceIdentifiers);
            timing.Mark($"resolved {inputFiles.Count} file(s)");
            _dispatcherWrapper.Run(() =>
            {
                timing.Mark("UI dispatch started");
                // After disposal the results are dropped, and IsResolvingFiles is not reset.
                if (_isDisposed || cancellation.IsCancellationRequested) return;
                try
                {
                    // The error appears only when no selected file resolved; otherwise the files
                    // that did resolve are added. Example: with three selected and one failing,
                    // two are added and no dialog is shown.
                    if (inputFiles.Count == 0)
                    {
                        _dialogService.Error(Lornetec.Culture.CompareSelector.RecentFilesResolveFailed);
                        return;
                    }
                    _addFiles?.Invoke(target, inputFiles);
                    _hasAddedFilesSinceOpen = true;
                    timing.Mark("file(s) added");
                    timing.MarkWhenRendered("slot rendered");
                }
                finally
                {
                    // The reset sits in finally, so an exception from the callback still
                    // re-enables the add commands.
                    IsResolvingFiles = false;
                }
            });
        });
    }

    private List<IInputFile> ResolveRecentFiles(IEnumerable<string> resourceIdentifiers)
    {
        var resolvedFiles = new List<IInputFile>();
        foreach (var resourceIdentifier in resourceIdentifiers)
        {
            // Each identifier is resolved independently. An exception is logged and skipped, and a
            // null result is dropped, so the returned list can be shorter than the input.
            try
            {
                var inputFile = _resourceIdentifierResolverService.Resolve(resourceIdentifier);
                if (inputFile != null) resolvedFiles.Add(inputFile);
            }
            catch (Exception exception)
            {
                Log.Warn(
                    $"Recent file resolution failed for '{LinkRedaction.ForLog(resourceIdentifier)}'.",
                    exception);
            }
        }
        return resolvedFiles;
    }
    
    /// <summary>
    /// Selection, layout and resolving state all feed these properties and commands, so any change
    /// to one of them must go through here.
    /// </summary>
    private void NotifyAddActionAvailabilityChanged()
    {
        OnPropertyChanged(nameof(HasSelectedFiles));
        OnPropertyChanged(nameof(ShowSideAddActions));
        OnPropertyChanged(nameof(ShowTimelineAddAction));
        AddLeftCommand.NotifyCanExecuteChanged();
        AddRightCommand.NotifyCanExecuteChanged();
        AddTimelineCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// The layout falls back to Single before Configure runs and after Dispose.
    /// </summary>
    private ComparisonLayout CurrentLayout => _getLayout?.Invoke() ?? ComparisonLayout.Single;

    public void Dispose()
    {
        // Repeated calls return early, so the token source is cancelled and disposed only once.
        if (_isDisposed) return;
        _isDisposed = true;
        _disposeCancellation.Cancel();
        _disposeCancellation.Dispose();
        _addFiles = null;
        _getLayout = null;
        _recentDocumentsService.DataUpdated -= RecentDocumentsService_OnDataUpdated;
        // Rows are detached here because the list itself is not cleared.
        foreach (var file in RecentFiles) file.PropertyChanged -= RecentFile_OnPropertyChanged;
    }
}
