/*
 * Keeps an ordered list of file slots for a timeline comparison, where each pair of neighbouring
 * selected files becomes one comparison. Files arrive from tab-scoped drop messages, external
 * drag-and-drop, browse dialogs and the version picker, and each route ends either in AppendFiles
 * or in setting one slot's File. After any change, EnsureTrailingEmptySlot keeps the slot list
 * padded and flagged, and HandleSessionDocumentChanged tells the session messenger and refreshes
 * the bound properties. FileSlots_CollectionChanged ties each slot's event subscriptions and
 * disposal to its membership in FileSlots. Dispose undoes those subscriptions and the messenger
 * registration.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Text;
using System.Windows;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Lornetec.CompareRunner;
using Lornetec.CompareTool.CompareSelector.DragAndDrop;
using Lornetec.CompareTool.CompareSelector.Messages;
using Lornetec.CompareTool.CompareSelector.MultipleFilesInputs;
using Lornetec.CompareTool.CompareSelector.MultiplePairsUi;
using Lornetec.CompareTool.ComparisonDisplay;
using Lornetec.CompareTool.ComparisonInputValidation;
using Lornetec.CompareTool.Configuration;
using Lornetec.CompareTool.CustomControls;
using Lornetec.CompareTool.InputFile;
using Lornetec.CompareTool.Messaging;
using Lornetec.CompareTool.SettingsUi;
using Lornetec.Dms.InputFile;
using Lornetec.ExceptionHandling;
using Lornetec.Utilities.NetFramework.Windows;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;
using log4net;

namespace Lornetec.CompareTool.CompareSelector.TimelineUi;

public sealed class TimelineSelectorControlViewModel
    : LornetecViewModelBase, IDisposable, IInputFilePoolLayout
{
    private static readonly ILog _logger = LogManager.GetLogger(typeof(TimelineSelectorControlViewModel));
    /// <summary>
    /// Both formats are parsed once per type and are chosen in Summary by pair count: the singular
    /// one when there is exactly one pair, the plural one otherwise.
    /// </summary>
    private static readonly CompositeFormat _Summary_Format = CompositeFormat.Parse(Culture.CompareSelector.Timeline_Summary);
    private static readonly CompositeFormat _Summary_Format_Plural = CompositeFormat.Parse(Culture.CompareSelector.Timeline_Summary_Plural);
    private readonly DragAndDropInputFileFactory _dragAndDropInputFileFactory;
    private readonly IDialogService _dialogService;
    private readonly IDesktopSettingsProvider _desktopSettingsProvider;
    private readonly IDispatcherWrapper _dispatcher;
    private readonly SettingsState _settingState;
    private readonly IInputResourceIdentifierResolverService _resolverService;
    private readonly VersionPickerCoordinator _versionPicker;
    private readonly SlotBrowseService _browseService;
    private readonly TabId _tabId;
    private readonly ICompareSelectorSessionMessenger _sessionMessenger;
    private readonly IGlobalMessenger _globalMessenger;
    private readonly SideViewModelDependencies _sideDependencies;
    private readonly ReadyForCompareChangeObserver _readyObserver;

    /// <summary>
    /// Disposed as the last step of Dispose.
    /// </summary>
    internal IDisposable? OwningScope { get; set; }

    public TimelineSelectorControlViewModel(
        IWindowConfigurationProvider windowConfigurationProvider,
        IDialogService dialogService,
        IDesktopSettingsProvider desktopSettingsProvider,
        IDispatcherWrapper dispatcherWrapper,
        DragAndDropInputFileFactory dragAndDropInputFileFactory,
        SettingsState settingState,
        IInputResourceIdentifierResolverService inputResourceIdentifierResolverService,
        VersionPickerCoordinator versionPicker,
        SlotBrowseService slotBrowseService,
        TabId tabId,
        SideViewModelDependencies sideDependencies) : base(windowConfigurationProvider)
    {
        CompareMultiplePairsSession = CompareMultiplePairsSession.Create();
        _sideDependencies = sideDependencies;
        _sessionMessenger = sideDependencies.SessionMessenger;
        _globalMessenger = sideDependencies.GlobalMessenger;
        // Constructed with HandleSessionDocumentChanged as its callback; slots are tracked and
        // untracked in the collection handler.
        _readyObserver = new ReadyForCompareChangeObserver(HandleSessionDocumentChanged);
        _dialogService = dialogService;
        _desktopSettingsProvider = desktopSettingsProvider;
        _dispatcher = dispatcherWrapper;
        _dragAndDropInputFileFactory = dragAndDropInputFileFactory;
        _settingState = settingState;
        _resolverService = inputResourceIdentifierResolverService;
        _versionPicker = versionPicker;
        _browseService = slotBrowseService;
        _tabId = tabId;
        FileSlots = new ObservableCollection<SideViewModel>();
        // Subscribed before the first slots are added, so the initial empty slots also receive
        // event handlers and readiness tracking.
        FileSlots.CollectionChanged += FileSlots_CollectionChanged;
        EnsureTrailingEmptySlot();
        // The TabId token limits delivery to drops for this tab, and the static lambda gets the
        // recipient as a parameter instead of capturing this. Dispose removes the registration
        // with UnregisterAll.
        _globalMessenger.Register<TimelineSelectorControlViewModel, MultipleInputFilesDroppedMessage, TabId>(this, _tabId,
            static (recipient, message) => recipient.AppendFiles(message.Value));
        ResetToDefaultSlots();
    }

    public CompareMultiplePairsSession CompareMultiplePairsSession { get; private set; }
    public ObservableCollection<SideViewModel> FileSlots { get; }

    /// <summary>Enabled when at least 2 slots are filled and all have completed loading.</summary>
    public bool CanRunCompare => FileSlots.Count(static s => s.IsFileSelected) >= 2
                                  && FileSlots.All(static slot => slot.IsReadyForCompare);

    /// <summary>
    /// Validates each consecutive pair using the existing full matrix check.
    /// </summary>
    public bool ValidateSelection(ComparisonOutput output)
    {
        // Order follows the slot list, and empty slots in between are skipped.
        IReadOnlyList<IInputFile> files = GetFiles();

        if (files.Count < 2)
        {
            _dialogService.Warn(Culture.CompareSelector.Timeline_Error_SelectAtLeastTwoFiles);
            return false;
        }

        // Checks only neighbouring pairs by extension: with files [a,b,c] it checks (a,b) and then
        // (b,c), warning and stopping at the first failure.
        for (int i = 0; i < files.Count - 1; i++)
        {
            FileExtension previous = files[i].OriginalFileName.Extension;
            FileExtension current = files[i + 1].OriginalFileName.Extension;

            if (ComparisonInputValidator.ValidateUserSelection(previous, current, output, true) is InputValidationFailure failure)
            {
                _dialogService.Warn(failure.Message);
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// The null-forgiving File! relies on IsFileSelected meaning the slot holds a file.
    /// </summary>
    public IReadOnlyList<IInputFile> GetFiles()
        => FileSlots.Where(s => s.IsFileSelected).Select(s => s.File!).ToList();

    /// <summary>
    /// Returns a new list, so callers can change it without touching the slots.
    /// </summary>
    public IList<IInputFile> ExtractInputFiles() => GetFiles().ToList();

    public ComparisonInputFileContext ResolveLaunchInputContext()
    {
        IReadOnlyList<IInputFile> files = GetFiles();
        if (files.Count < 2)
        {
            // Unlike ValidateSelection, this reports too few files by throwing instead of warning.
            throw new InvalidOperationException("Timeline requires at least 2 files");
        }

        // The telemetry event is sent before the context is built and uses the current session
        // value.
        LoggingDto timelineLoggingDto = LoggingDtoBuilder.BuildForOptionInBulkChange(
            ComparisonLayout.Timeline.ToString(),
            string.Empty,
            string.Empty,
            CompareMultiplePairsSession.Value);
        TrackInsightsPubSub.Instance.TrackCustomRequest(timelineLoggingDto);

        // Pairs are formed from the compacted file order by SelectPairwise and tagged with the
        // Timeline layout.
        return new ComparisonInputFileContext(
            files.SelectPairwise().ToList(),
            ComparisonLayout.Timeline);
    }

    public string Summary
    {
        get
        {
            IReadOnlyList<IInputFile> files = GetFiles();
            if (files.Count < 2) return string.Empty;
            // With four files, count is 3 and the labels are "v0–v1, v1–v2, v2–v3", passed to the
            // plural format together with 3.
            int count = files.Count - 1;
            IEnumerable<string> labels = Enumerable.Range(0, count).Select(i => $"v{i}–v{i + 1}");
            CompositeFormat fmt = count == 1 ? _Summary_Format : _Summary_Format_Plural;
            return string.Format(System.Globalization.CultureInfo.CurrentCulture, fmt, count, string.Join(", ", labels));
        }
    }

    private void ResetToDefaultSlots()
    {
        // Unlike RemoveAll, this also replaces the session with a fresh one after the slots are
        // rebuilt.
        FileSlots.ClearOneByOne();
        EnsureTrailingEmptySlot();
        CompareMultiplePairsSession = CompareMultiplePairsSession.Create();
    }

    public bool CanReverse => FileSlots.Count(static s => s.IsFileSelected) >= 2;
    public bool CanClearAll => FileSlots.Any(static s => s.IsFileSelected);

    private IRelayCommand? _reverseCmd;
    /// <summary>
    /// The command is created on first access and then reused.
    /// </summary>
    public IRelayCommand ReverseCmd => _reverseCmd ??= new RelayCommand(Reverse);

    /// <summary>
    /// Filled slots are first moved to the front positions, keeping their order. Each pass moves the last filled slot to
    /// position i. With three files [a,b,c,empty]: i=0 gives [c,a,b,empty], and i=1 gives
    /// [c,b,a,empty].
    /// </summary>
    public void Reverse()
    {
        int filled = FileSlots.Count(static s => s.IsFileSelected);
        if (filled < 2) return;

        int front = 0;
        // Compacts filled slots to the front: [a,empty,b,c] becomes [a,b,empty,c] at j=2 and
        // [a,b,c,empty] at j=3. Move actions are ignored by the collection handler, so slots keep
        // their subscriptions.
        for (int j = 0; j < FileSlots.Count; j++)
            if (FileSlots[j].IsFileSelected) FileSlots.Move(j, front++);

        // Only positions 0 to filled-1 are touched, so empty slots stay after the reversed files.
        for (int i = 0; i < filled - 1; i++)
            FileSlots.Move(filled - 1, i);

        // Positions changed, so the IsRequired and ShowDownArrow flags are recomputed here.
        EnsureTrailingEmptySlot();
        HandleSessionDocumentChanged();

        LoggingDto timelineLoggingDto = LoggingDtoBuilder.BuildForOptionInBulkChange(
            "TimelineReversed",
            string.Empty,
            string.Empty,
            CompareMultiplePairsSession.Value);
        TrackInsightsPubSub.Instance.TrackCustomRequest(timelineLoggingDto);
    }

    public IRelayCommand ClearAllCommand => new RelayCommand(RemoveAll);

    public void RemoveAll()
    {
        // Removed slots are unsubscribed and disposed by the collection handler, and three new
        // empty slots are then added. The session is kept.
        FileSlots.ClearOneByOne();
        EnsureTrailingEmptySlot();
        HandleSessionDocumentChanged();
        LoggingDto timelineLoggingDto = LoggingDtoBuilder.BuildForOptionInBulkChange(
            "TimelineClearAllTriggered",
            string.Empty,
            string.Empty,
            CompareMultiplePairsSession.Value);
        TrackInsightsPubSub.Instance.TrackCustomRequest(timelineLoggingDto);
    }

    public void AppendFiles(IList<IInputFile> files)
    {
        // Without this flag, each File assignment would run Slot_FileChanged and pad and notify
        // once per file; the finally block clears the flag even if a setter throws.
        _suppressChanges = true;
        try
        {
            foreach (IInputFile file in files)
            {
                // Takes the first empty slot anywhere, including a gap: appending d to
                // [a,empty,c,empty] gives [a,d,c,empty].
                SideViewModel? slot = FileSlots.FirstOrDefault(static s => !s.IsFileSelected);
                if (slot is not null)
                {
                    slot.File = file;
                }
                else
                {
                    // Add still passes through the collection handler, which does not check the
                    // suppress flag, so the new slot is subscribed and tracked.
                    var inserted = CreateSlot();
                    inserted.File = file;
                    FileSlots.Add(inserted);
                }
            }
        }
        finally
        {
            _suppressChanges = false;
        }
        EnsureTrailingEmptySlot();
        HandleSessionDocumentChanged();

        LoggingDto timelineLoggingDto = LoggingDtoBuilder.BuildForOptionInBulkChange(
            "TimelineFilesSelected",
            string.Empty,
            string.Empty,
            CompareMultiplePairsSession.Value);
        // Counts the files passed in, whether they filled existing slots or new ones.
        timelineLoggingDto.Metrics.Add("Event.Timeline.FileCount", files.Count);
        TrackInsightsPubSub.Instance.TrackCustomRequest(timelineLoggingDto);
    }

    public void RestoreInputFiles(IList<IInputFile> files)
    {
        _suppressChanges = true;
        try
        {
            // Slots are built before clearing, and OfType drops null entries from the list.
            SideViewModel[] slots = files.OfType<IInputFile>().Select(CreateSlotWithFile).ToArray();
            FileSlots.ClearOneByOne();
            foreach (SideViewModel slot in slots)
            {
                // Only restored files are added here; the trailing empty slot and minimum slot
                // count come from EnsureTrailingEmptySlot afterwards.
                FileSlots.Add(slot);
            }
        }
        finally
        {
            _suppressChanges = false;
        }
        EnsureTrailingEmptySlot();
        HandleSessionDocumentChanged();
    }

    /// <summary>
    /// async void event handler, so every exception is caught here because no caller can observe
    /// it.
    /// </summary>
    public async void HandleExternalDrop(DragEventArgs e)
    {
        // Set before the first await so the routed event sees it as handled while it is still
        // being raised.
        e.Handled = true;

        FileAddTiming drop = FileAddTiming.ForDrop(_logger, "timeline drop");
        try
        {
            var files = await drop.WhileCurrent(() => _dragAndDropInputFileFactory.CreateAsync(e.Data));
            drop.Mark($"drop resolved {files?.Count ?? 0} file(s)");
            // A null or empty result adds nothing and skips the render marks.
            if (files is { Count: > 0 })
            {
                AppendFiles(files.ToList());
                drop.Mark("file(s) added");
                drop.MarkWhenRendered("slot rendered");
            }
        }
        catch (InputFileException ex)
        {
            // Input-file errors are shown to the user; any other exception is only logged.
            _dialogService.Warn(ex.Message);
        }
        catch (Exception ex)
        {
            _logger.Error(ex);
        }
    }

    /// <summary>
    /// Every slot shares the same factory, settings, dialog service, tab and dependencies.
    /// </summary>
    private SideViewModel CreateSlot()
        => new(
            _dragAndDropInputFileFactory,
            _desktopSettingsProvider,
            _settingState,
            _dialogService,
            _tabId,
            _sideDependencies);

    private SideViewModel CreateSlotWithFile(IInputFile file)
    {
        SideViewModel slot = CreateSlot();
        slot.File = file;
        return slot;
    }

    /// <summary>
    /// Read only by Slot_FileChanged and set only around bulk slot changes.
    /// </summary>
    private bool _suppressChanges;

    private void FileSlots_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        // Position-index bookkeeping only — no item content change occurred.
        if (e.Action == NotifyCollectionChangedAction.Move) return;

        // A Replace action has both NewItems and OldItems, so the incoming slot is subscribed and
        // the outgoing one released.
        if (e.NewItems is not null)
        {
            foreach (SideViewModel slot in e.NewItems)
            {
                slot.FileChanged += Slot_FileChanged;
                slot.BrowseRequested += Slot_BrowseRequested;
                slot.SelectVersionRequested += Slot_SelectVersionRequested;
                slot.AddVersionsRequested += Slot_AddVersionsRequested;
                _readyObserver.Track(slot);
            }
        }

        if (e.OldItems is not null)
        {
            // A removed slot is disposed here, so it must not be reinserted into FileSlots
            // afterwards.
            foreach (SideViewModel slot in e.OldItems)
            {
                slot.FileChanged -= Slot_FileChanged;
                slot.BrowseRequested -= Slot_BrowseRequested;
                slot.SelectVersionRequested -= Slot_SelectVersionRequested;
                slot.AddVersionsRequested -= Slot_AddVersionsRequested;
                _readyObserver.Untrack(slot);
                slot.Dispose();
            }
        }
    }

    private void Slot_SelectVersionRequested(object? sender, EventArgs e)
    {
        if (sender is not SideViewModel slot) return;
        // The chosen version replaces the file in the same slot, keeping its position in the
        // timeline.
        _versionPicker.ChangeVersion(slot, selectedFile => slot.File = selectedFile);
    }

    private void Slot_AddVersionsRequested(object? sender, EventArgs e)
    {
        if (sender is not SideViewModel slot) return;
        // Added versions go through AppendFiles, so they fill empty slots first, then extend the
        // list.
        _versionPicker.AddVersions(slot, files => AppendFiles(files.ToList()));
    }

    private void Slot_FileChanged(object? sender, EventArgs e)
    {
        // Bulk operations pad and notify once themselves after clearing the flag.
        if (_suppressChanges) return;
        EnsureTrailingEmptySlot();
        HandleSessionDocumentChanged();
    }

    private void Slot_BrowseRequested(object? sender, SideViewModel.SideBrowseType browseType)
    {
        SideViewModel? slot = (SideViewModel?)sender;
        if (slot is null) return;

        _browseService.HandleBrowse(browseType, files =>
        {
            // Runs through the dispatcher so the slot and the collection are changed there instead
            // of on the thread running the browse callback.
            _dispatcher.Run(() =>
            {
                // The browsing slot takes the first file; when three are picked, the other two go
                // to the first empty slots via AppendFiles.
                slot.File = files[0];

                if (files.Count > 1)
                {
                    AppendFiles([.. files.Skip(1)]);
                }
            });
        });
    }

    private void EnsureTrailingEmptySlot()
    {
        while (FileSlots.Count < 3) FileSlots.Add(CreateSlot());

        // Adds at most one slot per call and never removes empty slots in the middle: [a,b,c]
        // becomes [a,b,c,empty], while [a,empty,empty] stays as it is.
        if (FileSlots.Last().IsFileSelected)
        {
            FileSlots.Add(CreateSlot());
        }

        ApplySlotFlags();
        // CanRunCompare and Summary depend on the slot list, so they are raised even for changes
        // that skip HandleSessionDocumentChanged, such as construction.
        OnPropertyChanged(nameof(CanRunCompare));
        OnPropertyChanged(nameof(Summary));
    }

    private void ApplySlotFlags()
    {
        for (int i = 0; i < FileSlots.Count; i++)
        {
            SideViewModel slot = FileSlots[i];
            // The first two positions are marked required, matching the two-file minimum, and
            // every slot except the last shows the down arrow.
            slot.IsRequired = i < 2;
            slot.ShowDownArrow = i < FileSlots.Count - 1;
        }
    }

    private void HandleSessionDocumentChanged()
    {
        // Other parts of the selector session learn of the change through this message before the
        // bound properties refresh.
        _sessionMessenger.Send(new CompareSelectorDocumentChangedMessage());
        OnPropertyChanged(nameof(CanRunCompare));
        OnPropertyChanged(nameof(CanReverse));
        OnPropertyChanged(nameof(CanClearAll));
        OnPropertyChanged(nameof(Summary));
    }

    public void Dispose()
    {
        // Detached first so that nothing reacts to collection changes during teardown; slots are
        // released from a copy of the list.
        FileSlots.CollectionChanged -= FileSlots_CollectionChanged;
        foreach (SideViewModel slot in FileSlots.ToList())
        {
            slot.FileChanged -= Slot_FileChanged;
            slot.BrowseRequested -= Slot_BrowseRequested;
            slot.SelectVersionRequested -= Slot_SelectVersionRequested;
            slot.AddVersionsRequested -= Slot_AddVersionsRequested;
            _readyObserver.Untrack(slot);
            slot.Dispose();
        }
        _readyObserver.Dispose();
        _globalMessenger.UnregisterAll(this);
        // The owning scope is disposed last, after all slots and registrations are released.
        OwningScope?.Dispose();
    }
}
