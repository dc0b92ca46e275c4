/*
 * Runs a batch of document comparisons from one launch and then offers bulk actions on their
 * results. The constructor gives each original/modified pair in the input context its own rooted
 * scope, execution manager and per-row progress view model. OnLoaded registers every row's steps
 * and starts all the comparisons, then waits for them together. When they end, the finished flag
 * and property notifications flip the view to its ready state, and the view model checks whether a
 * combined departures table can be built from the collected results. Selected rows can then be
 * saved as a ZIP or other outputs. The combined table can be saved, passed to a next-step
 * exporter, or opened in a departures tab whose callbacks lead back into this class. Cancellation
 * and disposal reach every per-pair scope.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Autofac.Core;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Lornetec.CompareRunner;
using Lornetec.CompareRunner.Messages;
using Lornetec.CompareRunner.PDFCompare;
using Lornetec.CompareTool.Activation;
using Lornetec.CompareTool.ComparisonDisplay;
using Lornetec.CompareTool.ComparisonDisplay.SavingDialog;
using Lornetec.CompareTool.ComparisonDisplay.Services;
using Lornetec.CompareTool.ComparisonExecution.Tasks;
using Lornetec.CompareTool.ComparisonProgress.BulkSaveProgress;
using Lornetec.CompareTool.ComparisonProgress.ComparisonResults;
using Lornetec.CompareTool.CompareSelector;
using Lornetec.CompareTool.Configuration;
using Lornetec.CompareTool.CustomControls;
using Lornetec.CompareTool.CustomControls.DisplayStep;
using Lornetec.CompareTool.DeparturesViewer;
using Lornetec.CompareTool.Exporters.Configuration;
using Lornetec.CompareTool.Exporters.Preparation;
using Lornetec.CompareTool.InputFile;
using Lornetec.CompareTool.Ioc;
using Lornetec.CompareTool.Notifications;
using Lornetec.CompareTool.Profiles;
using Lornetec.CompareTool.SettingsUi;
using Lornetec.CompareTool.SettingsUi.QuickCompareSettings;
using Lornetec.ComparisonData.Reporting;
using Lornetec.DesktopCommunicationUtils;
using Lornetec.Dms;
using Lornetec.Dms.InputFile;
using Lornetec.Docx.Common.Settings;
using Lornetec.ExceptionHandling;
using Lornetec.Ioc;
using Lornetec.Utilities.NetFramework.Windows;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;
using log4net;
using QuickCompareSettings = Lornetec.CompareTool.SettingsUi.QuickCompareSettings;

namespace Lornetec.CompareTool.ComparisonProgress.MultipleComparisonProgress;

/// <summary>
/// Shared state is touched both from UI-thread handlers and from thread-pool work started with
/// Task.Run, so the cross-thread flags below are volatile.
/// </summary>
public class MultipleComparisonProgressViewModel : LornetecViewModelBase, IComparisonProgressViewModel, IDisposable
{
    // ========= 1) Static Fields =========
    private static readonly ILog Log = log4net.LogManager.GetLogger(typeof(MultipleComparisonProgressViewModel));

    // ========= 2) Instance Fields (non-service) =========
    private readonly CancellationTokenSource _cts = new();

    // Mutable state
    private List<IndividualComparisonProgressViewModel>? _comparisonsByColumn;
    /// <summary>
    /// Set at most once, by CancelIfRunning. It is read by Success, by the auto-open check and by
    /// the failure reason sent to the shell when auto-open does not happen.
    /// </summary>
    private volatile bool _isCancelRequested;
    /// <summary>
    /// Set in the finally block of MonitorComparisonCompletionAsync, so it becomes true whether the
    /// run succeeded, threw or was cancelled. It gates the close confirmation, CancelIfRunning and
    /// the bulk actions.
    /// </summary>
    private volatile bool _isComparisonFinished;
    /// <summary>
    /// Backing field for IsSaveInProgress, which OnSaveZip uses as its re-entry guard.
    /// </summary>
    private volatile bool _isSaveInProgress;
    /// <summary>
    /// 0 until the first OnLoaded call swaps it to 1 with Interlocked.Exchange. Later Loaded events
    /// therefore neither register steps twice nor start the comparisons again.
    /// </summary>
    private int _lazyConstructorIsCalled;
    /// <summary>
    /// These command fields are created lazily by their properties. RefreshCombinedDtCommands uses
    /// null-conditional calls, so commands that were never read are simply skipped.
    /// </summary>
    private CommunityToolkit.Mvvm.Input.RelayCommand? _cancelCommand;
    private CommunityToolkit.Mvvm.Input.RelayCommand? _saveCombinedDtDocxCommand;
    private CommunityToolkit.Mvvm.Input.RelayCommand? _saveCombinedDtXlsxCommand;
    private CommunityToolkit.Mvvm.Input.RelayCommand? _openCombinedTableCommand;
    /// <summary>
    /// Created eagerly in the constructor, unlike the lazily built commands above, so BulkSaveCmd
    /// always returns the same instance.
    /// </summary>
    private readonly ICommand _bulkSaveCommand;
    private bool _isDisposed;
    /// <summary>
    /// Stays false until UpdateCombinedDtButtonState runs after every comparison has completed
    /// without a fault. Every combined-table path returns early while it is false.
    /// </summary>
    private bool _canExportCombinedDt;
    private bool _isCombinedDtExportInProgress;
    /// <summary>
    /// Written only in UpdateCombinedDtButtonState, after at least one result exists, and false
    /// until then. Request building and telemetry read it to choose between the one-to-many and
    /// timeline shapes.
    /// </summary>
    private bool _layoutIsOneToMany;

    // ========= 3) Service Fields =========
    private readonly IWindowConfigurationProvider _windowConfigurationProvider;
    private readonly IDispatcherWrapper _dispatcherWrapper;
    private readonly IDialogService _dialogService;
    public readonly ComparisonLaunchSettings LauncherSettings;
    private readonly INotificationManager _notificationManager;
    private readonly BulkExportOutputDialogService _bulkExportOutputDialogService;
    private readonly ComparisonInputFileContext _comparisonInputFileContext;
    private readonly InputFileLoaderServiceWrapper _fileLoaderService;
    private readonly FilesZipper _filesZipper;
    private readonly IInitialNavigationPathResolver _initialNavigationPathResolver;
    private readonly IEnumerable<IOutputExporter> _exporters;
    private readonly ITempFileFactory _tempFileFactory;
    /// <summary>
    /// Used as the root for every per-pair scope and to resolve the TabId sent in the wizard-step
    /// message.
    /// </summary>
    private readonly IocContainer _container;
    private readonly IDesktopSettingsProvider _desktopSettingsProvider;
    /// <summary>
    /// Kept as a factory so licensed features are evaluated when a departures tab opens, not when
    /// this view model is built.
    /// </summary>
    private readonly Func<LicensedFeatures> _licensedFeatures;
    /// <summary>
    /// One scope per input pair, added in the same order as the rows in BulkCompareList.
    /// CancelIfRunning cancels them all and Dispose disposes them all.
    /// </summary>
    private readonly List<ComparisonRunScope> _comparisonRunScopes = new();
    /// <summary>
    /// Each row adds its result here through the callback passed in the constructor. Rows may
    /// report from different threads, so the bag's order means nothing;
    /// BuildCombinedDeparturesTableRequest re-sorts it by input order.
    /// </summary>
    private readonly ConcurrentBag<IComparisonResult> _bulkComparisonResults = new();
    private readonly IRunnersService _runnersService;
    private readonly IIdealDataService _idealDataService;
    private readonly IShellManager _shellManager;
    private readonly IExportOptionsBuilder _combinedDepartureExportOptionsBuilder;
    private readonly IRedlineProfilesService _redlineProfilesService;

    // ========= 4) DTOs / Nested Types =========
    private readonly record struct PerPairReports(FilePath ChangesReport, FilePath Comments);
    /// <summary>
    /// Factory signature taking the launch settings, the input file context and a compare
    /// descriptor.
    /// </summary>
    public delegate MultipleComparisonProgressViewModel Factory(
        ComparisonLaunchSettings launcherSettings,
        ComparisonInputFileContext comparisonInputFileContext,
        QuickCompareSettings.CompareDescriptor compareDescriptor);
    
    // ========= 5) Events =========
    public event EventHandler? Cancelled;
    public event EventHandler<ComparisonCompletedEventArgs>? Completed;
    /// <summary>
    /// Together with the next two events, this is raised from departures-tab callbacks and always
    /// marshalled to the UI thread through the dispatcher wrapper.
    /// </summary>
    public event EventHandler? ReturnToLauncherRequested;
    public event EventHandler? RecompareRequested;
    public event EventHandler<string>? SetProfileRequested;

    // ========= 6) Public State =========
    
    public string Title => !Success ? Culture.ComparisonProgress.Bulk_Title_InProgress : Culture.ComparisonProgress.Bulk_Title_Finished;

    // ========= 7) Constructors =========
    
    public MultipleComparisonProgressViewModel(
        IWindowConfigurationProvider windowConfigurationProvider,
        IDispatcherWrapper dispatcherWrapper,
        IDialogService dialogService,
        ComparisonLaunchSettings launcherSettings,
        DisplayStepListViewModel taskListsViewModel,
        TaskProgressService progressSource,
        INotificationManager notificationManager,
        BulkExportOutputDialogService bulkExportOutputDialogService,
        ComparisonInputFileContext comparisonInputFileContext,
        InputFileLoaderServiceWrapper inputFileLoaderService,
        FilesZipper filesZipper,
        IInitialNavigationPathResolver initialNavigationPathResolver,
        IEnumerable<IOutputExporter> exporters,
        ITempFileFactory tempFileFactory,
        IocContainer container,
        IDesktopSettingsProvider desktopSettingsProvider,
        Func<LicensedFeatures> licensedFeatures,
        ExportTargetsPreparer comparisonExportPreparer,
        IShellManager shellManager,
        IRunnersService runnersService,
        IIdealDataService idealDataService,
        IExportOptionsBuilder exportOptionsBuilder,
        IRedlineProfilesService redlineProfilesService) : base(windowConfigurationProvider)
    {
        _windowConfigurationProvider = windowConfigurationProvider;
        _dispatcherWrapper = dispatcherWrapper;
        DisplayStepListViewModel = taskListsViewModel;
        ProgressSource = progressSource;

        //Services
        LauncherSettings = launcherSettings;
        _dialogService = dialogService;
        _notificationManager = notificationManager;
        _bulkExportOutputDialogService = bulkExportOutputDialogService;
        _comparisonInputFileContext = comparisonInputFileContext;
        _fileLoaderService = inputFileLoaderService;
        _filesZipper = filesZipper;
        _initialNavigationPathResolver = initialNavigationPathResolver;
        _exporters = exporters;
        _tempFileFactory = tempFileFactory;
        _container = container;
        _desktopSettingsProvider = desktopSettingsProvider;
        _licensedFeatures = licensedFeatures;
        _runnersService = runnersService;
        _idealDataService = idealDataService;
        _shellManager = shellManager;
        _combinedDepartureExportOptionsBuilder = exportOptionsBuilder;
        _redlineProfilesService = redlineProfilesService;
        // The lambda starts OnSaveZip and drops its task. Re-entry is blocked by IsSaveInProgress
        // inside the method, not by a CanExecute predicate.
        _bulkSaveCommand = new RelayCommand(() => OnSaveZip());
        BulkCompareList = new ObservableCollection<IndividualComparisonProgressViewModel>();

        // Subscribed before any row is added, so OnBulkCompareListChanged hooks every row's
        // PropertyChanged as it arrives.
        BulkCompareList.CollectionChanged += OnBulkCompareListChanged;
        // A single completed handler is resolved once and shared by every row.
        var completedHandler = container.Resolve<ComparisonCompletedHandler>();

        // One iteration per pair, in input order. For example, three pairs give three scopes,
        // three managers and three rows, and row i matches scope i.
        comparisonInputFileContext.Files.ForEach(files =>
        {
            // Each pair gets the settings returned by CloneForNewComparison rather than the shared
            // LauncherSettings instance.
            var settings = LauncherSettings.CloneForNewComparison();
            // No left or right selection JSON is passed, so the context carries only the two
            // inputs and the cloned settings.
            var context = new ComparisonContext(
                files.Original, 
                files.Modified, 
                settings, 
                LeftSelectionJson: null, 
                RightSelectionJson: null);
            var contextModule = new ComparisonExecutionContextModule(context, LauncherSettings.Descriptor);
            // The rooted scope owns everything resolved for this pair, including the manager. It
            // stays in _comparisonRunScopes so that cancel and dispose can reach it later.
            var comparisonScope = ComparisonRunScope.StartRooted(_container, contextModule);
            _comparisonRunScopes.Add(comparisonScope);
            var manager = comparisonScope.Scope.Resolve<ComparisonExecutionManager>();

            // The last argument is the bag's Add method group, which is how each row feeds its
            // result into _bulkComparisonResults.
            BulkCompareList.Add(new IndividualComparisonProgressViewModel(
                context,
                manager.Steps,
                completedHandler,
                manager,
                ProgressSource,
                comparisonExportPreparer,
                shellManager,
                comparisonScope,
                _bulkComparisonResults.Add));
        });
    }

    // ========= 8) Commands =========
    
    public RelayCommand CancelCmd => _cancelCommand ??= new RelayCommand(Cancel);
    public ICommand BulkSaveCmd => _bulkSaveCommand;
    /// <summary>
    /// Each combined-table command runs its work on the thread pool. CanExecute is false while an
    /// export is in progress, and the IsCombinedDtExportInProgress setter refreshes these
    /// predicates.
    /// </summary>
    public RelayCommand SaveCombinedDtDocx => _saveCombinedDtDocxCommand ??=
        new RelayCommand(() => { _ = Task.Run(() => SaveAndCopyCombinedDepartures(CombinedDeparturesTableFormat.Docx)); },
            () => !IsCombinedDtExportInProgress);
    public RelayCommand SaveCombinedDtXlsx => _saveCombinedDtXlsxCommand ??=
        new RelayCommand(() => { _ = Task.Run(() => SaveAndCopyCombinedDepartures(CombinedDeparturesTableFormat.Xlsx)); },
            () => !IsCombinedDtExportInProgress);
    /// <summary>
    /// Passes true so that an already open departures tab triggers an overwrite question before it
    /// is replaced.
    /// </summary>
    public RelayCommand OpenCombinedTable => _openCombinedTableCommand ??=
        new RelayCommand(() => { _ = Task.Run(() => OpenCombinedDepartures(true)); },
            () => !IsCombinedDtExportInProgress);

    // ========= 9) Public Properties =========

    public bool Success => _isComparisonFinished && !_isCancelRequested;
    /// <summary>
    /// A bulk run has no single result; per-pair results live on the rows and in the result bag.
    /// </summary>
    public IComparisonResult? ComparisonResult => null;
    public DisplayStepListViewModel DisplayStepListViewModel { get; }
    public TaskProgressService ProgressSource { get; }
    public ObservableCollection<IndividualComparisonProgressViewModel> BulkCompareList { get; }
    /// <summary>
    /// Bulk actions appear once the run has finished, even if it was cancelled or failed.
    /// </summary>
    public bool IsBulkActionVisible => _isComparisonFinished;

    /// <summary>
    /// Tri-state summary of the row checkboxes. An empty list gives false, all selected gives true,
    /// none selected gives false, and a mix gives null; for example, two of three selected gives
    /// null.
    /// </summary>
    public bool? SelectAllChecked
    {
        get
        {
            if (BulkCompareList.Count == 0)
            {
                return false;
            }

            if (BulkCompareList.All(item => item.IsSelected))
            {
                return true;
            }

            if (BulkCompareList.All(item => !item.IsSelected))
            {
                return false;
            }

            return null;
        }
        set
        {
            // A null incoming value, the indeterminate state of the checkbox, counts as true, so
            // it selects every row; only an explicit false clears them.
            bool newValue = !value.HasValue || value.Value;
            foreach (var item in BulkCompareList)
            {
                item.IsSelected = newValue;
            }
            // Raised once more after the loop, so bindings refresh even when the list is empty and
            // no row raised anything.
            OnPropertyChanged(nameof(SelectAllChecked));
        }
    }

    /// <summary>
    /// Switches to the ready text in the same finally block that sets the finished flag.
    /// </summary>
    public string HeaderText => _isComparisonFinished ? Culture.ComparisonProgress.Bulk_Header_Ready : Culture.ComparisonProgress.Bulk_Header_InProgress;

    /// <summary>
    /// Maps the launch output type to a localized mode label. An output type not listed falls back
    /// to the enum member's name.
    /// </summary>
    public string ComparisonModeText
    {
        get
        {
            var modeString = LauncherSettings.OutputType switch
            {
                ComparisonOutput.Lornetec => Culture.CompareSelector.SideBySide,
                ComparisonOutput.Redline => Culture.CompareSelector.RedlineInLornetec,
                ComparisonOutput.RedlineDocx => Culture.CompareSelector.RedlineInWord,
                ComparisonOutput.TrackChangesWord => Culture.CompareSelector.TrackedChangesInWord,
                ComparisonOutput.ChangedPages => Culture.CompareSelector.RedlineChangedPages,
                ComparisonOutput.RedlineExcel => Culture.CompareSelector.RedlineInExcel,
                ComparisonOutput.RedlinePowerpoint => Culture.CompareSelector.RedlineInPpt,
                _ => LauncherSettings.OutputType.ToString()
            };
            return $"{Culture.ComparisonProgress.ComparisonMode_Label} {modeString}";
        }
    }

    /// <summary>
    /// Set while a bulk "Save all" ZIP build is running, so further clicks are ignored
    /// until the export finishes.
    /// </summary>
    public bool IsSaveInProgress
    {
        get => _isSaveInProgress;
        private set
        {
            // No-op when the value is unchanged, which avoids redundant notifications.
            if (value == _isSaveInProgress) return;
            _isSaveInProgress = value;
            OnPropertyChanged(nameof(IsSaveInProgress));
            // Also notifies BulkSaveCmd so bindings re-read the command while the save state
            // changes.
            OnPropertyChanged(nameof(BulkSaveCmd));
        }
    }

    private bool CanExportCombinedDt
    {
        get => _canExportCombinedDt;
        set
        {
            // SetProperty returns false when the value is equal, in which case the dependent
            // visibility notification is skipped.
            if (!SetProperty(ref _canExportCombinedDt, value))
            {
                return;
            }

            OnPropertyChanged(nameof(IsCombinedDtExportVisible));
        }
    }

    /// <summary>
    /// Exposed to the view as a read-only mirror of the private CanExportCombinedDt flag.
    /// </summary>
    public bool IsCombinedDtExportVisible => CanExportCombinedDt;

    /// <summary>
    /// Set from thread-pool work during combined-table builds and reset in their finally blocks.
    /// </summary>
    public bool IsCombinedDtExportInProgress
    {
        get => _isCombinedDtExportInProgress;
        set
        {
            if (!SetProperty(ref _isCombinedDtExportInProgress, value))
            {
                return;
            }

            // NotifyCanExecuteChanged should reach WPF bindings on the UI thread. Off that thread
            // the refresh is posted at Background priority instead of being run inline.
            if (_dispatcherWrapper.CheckAccess())
            {
                RefreshCombinedDtCommands();
                return;
            }

            _dispatcherWrapper.BeginInvoke(RefreshCombinedDtCommands, DispatcherPriority.Background);
        }
    }

    /// <summary>
    /// Read only after every comparison task has ended, to decide whether
    /// MonitorComparisonCompletionAsync opens the combined table by itself.
    /// </summary>
    public bool AutoOpenCombinedTableWhenReady { get; set; }

    /// <summary>
    /// Success and failure texts that BulkExportRun uses for the notification shown when a bulk
    /// save completes.
    /// </summary>
    private static BulkExportRun.OutcomeText BulkSavedOutcomeText => new(
        Culture.ComparisonProgress.BulkSavedNotification_Success,
        Culture.ComparisonProgress.BulkSavedNotification_Failure);

    // ========= 10) Lifecycle / IComparisonProgressViewModel Implementation =========

    public void OnLoaded()
    {
        // Only the first caller gets 0 back from the exchange; every later call returns here.
        if (Interlocked.Exchange(ref _lazyConstructorIsCalled, 1) == 1)
        {
            return;
        }

        // Steps are registered before the run starts, so the progress list shows every pair's
        // steps from the outset.
        RegisterProgressSteps();
        // Started without awaiting; the monitor catches and logs its own exceptions.
        _ = MonitorComparisonCompletionAsync();
    }

    /// <summary>
    /// Adds each manager's steps in row order to the shared step list.
    /// </summary>
    private void RegisterProgressSteps()
    {
        foreach (var manager in BulkCompareList.Select(i => i.Manager))
        {
            DisplayStepListViewModel.AddSteps(manager.Steps);
        }
    }

    /// <summary>
    /// Keeps PropertyChanged subscriptions in line with the rows added to or removed from the
    /// collection.
    /// </summary>
    private void OnBulkCompareListChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        if (e.OldItems != null)
        {
            foreach (IndividualComparisonProgressViewModel item in e.OldItems)
            {
                item.PropertyChanged -= OnItemPropertyChanged;
            }
        }

        if (e.NewItems != null)
        {
            foreach (IndividualComparisonProgressViewModel item in e.NewItems)
            {
                item.PropertyChanged += OnItemPropertyChanged;
            }
        }
    }

    private void OnItemPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Only IsSelected changes affect the tri-state SelectAllChecked value; other row
        // properties are ignored.
        if (e.PropertyName == nameof(IndividualComparisonProgressViewModel.IsSelected))
        {
            OnPropertyChanged(nameof(SelectAllChecked));
        }
    }

    /// <summary>
    /// Handles cancellation logic. Fires 'Cancelled' event if the user confirms.
    /// </summary>
    void Cancel()
    {
        // The confirmation is asked only while comparisons are still running. After completion the
        // window closes without a prompt.
        if (!_isComparisonFinished)
        {
            // When this setting is true the warning is skipped and cancellation proceeds directly.
            bool remind = FeatureConfigurationRegistry.NotShowWarningBeforeBulkCompareWindowClose.Value;
            if (!remind)
            {
                // The "don't show again" callback stores the user's choice in the same setting, so
                // later closes skip the dialog.
                var result = _dialogService.AskYesNoQuestion(
                    Culture.ComparisonProgress.Bulk_CloseWarning,
                    onNotShowAgainFunction: DontShowMeAnymore);
                // Both No and a dismissed dialog (null) abort the close.
                if (result != true)
                {
                    return;
                }
            }
        }

        Log.Info("Cancel triggered.");
        CancelIfRunning();
        // Raised even when the run had already finished; then this is simply the close path and
        // CancelIfRunning did nothing.
        Cancelled?.Invoke(this, EventArgs.Empty);
    }

    private void DontShowMeAnymore(bool? dontShowAgain)
    {
        if (dontShowAgain == true)
        {
            FeatureConfigurationRegistry.NotShowWarningBeforeBulkCompareWindowClose.Value = true;
        }
    }
    
    /// <summary>
    /// Runs only once, and only before the run finishes. It cancels this view model's token, which
    /// GeneratePerPairReportsAsync uses, and every per-pair scope.
    /// </summary>
    public void CancelIfRunning()
    {
        if (!_isComparisonFinished && !_isCancelRequested)
        {
            _isCancelRequested = true;
            _cts.Cancel();
            foreach (var scope in _comparisonRunScopes)
                scope.Cancel();
        }
    }

    public void Dispose()
    {
        // Guard so that a second Dispose call does nothing.
        if (_isDisposed)
        {
            return;
        }

        _isDisposed = true;
        try
        {
            CancelIfRunning();
            // Handlers are detached before rows are disposed, so disposal of a row cannot call
            // back into SelectAllChecked.
            BulkCompareList.CollectionChanged -= OnBulkCompareListChanged;
            foreach (var item in BulkCompareList)
            {
                item.PropertyChanged -= OnItemPropertyChanged;
                if (item is IDisposable disposable)
                {
                    disposable.Dispose();
                }
            }

            // Each scope is disposed inside its own try, so one failure is logged and the
            // remaining scopes are still disposed.
            foreach (var scope in _comparisonRunScopes)
            {
                try
                {
                    scope.Dispose();
                }
                catch (Exception e)
                {
                    Log.Warn("Error disposing comparison run.", e);
                }
            }

            _cts.Dispose();
        }
        catch (Exception ex)
        {
            Log.Warn("Exception during dispose.", ex);
        }

        // Reached even when the outer try logged an exception, since that catch does not rethrow.
        GC.SuppressFinalize(this);
    }

    private async Task MonitorComparisonCompletionAsync()
    {
        // The gradual progression stays open for the whole run and is disposed when this method
        // exits.
        using var progressionContext = ProgressSource.BeginGradualProgression();
        // A RunComparison call that throws before returning a task is logged and replaced with a
        // completed task. ToList makes every start happen now, before WhenAll.
        var allComparisonTasks = BulkCompareList.Select(i => {
            try { return i.Manager.RunComparison(i.RunToken); } catch (Exception e) { Log.Error(e); return Task.CompletedTask; }
        }).ToList();
        bool opened = false;
        try
        {
            // WhenAll throws if any comparison faulted or was cancelled. That skips the
            // button-state update and auto-open, so CanExportCombinedDt stays false and opened
            // stays false.
            await Task.WhenAll(allComparisonTasks).ConfigureAwait(false);
            UpdateCombinedDtButtonState();

            // Auto-open additionally requires an exportable result set and no cancellation. It
            // passes false, so no overwrite question is asked.
            if (AutoOpenCombinedTableWhenReady && CanExportCombinedDt && !_isCancelRequested)
            {
                opened = await OpenCombinedDepartures(false).ConfigureAwait(false);
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex);
        }
        finally
        {
            // Set in finally so the view leaves its in-progress state on every path, including
            // faults and cancellation.
            _isComparisonFinished = true;
            // If auto-open was requested but nothing opened, for whatever reason, the shell is
            // told. The reason text depends only on whether cancel was requested.
            if (AutoOpenCombinedTableWhenReady && !opened)
            {
                _shellManager.NotifyDeparturesRerunFailed(
                    _isCancelRequested ? "the re-run was cancelled" : "a comparison failed");
            }
            // Sent after the finished flag is set, so Title already resolves to the finished title
            // when the run succeeded.
            WeakReferenceMessenger.Default.Send(new WizardStepChangedMessage(
                _container.Resolve<TabId>(), this.Title, string.Empty));
            // These notifications are raised together because all four properties depend on the
            // finished flag.
            OnPropertyChanged(nameof(Success));
            OnPropertyChanged(nameof(Title));
            OnPropertyChanged(nameof(HeaderText));
            OnPropertyChanged(nameof(IsBulkActionVisible));
        }
    }

    private async Task OnSaveZip()
    {
        // Re-entry guard for repeated clicks while a save is running.
        if (IsSaveInProgress)
        {
            return;
        }

        // With no rows there is no launch context to read, so there is nothing to save.
        if (!BulkCompareList.Any())
        {
            return;
        }

        // The early returns inside the try still pass through the finally block, which clears this
        // flag.
        IsSaveInProgress = true;
        try
        {
            try
            {
                // The launch context is taken from the first row. It supplies both the dialog's
                // starting directory and the id for the task builder.
                var comparisonLaunchContext = BulkCompareList.First().Manager.ComparisonLaunchContext;
                if (comparisonLaunchContext is null)
                {
                    return;
                }

                var dialogRequestingModeContext = _initialNavigationPathResolver.ResolveInitialDirectory(comparisonLaunchContext);

                // Only checked rows are exported; if none are checked the save ends before the
                // dialog opens.
                var selectedComparisons = BulkCompareList
                    .Where(i => i.IsSelected)
                    .ToList();

                if (!selectedComparisons.Any())
                {
                    return;
                }

                // Distinct redline extensions of the selected rows are passed to the dialog. For
                // example, two DOCX rows and one PDF row give DOCX and PDF.
                List<FileExtension> compareFileExtensions = selectedComparisons
                    .Select(i => i.RedlineExtension)
                    .Distinct()
                    .ToList();

                // A null result means the user cancelled the output dialog.
                MultipleFileSavingRequestParams? exportRequestParams = _bulkExportOutputDialogService.Show(
                    LauncherSettings.Descriptor,
                    dialogRequestingModeContext,
                    compareFileExtensions);

                if (exportRequestParams is null)
                {
                    return;
                }

                var outputs = exportRequestParams.CompareFileTypes.ToReadOnlyCollection<QuickCompareSettings.CompareFileType>();
                // Filled by ResolveLocalFilesAsync with the names of DMS documents it could not
                // fetch. It is reported after the export through HandleFilesNotExported.
                var pathsWithUnavailableDocuments = new List<string>();

                // All export tasks are registered with this builder and share its cancellation
                // token.
                var exportTaskFactory = new TaskStepBuilder(comparisonLaunchContext.Id);

                var cancellationToken = exportTaskFactory.CancellationTokenSource.Token;
                // One export task per selected row, each producing that row's export targets.
                List<Task<List<ExportTarget>>> taskList = selectedComparisons
                    .Select(i => exportTaskFactory.Add(() => i.ExportAsync(outputs, cancellationToken)))
                    .ToList();

                // Runs after every row task has ended. Only tasks that ran to completion add
                // files, so rows that failed or were cancelled are left out of the bundle.
                var allExportsTask = exportTaskFactory.WhenAll(taskList, async () =>
                {
                    var files = taskList
                        .Where(t => t.Status == TaskStatus.RanToCompletion)
                        .SelectMany(t => t.Result)
                        .ToList();

                    if (outputs.Contains(QuickCompareSettings.CompareFileType.Original))
                    {
                        // Originals are de-duplicated by ResourcePath. In a one-to-many set with
                        // one original and three modified files, only one copy of the original is
                        // added.
                        var originals = _comparisonInputFileContext.Files
                            .Select(p => p.Original)
                            .GroupBy(p => p.ResourcePath)
                            .Select(g => g.First())
                            .ToList();
                        files.AddRange(await ResolveLocalFilesAsync(_fileLoaderService, originals, pathsWithUnavailableDocuments, cancellationToken).ConfigureAwait(false));
                    }

                    if (outputs.Contains(QuickCompareSettings.CompareFileType.Modified))
                    {
                        // Same de-duplication for the modified inputs, so a modified file shared
                        // by several pairs is bundled once.
                        var modified = _comparisonInputFileContext.Files
                            .Select(p => p.Modified)
                            .GroupBy(p => p.ResourcePath)
                            .Select(g => g.First())
                            .ToList();
                        files.AddRange(await ResolveLocalFilesAsync(_fileLoaderService, modified, pathsWithUnavailableDocuments, cancellationToken).ConfigureAwait(false));
                    }

                    // The compression option decides how the gathered files are packaged. The ZIP
                    // name carries a local timestamp to the second.
                    return BulkExportRun.ApplyCompression(
                        files,
                        exportRequestParams.CompressionOption,
                        FileName.Parse($"Bulk compare result - {DateTime.Now:yyyy-MM-dd-HHmmss}.zip"),
                        _tempFileFactory,
                        _filesZipper,
                        _dialogService);
                });

                var handler = new BulkExportRun(
                    _windowConfigurationProvider,
                    _dispatcherWrapper,
                    _exporters,
                    _desktopSettingsProvider,
                    _notificationManager,
                    _dialogService);

                // Waits until the progress display has collected every export task and the final
                // collation.
                await handler.ShowProgressAndCollateAsync("Bulk export", exportTaskFactory, ProgressSource, allExportsTask).ConfigureAwait(false);

                HandleFilesNotExported(pathsWithUnavailableDocuments);
                // Maps unfinished row tasks to their display names. The flag is true when the
                // chosen outputs include anything besides the input documents.
                IReadOnlyList<string> failedLabels = BulkExportRun.FailedLabels(
                    taskList, selectedComparisons.Select(i => i.DisplayName).ToList(),
                    IndividualComparisonProgressViewModel.WithoutInputDocuments(outputs).Count > 0);
                // Finalization runs on the thread pool without being awaited, so IsSaveInProgress
                // is cleared before it finishes.
                _ = Task.Run(() => handler.FinalizeExport(
                    "Bulk export",
                    BulkSavedOutcomeText,
                    allExportsTask,
                    exportRequestParams.SelectedExporter,
                    cancellationToken,
                    failedLabels));
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                // The exception is rethrown after logging; the outer finally still clears
                // IsSaveInProgress.
                throw;
            }
        }
        finally
        {
            IsSaveInProgress = false;
        }
    }

    /// <summary>
    /// Resolves a local on-disk copy of every document in <paramref name="inputFiles"/>,
    /// fetching DMS-backed documents through <paramref name="loader"/> so they can be packed
    /// into the export zip exactly like local inputs. Documents that cannot be fetched are
    /// skipped (recorded in <paramref name="unavailable"/>) rather than failing the export.
    /// </summary>
    internal static async Task<List<ExportTarget>> ResolveLocalFilesAsync(
        InputFileLoaderServiceWrapper loader,
        List<IInputFile> inputFiles,
        ICollection<string> unavailable,
        CancellationToken ct)
    {
        var local = new List<ExportTarget>();
        foreach (var input in inputFiles)
        {
            // Already a local on-disk path: no fetch needed.
            if (input is not IDmsInputFile)
            {
                local.Add(new ExportTarget(input.ResourcePath, input.DisplayFileName));
                continue;
            }

            try
            {
                // Only DMS-backed inputs are fetched; the target uses the fetched local path and
                // file name.
                var fetched = await loader.LoadAsync(input, ct).ConfigureAwait(false);
                local.Add(new ExportTarget(fetched.FilePath, fetched.FileName));
            }
            catch (Exception e) when (!ct.IsCancellationRequested)
            {
                // The catch filter lets exceptions through once the token is cancelled, which
                // aborts the whole resolution. Other failures skip just this document.
                Log.Error($"Could not fetch {input.DisplayFileName} for export.", e);
                unavailable.Add(input.DisplayFileName.ToString());
            }
        }

        // Targets keep the input order, minus any documents that failed.
        return local;
    }

    /// <summary>
    /// Enables the combined departures table once results are in, for one-to-many and
    /// timeline sets whose results are all departures tables or redlines.
    /// </summary>
    private void UpdateCombinedDtButtonState()
    {
        // With no reported results there is nothing to combine.
        if (!_bulkComparisonResults.Any())
        {
            CanExportCombinedDt = false;
            return;
        }

        // Stored for later request building and telemetry. Any layout other than one-to-many or
        // timeline disables the combined table.
        _layoutIsOneToMany = _comparisonInputFileContext.Layout == ComparisonLayout.OneToMany;
        bool layoutIsTimeline = _comparisonInputFileContext.Layout == ComparisonLayout.Timeline;
        if (!_layoutIsOneToMany && !layoutIsTimeline)
        {
            CanExportCombinedDt = false;
            return;
        }

        // A single result of any other type disables the combined table for the whole set.
        CanExportCombinedDt = _bulkComparisonResults.All(r =>
            r is DocxDeparturesTableComparisonResult || r is DocxRedlineComparisonResult);
    }

    private void RefreshCombinedDtCommands()
    {
        // Each lazily created command re-evaluates its predicate against
        // IsCombinedDtExportInProgress.
        _openCombinedTableCommand?.NotifyCanExecuteChanged();
        _saveCombinedDtDocxCommand?.NotifyCanExecuteChanged();
        _saveCombinedDtXlsxCommand?.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// Converts one pair's raw change list to the ideal format and generates an inline changes
    /// report and a departures-comments report from it, writing each to a temp JSON file. It
    /// returns null when conversion yields no path or when anything throws, and the caller treats
    /// null as "reports unavailable". Cancelling through _cts aborts the conversion.
    /// </summary>
    private async Task<PerPairReports?> GeneratePerPairReportsAsync(FilePath rawChangeListPath)
    {
        try
        {
            var idealPath = await _idealDataService.TryConvertToIdealFormatAsync(
                rawChangeListPath.ToString(), ComparisonDataFormat.Docx, _cts.Token).ConfigureAwait(false);
            if (string.IsNullOrEmpty(idealPath))
            {
                return null;
            }

            // The same converted JSON feeds both generators, so the two reports describe the same
            // change list.
            var changeListJsonContent = File.ReadAllText(idealPath);
            var reportOptions = new ReportOptions
            {
                ViewType = ReportViewType.Inline,
                IncludeOperationIds = true
            };
            var changesReportJson = ChangesReportGenerator.GenerateJson(changeListJsonContent, reportOptions);
            var departuresCommentsJson = ChangesReportGenerator.GenerateCombinedDeparturesCommentsJson(changeListJsonContent, reportOptions);

            var perPairChangesReport = _tempFileFactory.FromFileName("combined-pair-changes-report.json");
            File.WriteAllText(perPairChangesReport.FilePath, changesReportJson, IoTools.Utf8NoBomLenient);

            var perPairComments = _tempFileFactory.FromFileName("combined-pair-comments.json");
            File.WriteAllText(perPairComments.FilePath, departuresCommentsJson, IoTools.Utf8NoBomLenient);

            return new PerPairReports(perPairChangesReport.FilePath, perPairComments.FilePath);
        }
        catch (Exception ex)
        {
            Log.Warn("Failed to generate per-pair changes report for combined departures deep-linking", ex);
            return null;
        }
    }

    /// <summary>
    /// Builds the combined-table request from every collected result, one column per modified
    /// input. It returns null when a result cannot contribute or a required value is missing.
    /// </summary>
    private async Task<CombinedDeparturesTableRequestBase?> BuildCombinedDeparturesTableRequest(
        CombinedDeparturesTableFormat format,
        DeparturesExportAnnotation[]? annotations = null)
    {
        var rightFiles = new List<FileName>();
        var changeListPaths = new List<FilePath>();
        var clausesPaths = new List<FilePath>();
        var changesReportPaths = new List<FilePath>();
        var commentsPaths = new List<FilePath>();
        bool reportsAvailable = true;
        ContextId? contextId = null;
        RedlineSettings? redlineSettings = null;
        FileName? leftFileName = null;

        // The modified inputs in their original input order define the column order.
        var copies = _comparisonInputFileContext.Files.Select(f => f.Modified).ToList();
        // Results are sorted by where their right input appears in that list, so column order does
        // not depend on completion order. For example, pairs A, B and C finishing as C, A, B still
        // give columns A, B, C. A right input that is not found gets index -1 and sorts first.
        var orderedResults = _bulkComparisonResults.OrderBy(r => copies.IndexOf(r.Ctx.RightInput)).ToList();
        // Maps each column to the row whose Result is that same instance, or null if none matches.
        // OpenCell later uses this map for drill-down.
        _comparisonsByColumn = orderedResults
            .Select(r => BulkCompareList.FirstOrDefault(vm => ReferenceEquals(vm.Result, r)))
            .ToList();
        Log.Info($"Departures drill-down: mapped {_comparisonsByColumn.Count(v => v != null)}/{_comparisonsByColumn.Count} columns to comparisons");

        foreach (var result in orderedResults)
        {
            switch (result)
            {
                case DocxDeparturesTableComparisonResult retained:
                {
                    var response = retained.DeparturesTableResponse;
                    // The first result supplies the context id, redline settings and left file
                    // name; later results only add their own column data.
                    contextId ??= response.RequestContextId;
                    redlineSettings ??= response.RedlineSettings;
                    leftFileName ??= response.LeftFileDisplayName;
                    rightFiles.Add(response.RightFileDisplayName);
                    changeListPaths.Add(response.ChangeListPath);
                    clausesPaths.Add(response.ClausesPath);
                    // Reports are generated one pair at a time. A single failure sets
                    // reportsAvailable to false, which later drops per-pair reports for every
                    // column.
                    var reports = await GeneratePerPairReportsAsync(response.ChangeListPath);
                    if (reports != null)
                    {
                        changesReportPaths.Add(reports.Value.ChangesReport);
                        commentsPaths.Add(reports.Value.Comments);
                    }
                    else
                    {
                        reportsAvailable = false;
                    }

                    break;
                }
                case DocxRedlineComparisonResult redline:
                {
                    // A redline result without a change-list task aborts the whole request, not
                    // just its column.
                    if (redline.ChangeListGenerationTask == null)
                    {
                        Log.Warn("Redline result missing changelist task, skipping combined DT");
                        return null;
                    }

                    // Waits for the redline's change list if it is still being generated.
                    var changeListResponse = await redline.ChangeListGenerationTask;
                    if (changeListResponse.ClausesPath == null)
                    {
                        Log.Warn("Changelist response missing clauses path, skipping combined DT");
                        return null;
                    }

                    // Here the settings come from the pair's redline profile and the names from
                    // the comparison inputs, not from a departures response.
                    contextId ??= changeListResponse.RequestContextId;
                    redlineSettings ??= redline.Ctx.RedlineProfile.RedlineMarkupScheme;
                    leftFileName ??= redline.Ctx.LeftInput.DisplayFileName;
                    rightFiles.Add(redline.Ctx.RightInput.DisplayFileName);
                    changeListPaths.Add(changeListResponse.ChangeListPath);
                    clausesPaths.Add(changeListResponse.ClausesPath);
                    var reports = await GeneratePerPairReportsAsync(changeListResponse.ChangeListPath);
                    if (reports != null)
                    {
                        changesReportPaths.Add(reports.Value.ChangesReport);
                        commentsPaths.Add(reports.Value.Comments);
                    }
                    else
                    {
                        reportsAvailable = false;
                    }

                    break;
                }
                // Any other result type aborts the request.
                default:
                    Log.Warn($"Unexpected result type {result.GetType().Name} for combined DT");
                    return null;
            }
        }

        // A context id and redline settings are always required. A left file name is required only
        // for one-to-many.
        if (contextId == null || redlineSettings == null || (_layoutIsOneToMany && leftFileName == null))
        {
            return null;
        }

        // Per-pair reports are sent only when every column produced both files; otherwise both
        // arrays are null. For example, three columns with two reports give null.
        var perPairChanges = reportsAvailable && changesReportPaths.Count == rightFiles.Count
            ? changesReportPaths.ToArray()
            : null;
        var perPairCommentsPaths = perPairChanges == null ? null : commentsPaths.ToArray();

        // Null status labels and notes become empty strings in the annotations sent to the runner.
        var wireAnnotations = annotations?.Select(a => new CombinedDeparturesAnnotation
        {
            OriginalParagraphIndex = a.OriginalParagraphIndex,
            ColumnIndex = a.ColumnIndex,
            StatusLabel = a.StatusLabel ?? "",
            Note = a.Note ?? "",
            RowKey = a.RowKey
        }).ToArray();

        // User override first, else the default combined template.
        var templateDocx = DeparturesTableTemplateResolver.ResolveDocxTemplate()
                           ?? DeparturesTableTemplateResolver.ResolveDefaultCombinedDocxTemplate();

        // The timeline request also carries the left name, which may be null here because it was
        // only required for one-to-many.
        if (!_layoutIsOneToMany)
        {
            return new TimelineCombinedDeparturesTableRequest(contextId)
            {
                OutputFormat = format,
                RightFileDisplayNames = rightFiles.ToArray(),
                ChangeListPaths = changeListPaths.ToArray(),
                ClausesPaths = clausesPaths.ToArray(),
                RedlineSettings = redlineSettings,
                DeparturesTableTemplateDocx = templateDocx,
                ChangesReportPaths = perPairChanges,
                CommentsReportPaths = perPairCommentsPaths,
                Annotations = wireAnnotations,
                FullClauseText = _desktopSettingsProvider.DeparturesFullClauseText,
                LeftFileDisplayName = leftFileName!
            };
        }

        // AssertNotNull matches the check above, where one-to-many requires a left file name.
        return new OneToManyCombinedDeparturesTableRequest(contextId)
        {
            OutputFormat = format,
            LeftFileDisplayName = leftFileName.AssertNotNull(),
            RightFileDisplayNames = rightFiles.ToArray(),
            ChangeListPaths = changeListPaths.ToArray(),
            ClausesPaths = clausesPaths.ToArray(),
            RedlineSettings = redlineSettings,
            DeparturesTableTemplateDocx = templateDocx,
            ChangesReportPaths = perPairChanges,
            CommentsReportPaths = perPairCommentsPaths,
            Annotations = wireAnnotations,
            FullClauseText = _desktopSettingsProvider.DeparturesFullClauseText
        };
    }

    private void OnExportRequested(string format, DeparturesExportAnnotation[]? annotations)
    {
        // Only "xlsx", in any case, selects XLSX. For example, "XLSX" gives XLSX, while "pdf" or
        // an empty string gives DOCX.
        var tableFormat = string.Equals(format, "xlsx", StringComparison.OrdinalIgnoreCase)
            ? CombinedDeparturesTableFormat.Xlsx
            : CombinedDeparturesTableFormat.Docx;
        _ = Task.Run(() => SaveAndCopyCombinedDepartures(tableFormat, annotations));
    }

    /// <summary>
    /// The next-step handling runs on the thread pool so the departures tab's callback returns at
    /// once.
    /// </summary>
    private void OnDeparturesNextStepChosen(DeparturesNextStepTrigger request)
    {
        _ = Task.Run(() => HandleDeparturesNextStepRequested(request));
    }

    /// <summary>
    /// Next-step handoff from the combined departures table into a registered category:
    /// builds each requested table and hands them to the category's exporter.
    /// </summary>
    private async void HandleDeparturesNextStepRequested(DeparturesNextStepTrigger request)
    {
        // Ignored unless the finished run produced an exportable result set.
        if (!CanExportCombinedDt)
        {
            return;
        }

        // The category id must match an ExporterId member name exactly; anything else is logged
        // and ignored.
        if (!Enum.TryParse<ExporterId>(request.CategoryId, out var exporterId))
        {
            Log.Warn($"Unknown departures next-step category: {request.CategoryId}");
            return;
        }

        // A category whose exporter is not registered is silently ignored.
        var exporter = _exporters.FirstOrDefault(e => e.Id == exporterId);
        if (exporter is null)
        {
            return;
        }

        // From here on the finally block always clears the flag and records telemetry, including
        // on the early returns inside the loop.
        IsCombinedDtExportInProgress = true;
        var saved = false;
        var format = CombinedDeparturesTableFormat.Docx;
        try
        {
            var files = new List<ExportTarget>();
            // One table is built and run per requested option. A missing extension defaults to
            // docx, and the request is rebuilt for each option.
            for (var index = 0; index < request.OptionIds.Count; index++)
            {
                var requestedExtension = index < request.OptionFileExtensions.Count
                    ? request.OptionFileExtensions[index]
                    : "docx";
                format = string.Equals(requestedExtension, "xlsx", StringComparison.OrdinalIgnoreCase)
                    ? CombinedDeparturesTableFormat.Xlsx
                    : CombinedDeparturesTableFormat.Docx;

                var tableRequest = await BuildCombinedDeparturesTableRequest(format, request.Annotations);
                if (tableRequest == null)
                {
                    // An unbuildable request ends the whole handoff, discarding any tables already
                    // built in earlier iterations.
                    return;
                }

                var response = await _runnersService.RunAsync<CombinedDeparturesTableResponse>(tableRequest);
                // A missing or blank option name falls back to "Combined Departures".
                var name = index < request.OptionFileNames.Count && !string.IsNullOrWhiteSpace(request.OptionFileNames[index])
                    ? request.OptionFileNames[index]
                    : "Combined Departures";
                var extension = format == CombinedDeparturesTableFormat.Docx
                    ? FileExtension.Docx
                    : FileExtension.Xlsx;
                files.Add(new ExportTarget(response.OutputPath, new FileName(name, extension)));
            }

            // With no options requested, nothing is exported but telemetry still records a
            // failure.
            if (files.Count == 0)
            {
                return;
            }

            // All built tables go to the chosen exporter in one call.
            exporter.Export(files.ToArray(), null);
            saved = true;
        }
        catch (Exception ex)
        {
            Log.Error("Failed to export combined departures via next step", ex);
            _dialogService.Error(string.IsNullOrWhiteSpace(ex.Message) ? Culture.Messages.Error_Export_Unknown : ex.Message);
        }
        finally
        {
            IsCombinedDtExportInProgress = false;
            // Telemetry records the last format used; it stays DOCX when no option ran.
            TrackCombinedDeparturesTableExport(format, saved);
        }
    }

    private async void SaveAndCopyCombinedDepartures(CombinedDeparturesTableFormat format, DeparturesExportAnnotation[]? annotations = null)
    {
        // Ignored unless the finished run produced an exportable result set.
        if (!CanExportCombinedDt)
        {
            return;
        }
        // Disables the three combined-table commands until the finally block clears it.
        IsCombinedDtExportInProgress = true;
        var saved = false;
        try
        {
            var request = await BuildCombinedDeparturesTableRequest(format, annotations);
            if (request == null)
            {
                return;
            }

            var response = await _runnersService
                .RunAsync<CombinedDeparturesTableResponse>(request);

            var extension = format == CombinedDeparturesTableFormat.Docx
                ? FileExtension.Docx
                : FileExtension.Xlsx;
            // The saved file is always named "Combined Departures" with the extension of the
            // chosen format.
            ExportTarget target = new(response.OutputPath, new FileName("Combined Departures", extension));
            // First throws if no Save exporter is registered; the catch below then shows an error
            // dialog.
            var exporter = _exporters.First(e => e.Id == ExporterId.Save);
            exporter.Export(new[] { target }, null);
            saved = true;
        }
        catch (Exception ex)
        {
            Log.Error("Failed to export combined departures table", ex);
            _dialogService.Error(string.IsNullOrWhiteSpace(ex.Message) ? Culture.Messages.Error_Export_Unknown : ex.Message);
        }
        finally
        {
            IsCombinedDtExportInProgress = false;
            // Telemetry is recorded on every path, with saved true only after the exporter call
            // returned.
            TrackCombinedDeparturesTableExport(format, saved);
        }
    }

    private void TrackCombinedDeparturesTableExport(CombinedDeparturesTableFormat format, bool success)
    {
        try
        {
            // The mode depends only on the one-to-many flag, so any other layout is recorded as
            // timeline.
            var mode = _layoutIsOneToMany
                ? CombinedDeparturesTableMode.OneToMany
                : CombinedDeparturesTableMode.Timeline;
            var loggingDto = LoggingDtoBuilder.BuildForCombinedDeparturesTableExport(
                format.ToString(),
                mode.ToString(),
                success,
                LauncherSettings.Id,
                LauncherSettings.CompareSelectorSessionId);
            // A failure in building or sending telemetry is logged and never reaches the export
            // that triggered it.
            TrackInsightsPubSub.Instance.TrackCustomRequest(loggingDto);
        }
        catch (Exception ex)
        {
            Log.Error("TrackCombinedDeparturesTableExport", ex);
        }
    }

    /// <summary>
    /// Builds the combined departures table and opens it in a departures tab, asking first
    /// when <paramref name="confirmOverwrite"/> is set and a departures tab is already open.
    /// </summary>
    private async Task<bool> OpenCombinedDepartures(bool confirmOverwrite = false)
    {
        // Returning false here also makes MonitorComparisonCompletionAsync notify the shell that
        // the auto-open failed.
        if (!CanExportCombinedDt)
        {
            return false;
        }

        // The overwrite question is shown through the dispatcher because this runs on the thread
        // pool. Declining returns false without building anything.
        if (confirmOverwrite && _shellManager.IsDeparturesTabOpen() &&
            _dispatcherWrapper.Run(() => _dialogService.AskYesNoQuestion(
                Culture.ComparisonProgress.CombinedDt_OverwriteWarning)) != true)
        {
            return false;
        }

        IsCombinedDtExportInProgress = true;
        try
        {
            // The in-app tab uses the JSON format, unlike the DOCX and XLSX saves.
            var request = await BuildCombinedDeparturesTableRequest(CombinedDeparturesTableFormat.Json);
            if (request == null)
            {
                return false;
            }

            var response = await _runnersService
                .RunAsync<CombinedDeparturesTableResponse>(request);

            // Licensed features are read now, and only exporters enabled for the desktop source
            // become next-step categories.
            var clauseFormatAmendmentContext = _licensedFeatures();
            var desktopExporters = _exporters.Where(e => clauseFormatAmendmentContext.IsActionEnabled(e.Id, ActionSource.Desktop)).ToList();
            var nextStepCategories = _combinedDepartureExportOptionsBuilder.BuildForCombinedDepartures(desktopExporters).ToList();
            // Offers every redline profile name, along with the profile name from the current
            // launch settings.
            var profiles = new ReadOnlyBox<List<string>, string>(
                _redlineProfilesService.GetProfiles().Select(profile => profile.Name).ToList(),
                LauncherSettings.RedlineProfile.Name);
            // The callbacks route drill-down, export, navigation, next-step, recompare and profile
            // requests from the tab back into this view model.
            _shellManager.OpenDeparturesTab(response.OutputPath.ToString(), new DeparturesViewerCallbacks(
                OpenCell,
                OnExportRequested,
                RequestReturnToLauncher,
                OnDeparturesNextStepChosen,
                RequestRecompare,
                RequestSetProfile),
                nextStepCategories,
                profiles);
            return true;
        }
        catch (Exception ex)
        {
            Log.Error("Failed to open combined departures table", ex);
            _dialogService.Error(string.IsNullOrWhiteSpace(ex.Message)
                ? Culture.Messages.Error_Export_Unknown
                : ex.Message);
            return false;
        }
        finally
        {
            // Cleared on success, on a null request and on failure alike.
            IsCombinedDtExportInProgress = false;
        }
    }

    /// <summary>
    /// Opens the individual comparison's own viewer for a drill-down cell, on the UI thread.
    /// </summary>
    private void OpenCell(int column, string[] ops)
    {
        // The column count is logged as -1 when no request has been built yet, so no column map
        // exists.
        Log.Info($"Departures drill-down: openCell column={column}, ops={ops.Length}, columns={_comparisonsByColumn?.Count ?? -1}");
        _dispatcherWrapper.Run(() =>
        {
            // Columns outside the map, or clicks before any request was built, are ignored.
            if (_comparisonsByColumn == null || column < 0
                || column >= _comparisonsByColumn.Count)
            {
                return;
            }

            var comparison = _comparisonsByColumn[column];
            // A null entry means no row's Result matched this column when the map was built.
            if (comparison == null)
            {
                Log.Warn($"Departures drill-down: no comparison mapped to column {column}");
                return;
            }

            comparison.OpenViewer(ops);
        });
    }

    private void RequestReturnToLauncher()
    {
        // The event is raised on the UI thread because the call arrives from the departures tab.
        _dispatcherWrapper.Run(() => ReturnToLauncherRequested?.Invoke(this, EventArgs.Empty));
    }

    private void RequestRecompare()
    {
        _dispatcherWrapper.Run(() => RecompareRequested?.Invoke(this, EventArgs.Empty));
    }

    private void RequestSetProfile(string name)
    {
        _dispatcherWrapper.Run(() => SetProfileRequested?.Invoke(this, name));
    }

    private void HandleFilesNotExported(IReadOnlyList<string> filesNotExported)
    {
        // With nothing missing, no warning is shown.
        if (filesNotExported.Count == 0)
        {
            return;
        }

        // Duplicate names are removed and the rest are listed one per line in the localized format
        // string.
        var message = string.Format(
            System.Globalization.CultureInfo.CurrentCulture,
            Culture.Messages.Warning_SomeDocumentsNotExported_Format,
            string.Join(Environment.NewLine, filesNotExported.Distinct()));
        // The warning dialog is shown on the UI thread, since this runs after an awaited export.
        _dispatcherWrapper.Run(() => _dialogService.Warn(message));
    }
}
