/*
 * Runs the comparison-progress step, either inside a wizard or started directly for a tab, and
 * decides what happens when a comparison ends. OnTransitedTo and StartExternal store the launch
 * settings, input and descriptor. They open a child IoC scope that registers this tab's id, build
 * a single or multiple progress view model depending on how many file pairs there are, and
 * subscribe to its events. When a single comparison succeeds, the completion handler's result
 * chooses between the viewer, direct export, or a follow-up action, and the tab then closes or
 * steps back. Return, recompare and profile requests from the multiple view model reuse the stored
 * settings, so one of the two start methods must have run first.
 */
using System.Threading.Tasks;
using Autofac;
using CommunityToolkit.Mvvm.Messaging;
using Lornetec.CompareTool.BackgroundWorker.Models;
using Lornetec.CompareTool.ComparisonDisplay;
using Lornetec.CompareTool.ComparisonPostProcessors;
using Lornetec.CompareTool.ComparisonProgress.ComparisonResults;
using Lornetec.CompareTool.ComparisonProgress.MultipleComparisonProgress;
using Lornetec.CompareTool.Configuration;
using Lornetec.CompareTool.CompareSelector;
using Lornetec.CompareTool.CompareSelector.DirectExportDialog;
using Lornetec.CompareTool.MvvmWizard.AttributesAndInterfaces;
using Lornetec.CompareTool.MvvmWizard.Classes;
using Lornetec.CompareTool.Profiles;
using static Lornetec.CompareTool.Resources;
using Lornetec.CompareTool.SettingsUi.QuickCompareSettings;
using Lornetec.Culture;
using Lornetec.Dms;
using Lornetec.Ioc;
using Lornetec.Utilities.NetFramework;
using Lornetec.Utilities.NetFramework.Windows;
using log4net;
using Lornetec.CompareTool.ComparisonPostProcessors.InteractivePostProcessors;

namespace Lornetec.CompareTool.ComparisonProgress;

/// <summary>
/// Implements IDisposable so the current progress view model is unsubscribed and disposed together
/// with the step.
/// </summary>
public sealed class ComparisonProgressWizardStepViewModel : StepViewModelBase, IDisposable
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(ComparisonProgressWizardStepViewModel));

    private readonly IocContainer _container;

    private readonly IDispatcherWrapper _dispatcherWrapper;

    private readonly ComparisonCompletedHandler _comparisonCompletedHandler;

    private readonly IDesktopSettingsProvider _desktopSettingsProvider;

    private readonly IShellManager _shellManager;

    private readonly IDialogService _dialogService;

    private readonly IRedlineProfilesService _redlineProfilesService;

    private readonly DirectExportQuickAction _directExportQuickAction;

    /// <summary>
    /// Identifies the owning tab. It is registered in each child scope and carried by every tab
    /// message and SelectTabRequest this class sends.
    /// </summary>
    private TabId _tabId;

    private IComparisonProgressViewModel? _comparisonProgressViewModel;
    public IComparisonProgressViewModel? ComparisonProgressViewModel
    {
        get => _comparisonProgressViewModel;
        private set => _comparisonProgressViewModel = value;
    }

    /// <summary>
    /// True when the input has more than one file pair. It selects the multiple progress view
    /// model, skips completion post-processing, and sends back navigation to the CompareSelector
    /// step.
    /// </summary>
    private bool _bulkCompare;
    public bool BulkCompare
    {
        get => _bulkCompare;
        private set => _bulkCompare = value;
    }

    /// <summary>
    /// Set only by CloseTab(true) when a TransitionController exists. OnTransitedFrom reads it once
    /// to redirect a single comparison's back step to the CompareSelector.
    /// </summary>
    private bool _returnRequested;

    /// <summary>
    /// Settings for the comparison in flight, kept so a departures viewer
    /// re-run can start from the same launch.
    /// </summary>
    private ComparisonLaunchSettings? _launchSettings;

    /// <summary>
    /// The descriptor of the comparison in flight, kept so a departures viewer
    /// re-run can start from the same request shape.
    /// </summary>
    private CompareDescriptor? _descriptor;

    /// <summary>
    /// The binding-time input (single- or pairwise) of the comparison in
    /// flight, kept so a departures viewer re-run can start from the same
    /// request shape.
    /// </summary>
    private ComparisonInputFileContext? _inputContext;

    /// <summary>
    /// Makes sure Completed is acted on once per run. It is cleared just before each new view
    /// model's OnLoaded.
    /// </summary>
    private bool _isProcessingCompletion;

    /// <summary>
    /// Kept together with _preprocessedComparisonContext so the next wizard step or a separate
    /// export tab can be opened after the completion handler has finished.
    /// </summary>
    private DirectExportPostProcessorResult? _directExportPostProcessorResult;

    private PreprocessedComparisonContext? _preprocessedComparisonContext;

    /// <summary>
    /// A single-comparison view model has no title of its own, so the fixed text is used.
    /// </summary>
    public string Title => (ComparisonProgressViewModel as MultipleComparisonProgressViewModel)?.Title ?? "Comparing..."; 

    public ComparisonProgressWizardStepViewModel(IocContainer container,
        IDispatcherWrapper dispatcherWrapper,
        ComparisonCompletedHandler comparisonCompletedHandler,
        IDesktopSettingsProvider desktopSettingsProvider, IShellManager shellManager,
        IDialogService dialogService,
        IRedlineProfilesService redlineProfilesService, DirectExportQuickAction directExportQuickAction)
    {
        _container = container;
        _dispatcherWrapper = dispatcherWrapper;
        _comparisonCompletedHandler = comparisonCompletedHandler;
        _desktopSettingsProvider = desktopSettingsProvider;
        _shellManager = shellManager;
        _dialogService = dialogService;
        _redlineProfilesService = redlineProfilesService;
        _directExportQuickAction = directExportQuickAction;
    }

    /// <summary>
    /// The shared context must hold "tabId", "launcherSettings", "inputContext" and "descriptor"
    /// with these exact types, otherwise the casts throw.
    /// </summary>
    public override async Task OnTransitedTo(TransitionContext transitionContext)
    {
        await base.OnTransitedTo(transitionContext);
        _returnRequested = false;
        _tabId = (TabId) transitionContext.SharedContext["tabId"];
        WeakReferenceMessenger.Default.Send(new WizardStepChangedMessage(_tabId, Title, "Spinner"));
        var launcherSettings = (ComparisonLaunchSettings) transitionContext.SharedContext["launcherSettings"];
        _launchSettings = launcherSettings;
        var inputContext = (ComparisonInputFileContext) transitionContext.SharedContext["inputContext"];
        var descriptor = (CompareDescriptor) transitionContext.SharedContext["descriptor"];
        _descriptor = descriptor;
        _inputContext = inputContext;
        // A new child scope is started on every entry, so view models resolved from it receive
        // this tab's TabId.
        var sessionContainer = _container.StartChildScope(container =>
        {
            container.Register<TabId>(_ => _tabId);
        });
        
        // For example, three pairs give true and the multiple view model, while one pair gives
        // false. An empty list also counts as a single comparison.
        BulkCompare = inputContext.Files.Count > 1;
        OnPropertyChanged(nameof(BulkCompare));
        // The old view model is detached before it is disposed, so its late Completed or Cancelled
        // events cannot reach this step once the new run starts.
        if (ComparisonProgressViewModel != null)
        {
            CleanupComparisonProgressViewModel(ComparisonProgressViewModel);
            ComparisonProgressViewModel.Dispose();
        }

        if (BulkCompare)
        {
            var viewModelFactory = sessionContainer.Resolve<MultipleComparisonProgressViewModel.Factory>();
            ComparisonProgressViewModel = viewModelFactory.Invoke(launcherSettings, inputContext, descriptor);
        }
        else
        {
            var viewModelFactory = sessionContainer.Resolve<SingleComparisonProgressViewModel.Factory>();
            ComparisonProgressViewModel = viewModelFactory.Invoke(launcherSettings, inputContext, descriptor);
        }

        ComparisonProgressViewModel.Cancelled += OnComparisonCancelled;
        ComparisonProgressViewModel.Completed += OnComparisonCompleted;
        if (ComparisonProgressViewModel is MultipleComparisonProgressViewModel multipleComparisonProgressViewModel)
        {
            multipleComparisonProgressViewModel.ReturnToLauncherRequested += OnReturnToLauncherRequestedAsync;
            multipleComparisonProgressViewModel.RecompareRequested += OnRecompareRequestedAsync;
            multipleComparisonProgressViewModel.SetProfileRequested += OnSetProfileRequestedAsync;
        }
        OnPropertyChanged(nameof(ComparisonProgressViewModel));
        // Cleared after the subscriptions and before OnLoaded, so the new run's completion is
        // handled even if an earlier run already set the guard.
        _isProcessingCompletion = false;
        ComparisonProgressViewModel.OnLoaded();
    }

    /// <summary>
    /// Does the same setup as OnTransitedTo but takes its values as arguments, sends no
    /// WizardStepChangedMessage, and can ask the multiple view model to open the combined table
    /// automatically. RerunComparison uses it with that flag set to true.
    /// </summary>
    public void StartExternal(TabId tabId, ComparisonLaunchSettings launcherSettings,
        ComparisonInputFileContext inputContext, CompareDescriptor descriptor,
        bool autoOpenCombinedTableWhenReady = false)
    {
        _tabId = tabId;
        _launchSettings = launcherSettings;
        _descriptor = descriptor;
        _inputContext = inputContext;
        _returnRequested = false;
        var sessionContainer = _container.StartChildScope(container =>
        {
            container.Register<TabId>(_ => _tabId);
        });

        BulkCompare = inputContext.Files.Count > 1;
        OnPropertyChanged(nameof(BulkCompare));
        if (ComparisonProgressViewModel != null)
        {
            CleanupComparisonProgressViewModel(ComparisonProgressViewModel);
            ComparisonProgressViewModel.Dispose();
        }

        if (BulkCompare)
        {
            var viewModelFactory = sessionContainer.Resolve<MultipleComparisonProgressViewModel.Factory>();
            ComparisonProgressViewModel = viewModelFactory.Invoke(launcherSettings, inputContext, descriptor);
        }
        else
        {
            var viewModelFactory = sessionContainer.Resolve<SingleComparisonProgressViewModel.Factory>();
            ComparisonProgressViewModel = viewModelFactory.Invoke(launcherSettings, inputContext, descriptor);
        }

        ComparisonProgressViewModel.Cancelled += OnComparisonCancelled;
        ComparisonProgressViewModel.Completed += OnComparisonCompleted;
        if (ComparisonProgressViewModel is MultipleComparisonProgressViewModel multipleComparisonProgressViewModel)
        {
            multipleComparisonProgressViewModel.ReturnToLauncherRequested += OnReturnToLauncherRequestedAsync;
            multipleComparisonProgressViewModel.RecompareRequested += OnRecompareRequestedAsync;
            multipleComparisonProgressViewModel.SetProfileRequested += OnSetProfileRequestedAsync;
            multipleComparisonProgressViewModel.AutoOpenCombinedTableWhenReady = autoOpenCombinedTableWhenReady;
        }
        OnPropertyChanged(nameof(ComparisonProgressViewModel));
        _isProcessingCompletion = false;
        ComparisonProgressViewModel.OnLoaded();
    }

    /// <summary>
    /// An async void event handler. Only exceptions thrown inside the try block are caught, logged
    /// and turned into an error dialog.
    /// </summary>
    private async void OnComparisonCompleted(object? sender, ComparisonCompletedEventArgs e)
    {
        if (_isProcessingCompletion)
        {
            return;
        }

        // The guard is set before the bulk, failure and null-result checks, so those runs are also
        // marked as handled and are never post-processed.
        _isProcessingCompletion = true;
        if (BulkCompare || !e.Success || e.Result == null)
        {
            return;
        }

        var result = e.Result;
        // With no stored descriptor, a new one is built from the launch settings' output type.
        // This assumes _launchSettings was set by one of the start methods.
        var compareDescriptor = _descriptor ?? new CompareDescriptor(_launchSettings!.OutputType);
        // A changed-pages redline that found no changes shows an info message and closes without
        // running the completion handler.
        if (result is DocxRedlineChangedPagesComparisonResult { FoundNoChanges: true })
        {
            _dispatcherWrapper.Run(() =>
                _dialogService.Info(Messages.Info_ChangedPages_NoChanges, null));
            CloseTab();
            return;
        }

        try
        {
            // With no follow-up action, the handler runs on the thread pool and its result type
            // picks the route. Because of ConfigureAwait(false) the code after the await may run
            // off the UI thread, which is why UI work goes through the dispatcher.
            if (compareDescriptor.Action == ExporterId.None)
            {
                var handlerResult = await Task.Run(() => _comparisonCompletedHandler.HandleResult(result)).ConfigureAwait(false);
                switch (handlerResult)
                {
                    case null:
                        _dialogService.Error(Messages.Error_Generic_SomethingWentWrong);
                        CloseTab();
                        return;
                    case ViewerPostProcessorResult viewerPostProcessorResult:
                        // The viewer message carries the tab, the result, the temp-file set, the
                        // config and the run scope of the completed comparison.
                        var showComparisonMessage = new ShowComparisonMessage(
                            _tabId, 
                            result, 
                            viewerPostProcessorResult.ComparisonTempFilesSet,
                            viewerPostProcessorResult.Config,
                            e.RunScope);
                        _dispatcherWrapper.Run(() =>
                        {
                            showComparisonMessage.SendAndReleaseUnclaimedRun();
                        });
                        return;
                    case DirectExportPostProcessorResult directExportProcessorResult:
                        // Stored before the remembered-choice attempt, so OpenDirectExportTab or
                        // OnTransitedFrom can still pass it on if that attempt declines.
                        _directExportPostProcessorResult = directExportProcessorResult;
                        _preprocessedComparisonContext = result.Ctx;
                        // If a remembered export choice is carried out, the tab closes directly
                        // and the export step is never shown.
                        if (_dispatcherWrapper.Run(() => _directExportQuickAction.TryPerformRememberedChoice(directExportProcessorResult, result.Ctx, entryPath: "wizard")))
                        {
                            _ = _dispatcherWrapper.Run(() => WeakReferenceMessenger.Default.Send(new CloseTabMessage(_tabId)));
                            return;
                        }

                        OpenDirectExportTab();
                        return;
                }

                // Any other handler result type ends here with no action, and the tab stays open.
                return;
            }

            // With an explicit action, the handler performs it using the descriptor, and then the
            // tab is closed.
            await Task.Run(() => _comparisonCompletedHandler.HandleNextAction(result, compareDescriptor.Action, compareDescriptor)).ConfigureAwait(false);
        
            _dispatcherWrapper.Run(() => WeakReferenceMessenger.Default.Send(new CloseTabMessage(_tabId)));
        }
        catch (Exception ex)
        {
            Log.Error("Failed to handle comparison completion next action", ex);
            _dispatcherWrapper.Run(() =>
            {
                _dialogService.Error(Messages.Error_Generic_SomethingWentWrong);

                WeakReferenceMessenger.Default.Send(new CloseTabMessage(_tabId));
            });
        }
    }

    /// <summary>
    /// In a wizard this advances to the next step, where OnTransitedFrom copies the stored export
    /// data into the shared context. Without a wizard it opens a separate export tab and then
    /// closes this one, but only if both stored values are present.
    /// </summary>
    private void OpenDirectExportTab()
    {
        if (TransitionController != null)
        {
            _dispatcherWrapper.Run(() => { TransitionController.NextStepCommand.Execute(null); });
        }
        else
        {
            if (_directExportPostProcessorResult != null && _preprocessedComparisonContext != null)
            {
                _shellManager.OpenDirectExportTab(_directExportPostProcessorResult, _preprocessedComparisonContext, true);

                _dispatcherWrapper.Run(() =>
                {
                    // Ensure tab is closed, this should be done after OpenDirectExportTab because of way messages are handled
                    WeakReferenceMessenger.Default.Send(new CloseTabMessage(_tabId));
                });
            }
        }
    }

    /// <summary>
    /// In a wizard this steps back and records whether to return to the launcher. Otherwise it
    /// sends CloseTabMessage directly on the calling thread.
    /// </summary>
    private void CloseTab(bool returnToLauncher = false)
    {
        if (TransitionController != null)
        {
            _returnRequested = returnToLauncher;
            _dispatcherWrapper.Run(() =>
            {
                TransitionController.PreviousStepCommand.Execute(null);
            });
        }
        else
        {
            _ = WeakReferenceMessenger.Default.Send(new CloseTabMessage(_tabId));
        }
    }

    private void OnComparisonCancelled(object? sender, EventArgs a)
    {
        CloseTab();
    }

    /// <summary>
    /// Brings the user back to the launcher: steps back within the comparison
    /// tab if it is still open, otherwise opens a new launcher with this
    /// comparison's files and layout.
    /// </summary>
    private void OnReturnToLauncherRequestedAsync(object? sender, EventArgs a)
    {
        // A response of true means the comparison tab still exists and was selected. In that case
        // the step simply goes back.
        var result = WeakReferenceMessenger.Default.Send(new SelectTabRequest(_tabId));
        Log.Info($"ReturnToLauncher: tabFound={result.HasReceivedResponse && result.Response}, files={_inputContext?.Files.Count ?? -1}");
        if (result.HasReceivedResponse && result.Response)
        {
            CloseTab(true);
            return;
        }

        // Builds the launcher list from the first pair's Item1 plus every pair's Item2, without
        // duplicates. For example, the pairs (A,B) and (A,C) give A, B, C. With no stored files,
        // nothing is opened.
        var files = _inputContext?.Files;
        if (files is { Count: > 0 })
        {
            var pair = files[0];
            var filePaths = new List<string> { pair.Item1.ResourcePath };
            filePaths.AddRange(files.Select(f => f.Item2.ResourcePath));
            _shellManager.OpenCompareSelector(ManyFileLauncherParams.Create(filePaths.Distinct().ToList(), null, false, false, _inputContext?.Layout, null));
        }
    }

    private void OnRecompareRequestedAsync(object? sender, EventArgs a)
    {
        RerunComparison(_launchSettings);
    }

    private void OnSetProfileRequestedAsync(object? sender, string? profileName)
    {
        // Without stored launch settings there is nothing to re-run, so the request is silently
        // ignored.
        if (_launchSettings == null)
        {
            return;
        }

        // Looks the profile up by exact name and takes the first match. An unknown or null name
        // leads to a warning and a rerun-failed notice.
        var profileDefinition =
            _redlineProfilesService.GetProfiles().FirstOrDefault(p => p.Name == profileName);
        if (profileDefinition == null)
        {
            Log.Warn("Unknown redline profile requested from departures viewer: " + profileName);
            _shellManager.NotifyDeparturesRerunFailed($"profile '{profileName}' no longer exists");
            return;
        }

        var profile = profileDefinition.ToRedlineProfile();
        // The with-expression copies the stored settings with only the redline profile replaced.
        // _launchSettings itself keeps the old profile until StartExternal overwrites it.
        RerunComparison(_launchSettings with { RedlineProfile = profile });
    }

    private void RerunComparison(ComparisonLaunchSettings? launchSettings)
    {
        // All three stored values are needed to rebuild the request. A missing one ends the rerun
        // with a notice instead of a start.
        if (launchSettings == null || _inputContext == null || _descriptor == null)
        {
            _shellManager.NotifyDeparturesRerunFailed("comparison context unavailable");
            return;
        }

        // A rerun is allowed only while the comparison tab can still be selected, because
        // StartExternal reuses _tabId.
        var response = WeakReferenceMessenger.Default.Send(new SelectTabRequest(_tabId));
        if (!response.HasReceivedResponse || !response.Response)
        {
            Log.Info("Departures re-run requested but the comparison tab is closed");
            _shellManager.NotifyDeparturesRerunFailed("the comparison tab was closed");
            return;
        }

        // The settings are cloned so the new run does not share state with the finished one, and
        // the combined table opens automatically once it is ready.
        StartExternal(_tabId, launchSettings.CloneForNewComparison(), _inputContext, _descriptor, autoOpenCombinedTableWhenReady: true);
    }

    public override async Task OnTransitedFrom(TransitionContext transitionContext)
    {
        // Back navigation means the target index is lower than the current one, for example moving
        // from step 2 to step 1.
        bool backNavigation = transitionContext.TransitToStep < transitionContext.TransitedFromStep;
        bool returnRequested = _returnRequested;
        // The return flag is read once and cleared here, so it affects only this transition.
        _returnRequested = false;
        
        if ((BulkCompare || returnRequested) && backNavigation)
        {
            // Casting to int? makes a missing "CompareSelector" entry come out as null instead of
            // index 0.
            var compareStepIndex = transitionContext.StepIndices
                .Where(kvp => kvp.Value == "CompareSelector")
                .Select(kvp => (int?) kvp.Key)
                .FirstOrDefault();
            
            if (compareStepIndex.HasValue)
            {
                transitionContext.TransitToStep = compareStepIndex.Value;
            }
            else
            {
                Log.Warn("No CompareSelector step in this flow; stepping back without redirect");
            }
        }

        // Export data is passed on only for forward moves and only when both values were stored by
        // the direct-export branch.
        if (transitionContext.TransitToStep > transitionContext.TransitedFromStep &&
            _directExportPostProcessorResult != null &&
            _preprocessedComparisonContext != null)
        {
            transitionContext.SharedContext["DirectExportPostProcessorResult"] = _directExportPostProcessorResult;
            transitionContext.SharedContext["PreprocessedComparisonContext"] = _preprocessedComparisonContext;
        }
        
        await base.OnTransitedFrom(transitionContext).ConfigureAwait(false);
    }

    /// <summary>
    /// Detaches only Cancelled and Completed before disposing. The multiple-only events are
    /// detached in CleanupComparisonProgressViewModel instead.
    /// </summary>
    public void Dispose()
    {
        if (ComparisonProgressViewModel != null)
        {
            ComparisonProgressViewModel.Cancelled -= OnComparisonCancelled;
            ComparisonProgressViewModel.Completed -= OnComparisonCompleted;

            ComparisonProgressViewModel.Dispose();
        }
    }

    /// <summary>
    /// Removes every handler this class attaches, including the three that exist only on the
    /// multiple view model, before that view model is replaced.
    /// </summary>
    private void CleanupComparisonProgressViewModel(IComparisonProgressViewModel oldViewModel)
    {
        oldViewModel.Cancelled -= OnComparisonCancelled;
        oldViewModel.Completed -= OnComparisonCompleted;

        if (oldViewModel is MultipleComparisonProgressViewModel multipleComparisonProgressViewModel)
        {
            multipleComparisonProgressViewModel.ReturnToLauncherRequested -= OnReturnToLauncherRequestedAsync;
            multipleComparisonProgressViewModel.RecompareRequested -= OnRecompareRequestedAsync;
            multipleComparisonProgressViewModel.SetProfileRequested -= OnSetProfileRequestedAsync;

        }
    }
}
