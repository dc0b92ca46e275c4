/*
 * Runs the multiple-pairs bulk compare selector: it keeps an observable grid of FilePair rows,
 * each with a left and a right side, and places incoming files into it. Files arrive from
 * tab-scoped drop messages, tile browse, the version picker, the single layout hand-off, Windows
 * drops and session restore. With version ordering off, files continue down one column, filling
 * empty slots and then appending rows. With ordering on, files are planned into pairs by
 * IVersionOrdering and applied through GridArrangementController, which also supports undo and
 * full re-order. After each change, SetupNewFilePairs keeps at least two rows with an empty last
 * row, and OnDocumentChanged raises notifications unless a batched grid change is running.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Lornetec.CompareRunner;
using Lornetec.CompareTool.ComparisonDisplay;
using Lornetec.CompareTool.ComparisonInputValidation;
using Lornetec.CompareTool.CompareSelector.DragAndDrop;
using Lornetec.CompareTool.CompareSelector.Messages;
using Lornetec.CompareTool.CompareSelector.MultipleFilesInputs;
using Lornetec.CompareTool.Configuration;
using Lornetec.CompareTool.CustomControls;
using Lornetec.CompareTool.InputFile;
using Lornetec.CompareTool.Messaging;
using Lornetec.CompareTool.Services.VersionOrdering;
using Lornetec.CompareTool.SettingsUi;
using Lornetec.Dms.InputFile;
using Lornetec.ExceptionHandling;
using Lornetec.Utilities.NetFramework.Windows;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.ExceptionHandling;
using Lornetec.Utilities.NetStandard.Files;
using log4net;

namespace Lornetec.CompareTool.CompareSelector.MultiplePairsUi;

/// <summary>
/// ViewModel for multiple select comparison pair.
/// </summary>
public sealed class ComparisonPairsSelectorControlViewModel : LornetecViewModelBase, IDisposable, IInputFilePoolLayout
{
    /// <summary>
    /// Shared logger for version-ordering plan reasons, re-order requests and errors from external
    /// drops.
    /// </summary>
    private static readonly ILog Logger = LogManager.GetLogger(typeof(ComparisonPairsSelectorControlViewModel));

    private readonly DragAndDropInputFileFactory _dragAndDropInputFileFactory;

    private readonly IDialogService _filePairDialogService;

    private readonly IDesktopSettingsProvider _settingsProvider;

    private readonly IDispatcherWrapper _dispatcherWrapper;

    private readonly SettingsState _settings;

    private readonly IInputResourceIdentifierResolverService _inputResourceIdentifierResolverService;

    private readonly SlotBrowseService _slotBrowseService;

    /// <summary>
    /// Serves the per-side select-version and add-versions requests that a FilePair raises.
    /// </summary>
    private readonly VersionPickerCoordinator _versionPicker;

    /// <summary>
    /// Its IsEnabled flag is read on every add path to choose between filling a column and planned
    /// pairing, and it gates re-order and undo.
    /// </summary>
    private readonly IVersionOrdering _versionOrdering;

    /// <summary>
    /// Built in the constructor over the same FilePairs collection, with CreateFilePair as its row
    /// factory; it captures, applies and undoes grid snapshots.
    /// </summary>
    private readonly GridArrangementController _gridArrangement;

    /// <summary>
    /// Token for messenger registration, so this view model only receives drop messages for its own
    /// tab; it is also passed to every new FilePair.
    /// </summary>
    private readonly TabId _tabId;

    private readonly ICompareSelectorSessionMessenger _sessionMessenger;

    private readonly IGlobalMessenger _globalMessenger;

    private readonly SideViewModelDependencies _sideDependencies;

    /// <summary>
    /// Tracks both sides of every pair currently in FilePairs and calls OnReadyForCompareChanged
    /// when their readiness changes.
    /// </summary>
    private readonly ReadyForCompareChangeObserver _readyForCompareObserver;

    /// <summary>
    /// Extra scope the owner tied to this view model, disposed with it.
    /// Null when the owner ties nothing.
    /// </summary>
    internal IDisposable? OwningScope { get; set; }

    /// <summary>
    /// Suppresses change notifications while an arrangement is being applied to the grid.
    /// </summary>
    private bool _isAdoptingCanonicalOrder;

    /// <summary>
    /// Order matters here: FilePairs must exist and have its CollectionChanged handler attached
    /// before the arrangement controller is built and before SetupNewFilePairs adds the first rows.
    /// Otherwise those rows would get no event wiring or readiness tracking.
    /// </summary>
    public ComparisonPairsSelectorControlViewModel(
        IWindowConfigurationProvider windowConfigurationProvider,
        IDialogService dialogService,
        IDesktopSettingsProvider desktopSettingsProvider,
        IDispatcherWrapper dispatcherWrapper,
        DragAndDropInputFileFactory dragAndDropInputFileFactory,
        SettingsState settingState,
        IInputResourceIdentifierResolverService inputResourceIdentifierResolverService,
        SlotBrowseService slotBrowseService,
        VersionPickerCoordinator versionPicker,
        IVersionOrdering versionOrdering,
        TabId tabId,
        SideViewModelDependencies sideDependencies)
        : base(windowConfigurationProvider)
    {
        // The session is assigned here and is assigned again by
        // CreateNewCompareMultiplePairsSession at the end of the constructor.
        CompareMultiplePairsSession = CompareMultiplePairsSession.Create();
        _sideDependencies = sideDependencies;
        _sessionMessenger = sideDependencies.SessionMessenger;
        _globalMessenger = sideDependencies.GlobalMessenger;
        _readyForCompareObserver = new ReadyForCompareChangeObserver(OnReadyForCompareChanged);

        _filePairDialogService = dialogService;
        _settingsProvider = desktopSettingsProvider;
        _dispatcherWrapper = dispatcherWrapper;
        _dragAndDropInputFileFactory = dragAndDropInputFileFactory;
        _settings = settingState;
        _versionPicker = versionPicker;
        _versionOrdering = versionOrdering;
        FilePairs = [];
        // Subscribing before any Add ensures every pair, including the initial ones, passes
        // through OnFilePairChanged.
        FilePairs.CollectionChanged += OnFilePairChanged;
        _gridArrangement = new GridArrangementController(FilePairs, CreateFilePair);
        _inputResourceIdentifierResolverService = inputResourceIdentifierResolverService;
        _slotBrowseService = slotBrowseService;
        _tabId = tabId;
        // The collection is still empty here, so this adds the two starting empty rows; row 0 gets
        // IsRequired.
        SetupNewFilePairs();

        // Register to receive messages about dropped input files
        _globalMessenger.Register<ComparisonPairsSelectorControlViewModel, MultipleInputFilesDroppedMessage, TabId>(this, _tabId, static (recipient, message) =>
        {
            // The lambda is static and reaches the view model only through recipient, so it
            // captures nothing; the TabId token filters out drops aimed at other tabs.
            var targetSlot = message.TargetSlot;

            // A drop aimed at a slot uses the slot placement rules; a drop without a target goes
            // straight to planned pairing.
            if (targetSlot is not null)
            {
                recipient.AddDroppedFilesToSlot(targetSlot, message.Value);
            }
            else
            {
                recipient.AddFilesToPairs(message.Value, BulkFileSource.Drop);
            }
        });

        CreateNewCompareMultiplePairsSession();
    }

    /// <summary>
    /// Gets the session of the current bulk comparison.
    /// </summary>
    public CompareMultiplePairsSession CompareMultiplePairsSession { get; private set; }

    /// <summary>
    /// Starts a new session for the bulk comparison.
    /// </summary>
    private void CreateNewCompareMultiplePairsSession()
    {
        CompareMultiplePairsSession = CompareMultiplePairsSession.Create();
    }

    /// <summary>
    /// Resolves launch input files and returns a ComparisonInputFileContext for the post-launch window.
    /// </summary>
    public ComparisonInputFileContext ResolveLaunchInputContext()
    {
        // Works on a copy of the rows, so the filtering below is unaffected by later changes to
        // FilePairs.
        List<FilePair> validPairs = [.. FilePairs];

        // Records the launch for the current bulk session before the context is built.
        LoggingDto loggingDto = LoggingDtoBuilder.BuildForOptionInBulkChange(BulkCompareMode.MultiplePairs.ToString(), "", "", CompareMultiplePairsSession.Value);
        TrackInsightsPubSub.Instance.TrackCustomRequest(loggingDto);

        // Only rows with both sides selected become comparison pairs, and half-filled rows are
        // dropped. For example, rows (A,B), (C,empty) and (empty,empty) give the single tuple
        // (A,B).
        return new ComparisonInputFileContext(validPairs
            .Where(p => p.LeftSide.IsFileSelected && p.RightSide.IsFileSelected)
            .Select(p => (p.LeftSide.File, p.RightSide.File))
            .ToList(), ComparisonLayout.Pairs);
    }
    public string LeftColumnHeader => Culture.CompareSelector.LeftHeader_Plural;

    public string RightColumnHeader => Culture.CompareSelector.RightHeader_Plural;

    /// <summary>
    /// True when at least one row has a file on either side; CanClearAll reuses this same
    /// condition.
    /// </summary>
    public bool SwapAllEnabled => FilePairs.Any(p => p.LeftSide.IsFileSelected || p.RightSide.IsFileSelected);

    public bool CanClearAll => SwapAllEnabled;

    private IRelayCommand? _swapAllCmd;
    /// <summary>
    /// Created lazily on first access and then reused.
    /// </summary>
    public IRelayCommand SwapAllCmd => _swapAllCmd ??= new RelayCommand(SwapAll);

    public void SwapAll()
    {
        // Swaps each row over a snapshot list, so the iteration is not tied to the live
        // collection.
        foreach (var filePair in FilePairs.ToList())
        {
            filePair.SwapSides();
        }

        // Re-evaluates the trailing empty row and the required flags after the swap, then raises
        // the change notifications.
        SetupNewFilePairs();
        OnDocumentChanged();

        LoggingDto loggingDto = LoggingDtoBuilder.BuildForOptionInBulkChange(
            "BulkCompareSwapAllTriggered", "", "", CompareMultiplePairsSession.Value);
        TrackInsightsPubSub.Instance.TrackCustomRequest(loggingDto);
    }

    /// <summary>
    /// Swaps left and right side for a single pair (per-row reverse action).
    /// </summary>
    public void SwapRow(FilePair pair)
    {
        // Unlike SwapAll, this does not call SetupNewFilePairs; it only swaps the two sides of one
        // row and refreshes the notifications.
        pair.SwapSides();
        OnDocumentChanged();

        var loggingDto = LoggingDtoBuilder.BuildForOptionInBulkChange(
            "ComparisonPairRowSwapped", "", "", CompareMultiplePairsSession.Value);
        TrackInsightsPubSub.Instance.TrackCustomRequest(loggingDto);
    }

    private RelayCommand? _removeCommand;
    public RelayCommand RemoveCommand => _removeCommand ??= new RelayCommand(RemoveAll);

    public void RemoveAll()
    {
        _gridArrangement.Forget();
        // Items are removed through ClearOneByOne rather than Clear, because
        // ObservableCollection.Clear raises Reset with no OldItems. That would bypass the
        // unsubscribe-and-dispose branch in OnFilePairChanged.
        FilePairs.ClearOneByOne();
        // Refills the grid to two empty rows, so the view is never left with no slots.
        SetupNewFilePairs();
        OnDocumentChanged();

        LoggingDto loggingDto = LoggingDtoBuilder.BuildForOptionInBulkChange(
            "BulkCompareClearAllTriggered", "", "", CompareMultiplePairsSession.Value);
        TrackInsightsPubSub.Instance.TrackCustomRequest(loggingDto);
    }

    /// <summary>
    /// Each added pair gets five event subscriptions, and both of its sides are tracked for
    /// readiness. Each removed pair has all of these reversed and is then disposed, so FilePairs
    /// owns the lifetime of its pairs.
    /// </summary>
    private void OnFilePairChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        if (e.NewItems != null)
        {
            foreach (FilePair filePair in e.NewItems)
            {
                filePair.BothSidesEmpty += OnEmptySide;
                filePair.AnySideSelected += OnSelectedSide;
                filePair.SideBrowseRequested += OnFilePairBrowseRequested;
                filePair.SideSelectVersionRequested += OnSideSelectVersionRequested;
                filePair.SideAddVersionsRequested += OnSideAddVersionsRequested;
                _readyForCompareObserver.Track(filePair.LeftSide);
                _readyForCompareObserver.Track(filePair.RightSide);
            }
        }

        if (e.OldItems != null)
        {
            foreach (FilePair filePair in e.OldItems)
            {
                filePair.BothSidesEmpty -= OnEmptySide;
                filePair.AnySideSelected -= OnSelectedSide;
                filePair.SideBrowseRequested -= OnFilePairBrowseRequested;
                filePair.SideSelectVersionRequested -= OnSideSelectVersionRequested;
                filePair.SideAddVersionsRequested -= OnSideAddVersionsRequested;
                _readyForCompareObserver.Untrack(filePair.LeftSide);
                _readyForCompareObserver.Untrack(filePair.RightSide);
                // A pair removed from the collection is disposed here, so it must not be added
                // back.
                filePair.Dispose();
            }
        }
    }

    /// <summary>
    /// Validates the current list of file pairs.
    /// </summary>
    public BulkInputValidationResult ValidateFilePairs(ComparisonOutput comparisonOutput)
    {
        // Passes the validator one set of extensions per row, in row order; the indices in its
        // result are positions in FilePairs.
        var validationResult = BulkCompareInputValidator.ValidateUserSelection(
            FilePairs.Select(pair => pair.GetFileExtensions()),
            comparisonOutput,
            BulkCompareMode.MultiplePairs);

        // Update UI based on validation result
        FilePairs.ForEach(p => p.SetValid());

        // Every row was reset to valid just before this point, so marks left from an earlier
        // validation never linger after a valid result.
        if (validationResult is BulkInputValid)
        {
            return validationResult;
        }

        if (validationResult is BulkInputEmpty)
        {
            // An empty selection marks only the first row's empty sides; if there are no rows,
            // nothing is marked.
            FilePair? firstPair = FilePairs.FirstOrDefault();
            firstPair?.SetEmptySidesInvalid();
        }
        else if (validationResult is BulkMultiplePairsInvalid multiPairResult)
        {
            // A row listed in both index lists is first marked invalid, then has its empty sides
            // marked.
            multiPairResult.InvalidIndices.ForEach(index => FilePairs[index].SetInvalid());
            multiPairResult.IncompleteIndices.ForEach(index => FilePairs[index].SetEmptySidesInvalid());
        }
        else if (validationResult is BulkCompareInvalid singlePairResult)
        {
            singlePairResult.InvalidIndices.ForEach(index => FilePairs[index].SetInvalid());
        }
        else
        {
            // Any result type not handled above is treated as a programming error and throws.
            throw new InvalidCaseException(nameof(validationResult));
        }

        return validationResult;
    }

    /// <summary>
    /// Clearing both sides of a row refreshes the grid the same way selecting a side does; neither
    /// removes rows.
    /// </summary>
    private void OnEmptySide(object? sender, EventArgs e)
    {
        SetupNewFilePairs();
        OnDocumentChanged();
    }

    private void OnSelectedSide(object? sender, EventArgs e)
    {
        SetupNewFilePairs();
        OnDocumentChanged();
    }

    // ── Version picker ──────────────────────────────────────────────────────

    private void OnSideSelectVersionRequested(object? sender, (FilePair pair, SideViewModel side) args)
    {
        // The chosen version replaces the file on the same side and is marked as user placed.
        _versionPicker.ChangeVersion(args.side, file => { args.side.File = file; args.side.IsUserPlaced = true; });
    }

    private void OnSideAddVersionsRequested(object? sender, (FilePair pair, SideViewModel side) args)
    {
        // The callback runs once the picker returns the chosen files.
        _versionPicker.AddVersions(args.side, files =>
        {
            // With ordering off, additional versions continue down the slot's own column.
            // With ordering on, they are planned into pairs.
            if (!_versionOrdering.IsEnabled
                && TryGetSlotContext(args.side, out int additionalRow, out bool isLeftSlot))
            {
                // The extra versions start at the requesting slot's row in its own column and skip
                // occupied slots below it.
                AddFilesToSingleSlotsAfter(files.ToList(), isLeftSlot ? Side.Left : Side.Right, additionalRow, BulkFileSource.AddVersions);
            }
            else
            {
                // Also used when ordering is off but the side is no longer in the grid, so the
                // files are still added.
                AddFilesToPairs(files.ToList(), BulkFileSource.AddVersions);
            }
        });
    }

    private void OnFilePairBrowseRequested(object? sender, (SideViewModel Side, SideViewModel.SideBrowseType Type) e)
    {
        // Logged with the source "Tile" before the browse dialog opens.
        LogBulkBrowseClicked("Tile", e.Type);
        _slotBrowseService.HandleBrowse(e.Type, files =>
        {
            // The chosen files are placed through the dispatcher wrapper, then follow the slot
            // placement rules with the TileBrowse source.
            _dispatcherWrapper.Run(() => AddFilesToSide(e.Side, files));
        });
    }

    /// <summary>
    /// Logs a bulk-tile browse click for the bulk session.
    /// </summary>
    private void LogBulkBrowseClicked(string source, SideViewModel.SideBrowseType type, string? dms = null)
    {
        LoggingDto loggingDto = LoggingDtoBuilder.BuildForOptionInBulkChange(
            "BrowseClicked", "", "", CompareMultiplePairsSession.Value);
        // The dms argument is optional; the InputType property is added only when a value is
        // given.
        loggingDto.Properties.Add("Source", source);
        loggingDto.Properties.Add("Event.Bulk.BrowseType", type.ToString());
        if (dms != null)
        {
            loggingDto.Properties.Add("Event.Bulk.InputType", dms);
        }

        TrackInsightsPubSub.Instance.TrackCustomRequest(loggingDto);
    }

    /// <summary>
    /// Adds browsed files onto a specific slot, continuing its column downward.
    /// </summary>
    internal void AddFilesToSide(SideViewModel sideViewModel, List<IInputFile> files)
        => AddDroppedFilesToSlot(sideViewModel, files, BulkFileSource.TileBrowse);

    /// <summary>
    /// Adds dropped files onto a specific slot, continuing its column downward so the
    /// drop lands where it was aimed.
    /// </summary>
    public void AddDroppedFilesToSlot(SideViewModel sideViewModel, IList<IInputFile> files)
        => AddDroppedFilesToSlot(sideViewModel, files, BulkFileSource.Drop);

    private void AddDroppedFilesToSlot(SideViewModel sideViewModel, IList<IInputFile> files, BulkFileSource source)
    {
        // An empty list returns before any capture or telemetry.
        if (files.Count == 0)
        {
            return;
        }

        // A side that is not found in FilePairs, for example one whose row was removed, is
        // ignored.
        if (!TryGetSlotContext(sideViewModel, out int row, out bool isLeftSlot))
        {
            return;
        }

        if (files.Count == 1)
        {
            // A single file is assigned to the slot directly.
            var beforeArrangement = _gridArrangement.Capture();
            // Assigning the file can trigger side events that add rows. The counts therefore come
            // from comparing the captures taken before and after the assignment, not from assuming
            // that one row changed.
            sideViewModel.File = files[0];
            sideViewModel.IsUserPlaced = true;
            var (rowsCreated, rowsTouched) = GridArrangementDiff.Count(beforeArrangement, _gridArrangement.Capture());
            FinalizeAssignment(files, rowsCreated, rowsTouched, source);
        }
        else if (_versionOrdering.IsEnabled)
        {
            // With ordering on, several files dropped on a slot are planned across the grid rather
            // than anchored to that slot.
            AddFilesToPairs(files, source);
        }
        else
        {
            // With ordering off, the files continue down the target slot's column, starting at its
            // row.
            AddFilesToSingleSlotsAfter(files, isLeftSlot ? Side.Left : Side.Right, row, source);
        }
    }

    /// <summary>
    /// Resolves which row and side a slot view model occupies. Either side of a pair counts.
    /// </summary>
    private bool TryGetSlotContext(SideViewModel sideViewModel, out int row, out bool isLeftSlot)
    {
        // -1 marks "not found". The scan runs top down and compares by reference, and the first
        // row holding the side wins.
        row = -1;
        isLeftSlot = false;

        for (int i = 0; i < FilePairs.Count; i++)
        {
            var pair = FilePairs[i];
            if (pair.LeftSide == sideViewModel)
            {
                row = i;
                isLeftSlot = true;
                break;
            }

            if (pair.RightSide == sideViewModel)
            {
                row = i;
                isLeftSlot = false;
                break;
            }
        }

        return row != -1;
    }

    /// <summary>
    /// Adds files to a side of the slot grid. With ordering enabled the files are planned
    /// into the given column; with ordering disabled they fill that column from the top,
    /// filling existing slots, then adding rows.
    /// </summary>
    public void AddFilesToSide(Side side, IList<IInputFile> files)
    {
        // Returns early on an empty list, so no capture, plan or telemetry is produced.
        if (files.Count == 0)
        {
            return;
        }

        if (!_versionOrdering.IsEnabled)
        {
            // Starts at row 0 and skips occupied slots, so gaps near the top of the column are
            // filled before any rows are appended.
            AddFilesToSingleSlotsAfter(files, side, 0);
            return;
        }

        // Passing the column restricts the plan to that side of the grid.
        AddFilesToPairsCore(files, BulkFileSource.Column, side == Side.Left ? GridColumn.Left : GridColumn.Right);
    }

    private void AddFilesToSingleSlotsAfter(IList<IInputFile> files, Side side, int row, BulkFileSource source = BulkFileSource.Column)
    {
        // The same snapshot serves as the starting grid to edit and as the base for the created
        // and touched counts.
        var beforeArrangement = _gridArrangement.Capture();
        var rows = beforeArrangement.ToList();

        bool isLeftSlot = side == Side.Left;
        int rowIndex = row;

        foreach (var file in files)
        {
            // Only the chosen column's occupancy is checked. For example, if the left column is
            // occupied at rows 0 and 2 of 3 rows and two files start at row 0, the first file goes
            // to row 1. The second skips row 2, reaches 3 (the row count) and gets a new row.
            while (rowIndex < rows.Count && (isLeftSlot ? rows[rowIndex].Left : rows[rowIndex].Right).IsOccupied)
            {
                rowIndex++;
            }

            if (rowIndex == rows.Count)
            {
                // Appends a blank row when the column runs past the end, so every file gets a
                // slot.
                rows.Add(GridRow.Empty);
            }

            // Slots are unlocked and constrained to their column.
            var slot = new GridSlot(file, IsLocked: false, IsColumnConstrained: true);
            // The with expression replaces only the chosen side, so the file already in the other
            // column of that row is kept.
            rows[rowIndex] = isLeftSlot
                ? rows[rowIndex] with { Left = slot }
                : rows[rowIndex] with { Right = slot };

            // Advances past the slot just filled, so the next file cannot land in the same row.
            rowIndex++;
        }

        // The edited rows are applied while notifications are suppressed; FinalizeAssignment below
        // then does a single refresh.
        SetupNewFilePairsBatched(() => _gridArrangement.Apply(rows, null, false));

        // Counts compare the original capture with the edited local list, not with a fresh capture
        // after Apply.
        var (rowsCreated, rowsTouched) = GridArrangementDiff.Count(beforeArrangement, rows);

        LogFilesSelected(files, source);
        FinalizeAssignment(files, rowsCreated, rowsTouched, source);
    }

    /// <summary>
    /// Reports the pairs created and rows touched by an import, and whether any
    /// versioned DMS input is present.
    /// </summary>
    private void ReportImportFinished(IList<IInputFile> files, int pairsCreated, int rowsTouched)
    {
        // Counts as versioned DMS input only when at least one file is an IDmsInputFile with a
        // non-null, non-empty Version.
        bool anyDmsInput = files.Any(f => f is IDmsInputFile { Version: not null and not "" });

        LoggingDto loggingDto = LoggingDtoBuilder.BuildForOptionInBulkChange("AutoPairsAssigned", "", "", CompareMultiplePairsSession.Value);
        loggingDto.Metrics.Add("Event.Auto.PairsCreated", pairsCreated);
        loggingDto.Metrics.Add("Event.Auto.RowsTouched", rowsTouched);

        loggingDto.Properties.Add("Event.Auto.AnyDmsVersionedInput", anyDmsInput.ToString());
        TrackInsightsPubSub.Instance.TrackCustomRequest(loggingDto);
    }

    /// <summary>
    /// Creates an empty file pair.
    /// </summary>
    private FilePair CreateFilePair()
    {
        // Every row, whether created here, by the arrangement controller or during restore, gets
        // the same shared dependencies and tab id.
        return new FilePair(_dragAndDropInputFileFactory, _settingsProvider, _settings, _filePairDialogService, _tabId, _sideDependencies);
    }

    /// <summary>
    /// Adds the next empty slot pair and returns it so the caller can seed a side right away.
    /// </summary>
    private FilePair AddNextFilePair()
    {
        // Adding to FilePairs runs OnFilePairChanged, so the returned pair is already wired and
        // tracked.
        var newPair = CreateFilePair();
        FilePairs.Add(newPair);
        return newPair;
    }

    /// <summary>
    /// Returns the first row at or after start where neither side has a file, or FilePairs.Count
    /// when there is none. For example, rows (A,-), (-,-), (C,D) with start 0 return 1.
    /// </summary>
    private int FirstFreeRow(int start)
    {
        int row = start;

        while (row < FilePairs.Count && (FilePairs[row].LeftSide.IsFileSelected || FilePairs[row].RightSide.IsFileSelected))
        {
            row++;
        }

        return row;
    }

    /// <summary>
    /// Reports the finished import and refreshes the pair grid.
    /// </summary>
    private void FinalizeAssignment(IList<IInputFile> files, int pairsCreated, int rowsTouched, BulkFileSource source)
    {
        // Telemetry is sent first, then the grid invariants are restored and notifications raised.
        ReportImportFinished(files, pairsCreated, rowsTouched);

        SetupNewFilePairs();
        OnDocumentChanged();
    }

    private void SetupNewFilePairs()
    {
        // Guarantees at least two rows, whatever was removed before.
        while (FilePairs.Count < 2)
        {
            FilePairs.Add(CreateFilePair());
        }

        // If the last comparison pair has files added to one of it's sides, create a new double input file view
        if (FilePairs.Last().LeftSide.IsFileSelected || FilePairs.Last().RightSide.IsFileSelected)
        {
            // One append is enough, because the new row is empty; empty rows in the middle of the
            // grid are left in place.
            FilePairs.Add(CreateFilePair());
        }

        // Only row 0 is required. The flags are rewritten for every row, so they stay right after
        // reorders or removals.
        UpdateIsRequired();
        // Line styles are recomputed over the whole collection after any row count change.
        LineStyleHelper.UpdateLineStyles(FilePairs, BulkCompareMode.MultiplePairs);
    }

    // Runs a grid change with change notifications suppressed.
    private void SetupNewFilePairsBatched(Action change)
    {
        // Both OnDocumentChanged and OnReadyForCompareChanged check this flag. The finally block
        // clears it even if the change throws, so notifications are not left muted.
        _isAdoptingCanonicalOrder = true;
        try
        {
            change();
        }
        finally
        {
            _isAdoptingCanonicalOrder = false;
        }
    }

    private void UpdateIsRequired()
    {
        for (int i = 0; i < FilePairs.Count; i++)
        {
            var pair = FilePairs[i];
            pair.LeftSide.IsRequired = i == 0;
            pair.RightSide.IsRequired = i == 0;
        }
    }

    /// <summary>
    /// Called on a filechange.
    /// Will broadcast messages and changes
    /// </summary>
    private void OnDocumentChanged()
    {
        // Returns while a batched grid change runs; the caller refreshes once afterwards.
        if (_isAdoptingCanonicalOrder)
        {
            return;
        }

        // Any document change first cancels a pending sort confirmation, then raises the
        // compare-state notifications.
        InvalidateSortState();
        OnReadyForCompareChanged();
    }

    /// <summary>
    /// Raises change notifications for the compare state and the commands, and notifies
    /// the session that the documents changed.
    /// </summary>
    private void OnReadyForCompareChanged()
    {
        if (_isAdoptingCanonicalOrder)
        {
            return;
        }

        // These computed properties all depend on FilePairs contents, so they are raised together.
        OnPropertyChanged(nameof(CanRunCompare));
        OnPropertyChanged(nameof(SwapAllEnabled));
        OnPropertyChanged(nameof(CanClearAll));
        OnPropertyChanged(nameof(CanReorderAll));
        OnPropertyChanged(nameof(CanUndoArrangement));
        OnPropertyChanged(nameof(UndoArrangementUndoesSort));

        // Tells the rest of the selector session that the documents changed.
        _sessionMessenger.Send(new CompareSelectorDocumentChangedMessage());
    }

    /// <summary>
    /// Gets a collection that of File pack objects.
    /// </summary>
    public ObservableCollection<FilePair> FilePairs { get; }

    /// <summary>
    /// Gets if the compare can be run or not.
    /// </summary>
    public bool CanRunCompare =>
        FilePairs.Any(p => p.LeftSide.IsFileSelected && p.RightSide.IsFileSelected) &&
        FilePairs.All(p => p.LeftSide.IsReadyForCompare && p.RightSide.IsReadyForCompare);

    /// <summary>
    /// Will validate the collection of file pairs and may return a rejection.
    /// </summary>
    /// <param name="output"></param>
    /// <returns></returns>
    public bool ValidateSelection(ComparisonOutput output)
    {
        // Validation also updates the valid and invalid marks on rows as a side effect, even when
        // it then returns false.
        BulkInputValidationResult validationResult = ValidateFilePairs(output);

        if (validationResult is BulkInputValid)
        {
            return true;
        }

        // Order matters: the pattern with incomplete indices must come before the general
        // BulkMultiplePairsInvalid case, or it would never match.
        string userMessage = validationResult switch
        {
            BulkInputEmpty => Culture.CompareSelector.Bulk_Error_SelectAtLeastOnePair,
            BulkMultiplePairsInvalid { IncompleteIndices: { Count: > 0 } } => Culture.CompareSelector.Bulk_Error_CompleteUnmatchedPairs,
            BulkMultiplePairsInvalid => Culture.CompareSelector.Bulk_Error_IncompatiblePairs,
            BulkCompareInvalid => Culture.CompareSelector.Bulk_Error_IncompatiblePairs,
            _ => throw new InvalidCaseException(nameof(validationResult))
        };

        // The user is warned and the caller gets false, so it can stop the compare.
        _filePairDialogService.Warn(userMessage);
        return false;
    }

    /// <summary>
    /// Extracts raw input files from all non-empty slots as flat pairs.
    /// </summary>
    public IList<IInputFile> ExtractInputFiles()
    {
        // Builds a flat list with two entries per row that has any file, keeping null for an empty
        // side; fully empty rows are skipped. For example, rows (A,-), (-,-), (C,D) give [A, null,
        // C, D].
        List<IInputFile> files = [];

        foreach (FilePair pair in FilePairs)
        {
            if (pair.LeftSide.File is not null || pair.RightSide.File is not null)
            {
                files.Add(pair.LeftSide.File);
                files.Add(pair.RightSide.File);
            }
        }

        return files;
    }

    /// <summary>
    /// Restores files into slots from a flat list (pairs in consecutive pairs of elements).
    /// </summary>
    public void RestoreInputFiles(IList<IInputFile> files)
    {
        // Reverses ExtractInputFiles: consecutive elements form a row, and an odd trailing element
        // gets a null right side. Entries where both are null are skipped.
        List<FilePair> restoredPairs = [];

        for (int i = 0; i < files.Count; i += 2)
        {
            IInputFile? left = files[i];
            IInputFile? right = i + 1 < files.Count ? files[i + 1] : null;

            if (left is null && right is null)
            {
                continue;
            }

            var pair = CreateFilePair();
            pair.LeftSide.File = left;
            pair.RightSide.File = right;
            restoredPairs.Add(pair);
        }

        // The restored pairs are built before the old rows are removed and disposed one by one.
        FilePairs.ClearOneByOne();

        foreach (FilePair pair in restoredPairs)
        {
            FilePairs.Add(pair);
        }

        // Adds the trailing empty row, or tops the grid up to two rows, after the restored ones.
        SetupNewFilePairs();
        OnDocumentChanged();
    }

    /// <summary>
    /// Moves files selected in the single layout into the pair grid.
    /// </summary>
    /// <param name="left">Left file selected in the single layout, or null.</param>
    /// <param name="right">Right file selected in the single layout, or null.</param>
    /// <param name="column">Which side column to fill.</param>
    /// <param name="files">Additional selected files, if any.</param>
    public void AddFromSingleLayout(
        IInputFile? left,
        IInputFile? right,
        Side column,
        IList<IInputFile> files,
        BulkFileSource source)
    {
        if (_versionOrdering.IsEnabled)
        {
            // With ordering on, the single layout's left and right files and the extra files are
            // planned together as one batch; OfType removes the nulls.
            AddFilesToPairs(new[] { left, right }.OfType<IInputFile>().Concat(files).ToList(), source);
            return;
        }

        // Taken before the pre-matched pair is placed; the column fill below then skips the slot
        // that pair filled.
        int firstFreeRow = FirstFreeRow(0);

        if (left is not null || right is not null)
        {
            // The single layout's pair goes into the first free row; a null side is skipped when
            // the slots are filled.
            AddPreMatchedPairs(new List<IInputFile> { left!, right! }, source);
        }

        // The extra files continue down the chosen column from that row.
        AddFilesToSingleSlotsAfter(files, column, firstFreeRow, source);
    }

    /// <summary>
    /// Adds pre-matched files (left and right as consecutive elements) as pairs, starting
    /// at the first free row.
    /// </summary>
    public void AddPreMatchedPairs(IList<IInputFile> slots, BulkFileSource source)
    {
        // An empty list returns without telemetry.
        if (slots.Count == 0)
        {
            return;
        }

        var (addedFiles, pairsCreated, rowsTouched) = FillSlotsById(slots);

        LogFilesSelected(addedFiles, source);
        FinalizeAssignment(addedFiles, pairsCreated, rowsTouched, source);
    }

    private (IList<IInputFile> addedFiles, int pairsCreated, int rowsTouched) FillSlotsById(IList<IInputFile> slots)
    {
        // The first non-empty pair goes into the first free row, and each following pair goes into
        // the next consecutive row index.
        int nextIndex = FirstFreeRow(0);
        List<IInputFile> addedFiles = [];
        int pairsCreated = 0;
        int rowsPopulated = 0;

        for (int i = 0; i < slots.Count; i += 2)
        {
            IInputFile? left = slots[i];
            IInputFile? right = i + 1 < slots.Count ? slots[i + 1] : null;

            if (left is null && right is null)
            {
                continue;
            }

            // Reuses an existing row while the index is inside the grid, and appends a new row
            // once it passes the end.
            var pair = nextIndex < FilePairs.Count ? FilePairs[nextIndex] : AddNextFilePair();
            nextIndex++;

            if (left is not null)
            {
                pair.LeftSide.File = left;
                addedFiles.Add(left);
            }

            if (right is not null)
            {
                pair.RightSide.File = right;
                addedFiles.Add(right);

                if (left is not null)
                {
                    // Only rows given both files count as created pairs, while every non-empty
                    // entry counts as a touched row. For example, [A, B, C, null] gives 2 rows
                    // touched, 1 pair created, and files A, B, C.
                    pairsCreated++;
                }
            }

            rowsPopulated++;
        }

        return (addedFiles, pairsCreated, rowsTouched: rowsPopulated);
    }

    /// <summary>
    /// Adds dropped files to the pair grid, optionally filling a specific column.
    /// </summary>
    public void AddDroppedFiles(IList<IInputFile> files, Side? column)
    {
        // Returns early on an empty list.
        if (files.Count == 0)
        {
            return;
        }

        // A column only matters with ordering off; with ordering on, it is ignored and the files
        // are planned as pairs.
        if (column is { } side)
        {
            if (!_versionOrdering.IsEnabled)
            {
                AddFilesToSingleSlotsAfter(files, side, 0, BulkFileSource.Drop);
                return;
            }
        }

        AddFilesToPairs(files, BulkFileSource.Drop);
    }

    /// <summary>
    /// Adds files to the pair grid as planned by the version ordering.
    /// </summary>
    public void AddFilesToPairs(IList<IInputFile> newFiles, BulkFileSource source)
    {
        // Returns early on an empty list, so the planner is never called with nothing to place.
        if (newFiles.Count == 0)
        {
            return;
        }

        AddFilesToPairsCore(newFiles, source);
    }

    private void AddFilesToPairsCore(IList<IInputFile> newFiles, BulkFileSource source, GridColumn? column = null)
    {
        var before = _gridArrangement.Capture();

        // The import is planned against the current grid with the ImportMayReseat licence and the
        // optional column restriction.
        var plan = _versionOrdering.PlanSafely(before, newFiles.ToArray(), MatchLicence.ImportMayReseat,
            Logger, $"bulk add ({source})", column);
        Logger.Info($"Version ordering ({source}): {plan.Reason}");

        // The prior snapshot is passed only when the plan reports confident pairs; otherwise null
        // is passed.
        SetupNewFilePairsBatched(() => _gridArrangement.Apply(plan.Rows, plan.ConfidentPairs > 0 ? before : null, false));

        // The files are reported as given, whether or not the plan placed every one of them.
        LogFilesSelected(newFiles, source);
        FinalizeAssignment(newFiles, plan.PairsCreated, plan.RowsTouched, source);
    }

    /// <summary>
    /// Undo is offered only while ordering is enabled and the controller reports that it can undo.
    /// </summary>
    public bool CanUndoArrangement => _versionOrdering.IsEnabled && _gridArrangement.CanUndo;

    /// <summary>
    /// Refreshes whether Re-order and Undo are available.
    /// </summary>
    private void NotifyUndoArrangementStateChanged()
    {
        // Refreshes the button states when a request turns out to be unavailable, so a stale
        // enabled button gets corrected.
        OnPropertyChanged(nameof(CanReorderAll));
        OnPropertyChanged(nameof(CanUndoArrangement));
    }

    public bool UndoArrangementUndoesSort => _gridArrangement.UndoesSort;

    private IRelayCommand? _undoArrangementCmd;
    public IRelayCommand UndoArrangementCmd => _undoArrangementCmd ??= new RelayCommand(UndoArrangement);

    /// <summary>
    /// Restores the grid as it was before the last arrangement.
    /// </summary>
    public void UndoArrangement()
    {
        // Captured before Undo, because the undo can change what UndoesSort reports; this value
        // picks the telemetry event name.
        var undoingSort = _gridArrangement.UndoesSort;

        if (!CanUndoArrangement)
        {
            NotifyUndoArrangementStateChanged();
            return;
        }

        bool restored = false;
        // Notifications are muted during the restore, the same way SetupNewFilePairsBatched does
        // it.
        _isAdoptingCanonicalOrder = true;
        try
        {
            restored = _gridArrangement.Undo();
        }
        finally
        {
            _isAdoptingCanonicalOrder = false;
        }

        // A failed restore leaves the grid untouched and skips the refresh and telemetry.
        if (!restored)
        {
            return;
        }

        SetupNewFilePairs();
        OnDocumentChanged();

        LoggingDto loggingDto = LoggingDtoBuilder.BuildForOptionInBulkChange(
            undoingSort ? "BulkCompareUndoReorder" : "BulkCompareUndoPairing",
            "", "", CompareMultiplePairsSession.Value);
        TrackInsightsPubSub.Instance.TrackCustomRequest(loggingDto);
    }

    /// <summary>
    /// Requires ordering enabled and at least two rows that have a file on either side.
    /// </summary>
    public bool CanReorderAll => _versionOrdering.IsEnabled && FilePairs.Count(p => p.LeftSide.IsFileSelected || p.RightSide.IsFileSelected) >= 2;

    private IAsyncRelayCommand? _reorderAllCmd;
    public IAsyncRelayCommand ReorderAllCmd => _reorderAllCmd ??= new AsyncRelayCommand(ReorderAllAsync);

    /// <summary>
    /// Plans a full re-order of the grid and applies it.
    /// </summary>
    public async Task ReorderAllAsync()
    {
        if (!CanReorderAll)
        {
            NotifyUndoArrangementStateChanged();
            return;
        }

        // Capture is passed as a method group, so the snapshot is taken by the planner;
        // ApplyReorder receives that snapshot with the plan.
        await _versionOrdering.PlanPreparedAsync(_gridArrangement.Capture, ApplyReorder,
            MatchLicence.FullReorder, Logger, "re-order");
    }

    private void ApplyReorder(IReadOnlyList<GridRow> before, MatchPlan plan)
    {
        // Checked again when the plan arrives, because the grid or ordering setting can change
        // while the asynchronous planning runs.
        if (!CanReorderAll)
        {
            NotifyUndoArrangementStateChanged();
            return;
        }

        Logger.Info("Re-order requested: " + plan.Reason);

        // Unlike an import, a re-order always passes the prior snapshot and sets the last argument
        // to true.
        SetupNewFilePairsBatched(() => _gridArrangement.Apply(plan.Rows, before, true));
        // Runs after the batch, so the trailing-row rule and line styles apply to the re-ordered
        // grid.
        SetupNewFilePairs();
        OnDocumentChanged();

        // Started without awaiting, so applying the re-order does not wait for the confirmation
        // timers.
        _ = ShowSortConfirmationAsync(SortWords(before, plan.Rows));

        LoggingDto loggingDto = LoggingDtoBuilder.BuildForOptionInBulkChange(
            "BulkCompareReorderAll", "", "", CompareMultiplePairsSession.Value);
        loggingDto.Metrics.Add("Event.Auto.PairsCreated", plan.PairsCreated);
        TrackInsightsPubSub.Instance.TrackCustomRequest(loggingDto);
    }

    private bool _sortConfirmed;

    /// <summary>
    /// Gets a value indicating whether Reorder All has just succeeded. Cleared after 2 seconds.
    /// </summary>
    public bool SortConfirmed
    {
        get => _sortConfirmed;
        // Every assignment raises the change notification; callers avoid redundant sets.
        private set { _sortConfirmed = value; OnPropertyChanged(nameof(SortConfirmed)); }
    }

    private string? _sortResult;

    /// <summary>
    /// Per-sort confirmation line (bold) — null hides it.
    /// </summary>
    public string? SortResult
    {
        get => _sortResult;
        private set { _sortResult = value; OnPropertyChanged(nameof(SortResult)); }
    }

    /// <summary>
    /// Any document change supersedes the Sort confirmation; generation-guarded so an older
    /// pending revert cannot wipe a newer one.
    /// </summary>
    private int _sortResultGeneration;

    private void InvalidateSortState()
    {
        // Bumping the generation makes any pending ShowSortConfirmationAsync skip its clears.
        _sortResultGeneration++;

        // Set only when the value actually changes, so an ordinary edit raises no extra
        // notifications.
        if (SortConfirmed)
        {
            SortConfirmed = false;
        }

        if (SortResult is not null)
        {
            SortResult = null;
        }
    }

    /// <summary>
    /// The confirmation flag stays on for two seconds.
    /// </summary>
    private static readonly TimeSpan SortConfirmedFlashDuration = TimeSpan.FromSeconds(2);

    /// <summary>
    /// The bold line rides the flash; the detail line outlives it (until the next
    /// sort or the next change, whichever comes first).
    /// </summary>
    private static readonly TimeSpan SortResultLifetime = TimeSpan.FromSeconds(5);

    /// <summary>
    /// Timeline: at 0 s both values are set, at 2 s the flag clears, and at 5 s the result text
    /// clears. Each clear happens only if no newer change has bumped the generation. For example,
    /// an edit at 3 s clears both at once, and the 5 s check then does nothing.
    /// </summary>
    private async Task ShowSortConfirmationAsync(string result)
    {
        // Pre-increment gives this run its own generation and invalidates any earlier pending run.
        int generation = ++_sortResultGeneration;
        SortResult = result;
        SortConfirmed = true;
        await Task.Delay(SortConfirmedFlashDuration);

        if (generation == _sortResultGeneration)
        {
            SortConfirmed = false;
        }

        // Waits the remaining three seconds, so the text disappears five seconds after the sort.
        await Task.Delay(SortResultLifetime - SortConfirmedFlashDuration);

        if (generation == _sortResultGeneration)
        {
            SortResult = null;
        }
    }

    /// <summary>
    /// Builds the confirmation text. For example, after rows (A,B), (C,D), (E,-) there are 2 pairs
    /// and 5 occupied slots, so 1 file is unpaired. The text becomes the many-pairs message with 4
    /// files and 2 pairs, wrapped with the one-unpaired message.
    /// </summary>
    internal static string SortWords(IReadOnlyList<GridRow> before, IReadOnlyList<GridRow> after)
    {
        int pairs = after.Count(row => row.IsCompletePair);

        if (pairs == 0)
        {
            return Culture.CompareSelector.Bulk_SortNothingToPair;
        }

        // A no-op Sort (the canonical pairing) reports as such instead of implying a change.
        if (Pairs(before).SequenceEqual(Pairs(after)))
        {
            return Culture.CompareSelector.Bulk_SortAlreadyInOrder;
        }

        string paired = pairs == 1
            ? Culture.CompareSelector.Bulk_SortPairedOne
            : string.Format(System.Globalization.CultureInfo.CurrentCulture, Culture.CompareSelector.Bulk_SortPairedMany, pairs * 2, pairs);

        // Unpaired files are all occupied slots minus two for each complete pair.
        int stranded = after.Sum(row => (row.Left.IsOccupied ? 1 : 0) + (row.Right.IsOccupied ? 1 : 0)) - pairs * 2;

        return stranded == 0
            ? paired
            : string.Format(System.Globalization.CultureInfo.CurrentCulture, Culture.CompareSelector.Bulk_SortPairedWithUnpaired, paired, string.Format(System.Globalization.CultureInfo.CurrentCulture, Culture.CompareSelector.Bulk_SortLeftUnpaired, stranded));
    }

    /// <summary>
    /// Skips fully empty rows, so added or removed blank rows do not make a sort look like a
    /// change; the tuples are compared element by element.
    /// </summary>
    internal static IEnumerable<(IInputFile? left, IInputFile? right)> Pairs(IReadOnlyList<GridRow> rows)
        => rows.Where(r => r.Left.IsOccupied || r.Right.IsOccupied).Select(r => (r.Left.File, r.Right.File));

    /// <summary>
    /// Reports the count and types of the selected files and where they came from.
    /// </summary>
    private void LogFilesSelected(IList<IInputFile> files, BulkFileSource source)
    {
        // Extensions are lowercased so the telemetry values match regardless of file name case.
        List<string> fileTypes = [.. files.Select(f => f.GetExtension().ToString().ToLowerInvariant())];

        LoggingDto loggingDto = LoggingDtoBuilder.BuildForOptionInBulkChange("FilesSelected", "", "", CompareMultiplePairsSession.Value);
        loggingDto.Metrics.Add("Event.Bulk.FileCount", files.Count);
        loggingDto.Properties.Add("Event.Bulk.FileType", string.Join(", ", fileTypes));
        loggingDto.Properties.Add("Event.Source", source.ToTelemetrySource());
        TrackInsightsPubSub.Instance.TrackCustomRequest(loggingDto);
    }

    /// <summary>
    /// Handles files dropped from Windows Explorer.
    /// </summary>
    public async void HandleExternalDrop(DragEventArgs e, Side? column)
    {
        // Marked handled before the first await, because the event's handling decision is made
        // synchronously.
        e.Handled = true;
        var timing = FileAddTiming.ForDrop(Logger, "pairs drop");

        try
        {
            // Input files are created from the drag data under the timing scope, so the resolve
            // time is measured.
            var files = await timing.WhileCurrent(() => _dragAndDropInputFileFactory.CreateAsync(e.Data));
            timing.Mark($"drop resolved {files?.Count ?? 0} file(s)");

            // A null or empty result adds nothing and logs no file addition.
            if (files is not null && files.Any())
            {
                AddDroppedFiles(files.ToList(), column);
                timing.Mark("file(s) added");
                timing.MarkWhenRendered("slot rendered");
            }
        }
        catch (InputFileException ifex)
        {
            // Input file errors are shown to the user as a warning.
            _filePairDialogService.Warn(ifex.Message);
        }
        catch (Exception exception)
        {
            // Any other exception is logged. This is needed because the method is async void, and
            // an exception escaping it would be raised on the synchronization context.
            Logger.Error(exception);
        }
    }

    public void Dispose()
    {
        // Detached first, so disposing the pairs below does not go through OnFilePairChanged;
        // FilePairs keeps its items.
        FilePairs.CollectionChanged -= OnFilePairChanged;
        foreach (var filePair in FilePairs.ToList())
        {
            filePair.BothSidesEmpty -= OnEmptySide;
            filePair.AnySideSelected -= OnSelectedSide;
            filePair.SideBrowseRequested -= OnFilePairBrowseRequested;
            _readyForCompareObserver.Untrack(filePair.LeftSide);
            _readyForCompareObserver.Untrack(filePair.RightSide);
            filePair.Dispose();
        }

        // The observer is disposed only after each side has been untracked.
        _readyForCompareObserver.Dispose();
        // Removes the tab-scoped drop registration made in the constructor.
        _globalMessenger.UnregisterAll(this);
        // The owner's scope, when set, ends together with this view model.
        OwningScope?.Dispose();
    }
}
