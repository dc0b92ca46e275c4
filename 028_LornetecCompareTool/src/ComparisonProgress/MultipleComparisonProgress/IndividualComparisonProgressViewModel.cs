using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Lornetec.CompareRunner;
using Lornetec.CompareTool.ComparisonPostProcessors;
using Lornetec.CompareTool.ComparisonPostProcessors.InteractivePostProcessors;
using Lornetec.CompareTool.ComparisonProgress.ComparisonResults;
using Lornetec.CompareTool.CompareSelector;
using Lornetec.CompareTool.CustomControls.DisplayStep;
using Lornetec.CompareTool.Exporters;
using Lornetec.CompareTool.Exporters.Preparation;
using Lornetec.CompareTool.Ioc;
using Lornetec.CompareTool.SettingsUi.QuickCompareSettings;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Files;
using Lornetec.ExceptionHandling;

namespace Lornetec.CompareTool.ComparisonProgress.MultipleComparisonProgress;

/// <summary>
/// One row of the multi-comparison panel. Row state is derived on each read from the step list and
/// the result; the row subscribes to the manager's finish event and to every step's
/// PropertyChanged, and never unsubscribes.
/// </summary>
public class IndividualComparisonProgressViewModel : ObservableObject
{
    /// <summary>
    ///     Panel-scoped steps for this comparison run.
    /// </summary>
    private readonly IReadOnlyList<DisplayStep> _tasks;

    /// <summary>
    ///     Context used to compute display name and output type.
    /// </summary>
    private readonly ComparisonContext _context;

    private readonly ComparisonCompletedHandler _comparisonCompletedHandler;

    private readonly ExportTargetsPreparer _comparisonExportPreparer;

    private readonly IShellManager _shellManager;

    /// <summary>
    ///     Run scope providing the cancellation token for UI operations.
    /// </summary>
    private readonly ComparisonRunScope _run;

    private IComparisonResult? _comparisonResult;

    private readonly Action<IComparisonResult> _onComparisonComplete;

    /// <summary>
    ///     Gets the underlying <c>ComparisonExecutionManager</c>.
    /// </summary>
    private readonly ComparisonExecutionManager _manager;

    /// <summary>
    ///     Gets the per-group <see cref="TaskProgressSource" /> that drives the
    ///     consolidated panel progress bar.
    /// </summary>
    private readonly TaskProgressSource _progressSource;

    /// <summary>
    /// Starts true so every row is included by default; the getter still masks it with
    /// IsSelectedCheckboxEnabled.
    /// </summary>
    private bool _isSelected = true;

    private string _openBtnContent;

    /// <summary>
    ///     Immutable display name for this comparison row.
    /// </summary>
    private readonly string _displayName;

    public IndividualComparisonProgressViewModel(
        ComparisonContext context,
        IReadOnlyList<DisplayStep> tasks,
        ComparisonCompletedHandler comparisonCompletedHandler,
        ComparisonExecutionManager manager,
        TaskProgressService progressService,
        ExportTargetsPreparer comparisonExportPreparer,
        IShellManager shellManager,
        ComparisonRunScope run,
        Action<IComparisonResult> onComparisonComplete
    )
    {
        // Default verb; the owner may overwrite it through OpenBtnContent.
        _openBtnContent = Culture.Shared.Open;
        _tasks = tasks;
        _context = context;
        _comparisonCompletedHandler = comparisonCompletedHandler;
        _comparisonExportPreparer = comparisonExportPreparer;
        _shellManager = shellManager;
        _run = run;
        _onComparisonComplete = onComparisonComplete;
        _manager = manager;

        // Subscribed before anything else reads the result, so a finish event is the only path
        // that sets _comparisonResult.
        Manager.IndividualComparisonFinishedEvent += OnIndividualComparisonFinished;

        // Any step property change triggers a UI refresh on this row.
        foreach (DisplayStep step in tasks)
            step.PropertyChanged += OnTaskPropertyChanged;

        // Register this comparison's steps in a shared per-group source so the
        // panel can drive a consolidated progress bar.
        _progressSource = progressService.AddStepsGroup(tasks);

        // Must run last: it reads _context, which is assigned above.
        _displayName = ResolveDisplayNameFromContext();
    }

    private void OnTaskPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Any step change can move the derived Status, so all dependent bindings are re-raised.
        RefreshValidationState();
    }

    private void OnIndividualComparisonFinished(object? sender, IndividualComparisonFinishedEventArgs a)
    {
        // Stored before the callback so the callback and the refresh both see the new result.
        _comparisonResult = a.ComparisonResult;
        _onComparisonComplete(_comparisonResult);
        RefreshValidationState();
    }

    /// <summary>
    ///     Gets the domain <see cref="ComparisonId" /> for this row.
    /// </summary>
    public ComparisonId ComparisonId => _context.Settings.Id;

    /// <summary>
    ///     Gets the cancellation token for this comparison's UI actions.
    /// </summary>
    public CancellationToken RunToken => _run.Token;

    /// <summary>
    ///     Gets the file extension for redline output files based on the comparison settings.
    /// </summary>
    /// <returns>The output extension for redline files.</returns>
    public FileExtension RedlineExtension => _context.RedlineOutputExtension();

    /// <summary>
    ///     Gets the immutable comparison result, or <see langword="null" /> while the comparison is still in progress.
    /// </summary>
    public IComparisonResult? Result => _comparisonResult;

    /// <summary>
    ///     Post-processes exports (if configured) then opens them in the viewer.
    /// </summary>
    /// <param name="selectOperationIds">Optional SBS operation IDs to highlight on open.</param>
    public void OpenViewer(string[]? selectOperationIds = null)
    {
        // Public entry point without a return value; errors surface through the shell manager, not
        // to the caller.
        Open(selectOperationIds);
    }

    /// <summary>
    ///     Fixed display name computed once at construction time. Immutable for the lifetime
    ///     of this ViewModel so WPF sees a stable value and never recomputes it.
    /// </summary>
    private string ResolveDisplayNameFromContext()
    {
        // Upper bound handed to every resolver, so display names and output file names are built
        // the same way.
        const int defaultCharactersLimit = 255;
        // Unlisted output types fall back to the side-by-side name, the same as SbsHtml.
        return _context.Settings.OutputType switch
        {
            ComparisonOutput.Redline =>
                _context.ResolveRedlineOutputFileName(defaultCharactersLimit).WithoutExt,
            ComparisonOutput.RedlineExcel => _context
                .ResolveRedlineExcelOutputFileName(defaultCharactersLimit).WithoutExt,
            ComparisonOutput.RedlinePowerpoint => _context
                .ResolveRedlinePowerPointOutputFileName(defaultCharactersLimit).WithoutExt,
            ComparisonOutput.RedlineDocx => _context
                .ResolveRedlineDocxOutputFileName(defaultCharactersLimit).WithoutExt,
            ComparisonOutput.TrackChangesWord => _context
                .ResolveTrackChangesOutputFileName(defaultCharactersLimit).WithoutExt,
            ComparisonOutput.DeparturesTable => _context
                .ResolveDeparturesTableFileName(defaultCharactersLimit).WithoutExt,
            ComparisonOutput.Lornetec => _context
                .ResolveSbsOutputFileName(defaultCharactersLimit).WithoutExt,
            ComparisonOutput.ChangedPages => _context
                .ResolveChangedPagesOutputFileName(defaultCharactersLimit).WithoutExt,
            _ => _context.ResolveSbsOutputFileName(defaultCharactersLimit).WithoutExt
        };
    }

    public ComparisonExecutionManager Manager => _manager;

    /// <summary>
    ///     Gets the per-comparison <see cref="TaskProgressSource" /> driving
    ///     the consolidated panel progress bar.
    /// </summary>
    public TaskProgressSource ProgressSource => _progressSource;

    /// <summary>
    /// Raises every status-derived property at once because each is computed from Status rather
    /// than stored.
    /// </summary>
    private void RefreshValidationState()
    {
        OnPropertyChanged(nameof(IsOpenEnabled));
        OnPropertyChanged(nameof(IsInProgress));
        OnPropertyChanged(nameof(IsFailed));
        OnPropertyChanged(nameof(HasNoChanges));
        OnPropertyChanged(nameof(IsSelectedCheckboxEnabled));
        // IsSelected is included because its getter depends on IsSelectedCheckboxEnabled, even
        // though _isSelected is unchanged.
        OnPropertyChanged(nameof(IsSelected));
        // OpenCmd builds a new RelayCommand on every read, so a change notification makes bindings
        // pick up a fresh instance.
        OnPropertyChanged(nameof(OpenCmd));
    }

    /// <summary>
    ///     Gets the display name shown in the UI.
    /// </summary>
    public string DisplayName => _displayName;

    /// <summary>
    ///     Gets the current display status, computed on every access from the
    ///     underlying step list and the present <see cref="_comparisonResult" />.
    ///     Owned by <see cref="BulkRowStatusResolver" /> so every consumer
    ///     (<see cref="IsInProgress" />, <see cref="IsFailed" />,
    ///     <see cref="IsSelected" />, etc.) stays consistent by design.
    /// </summary>
    private BulkRowStatus Status =>
        BulkRowStatusResolver.Resolve(_tasks, _comparisonResult);

    /// <summary>
    ///     Gets whether the row is in the <see cref="BulkRowStatus.Failed" /> state.
    /// </summary>
    public bool IsFailed => Status == BulkRowStatus.Failed;

    /// <summary>
    ///     Gets whether the comparison finished without error but produced zero differences.
    /// </summary>
    public bool HasNoChanges => Status == BulkRowStatus.NoChanges;

    /// <summary>
    ///     Gets whether the Open action is enabled. Only allowed once a result
    ///     has been produced and the row is not in a failed / no-changes terminal state.
    /// </summary>
    public bool IsOpenEnabled => Status == BulkRowStatus.Ready;

    /// <summary>
    ///     Gets whether the row's selection checkbox is enabled. Disabled for
    ///     failed / no-change rows, which have no exports to include downstream.
    /// </summary>
    public bool IsSelectedCheckboxEnabled => !IsFailed && !HasNoChanges;

    /// <summary>
    ///     Gets or sets whether this comparison is included in subsequent actions (e.g. connectors).
    /// </summary>
    public bool IsSelected
    {
        // A failed or no-changes row always reads as unselected, while the stored choice is kept
        // if the row leaves that state.
        get => _isSelected && IsSelectedCheckboxEnabled;
        set
        {
            // Compares against the stored flag, not the masked getter, so toggling a disabled row
            // still records the value.
            if (value == _isSelected) return;
            _isSelected = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    ///     Gets the command that opens the comparison output in its native viewer window.
    /// </summary>
    public IRelayCommand OpenCmd => new RelayCommand(() => Open());

    /// <summary>
    ///     Gets whether the comparison is still running. Drives the loading spinner.
    /// </summary>
    public bool IsInProgress => Status == BulkRowStatus.InProgress;

    /// <summary>
    ///     Gets or sets the per-row open verb displayed on the Open button.
    /// </summary>
    public string OpenBtnContent
    {
        get => _openBtnContent;
        set
        {
            if (value == _openBtnContent) return;
            _openBtnContent = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// async void: post-processing and opening both run inside the try block, so their failures
    /// are caught here. Assumes a result exists; IsOpenEnabled is only true in the Ready state,
    /// which requires one.
    /// </summary>
    private async void Open(string[]? selectOperationIds = null)
    {
        // Copied to a local so the background lambda uses the value captured at click time.
        IComparisonResult comparisonResult = _comparisonResult!;

        try
        {
            // Post-processing runs off the UI thread; Apply and shell calls resume on the caller's
            // context.
            IPostProcessorResult? result = await Task.Run(() =>
                _comparisonCompletedHandler.HandleResult(comparisonResult));

            // A null result means no post-processor output; nothing is opened.
            switch (result)
            {
                case ViewerPostProcessorResult viewer:
                    _shellManager.OpenCompareView(comparisonResult, viewer.ComparisonTempFilesSet, viewer.Config, selectOperationIds);
                    break;
                case DirectExportPostProcessorResult directExport:
                    _shellManager.OpenDirectExportTab(directExport, comparisonResult.Ctx);
                    break;
            }
        }
        catch (Exception ex)
        {
            // Failures are handed to the application's exception handling instead of propagating.
            ExceptionsPubSub.Instance.RequestHandling(ex);
        }
    }

    internal static IReadOnlyList<CompareFileType> WithoutInputDocuments(
        IReadOnlyList<CompareFileType> exportCompareTypes
    )
    {
        // Input documents are never exported, whatever the caller asks for; e.g. [InputDocA,
        // Redline] becomes [Redline].
        return exportCompareTypes
            .Where(t => t is not (CompareFileType.Original or CompareFileType.Modified))
            .ToList();
    }

    public async Task<List<ExportTarget>> ExportAsync(
        IReadOnlyList<CompareFileType> exportCompareTypes,
        CancellationToken ct = default)
    {
        // Still-running rows export nothing instead of throwing.
        if (_comparisonResult == null)
        {
            return [];
        }

        // ConfigureAwait(false): the continuation only copies to a list and touches no UI state.
        IReadOnlyList<ExportTarget> targets =
            await _comparisonExportPreparer.PrepareAsync(
                    _comparisonResult,
                    WithoutInputDocuments(exportCompareTypes), ct)
                .ConfigureAwait(false);

        return targets.ToList();
    }
}
