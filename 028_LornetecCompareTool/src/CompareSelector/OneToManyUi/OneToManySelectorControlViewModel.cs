/*
 * Drives a file selector with one reference slot and a growing list of comparison slots, each a
 * SideViewModel. Files arrive from drops, browse dialogs, the version picker, tab-scoped messages
 * and session restore. They fill the reference first and comparison slots after it, and the list
 * is kept at two or more slots with an empty one at the end. While a batch is applied, a flag
 * stops slot file-change handlers from reshaping the list; once the batch is done, the spare slot
 * is restored and the selection-change notifications go out. Orientation picks the column that
 * holds the reference and the direction of each generated pair.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using Autofac;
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
using Lornetec.CompareTool.Messaging;
using Lornetec.CompareTool.SettingsUi;
using Lornetec.Culture;
using Lornetec.Dms.InputFile;
using Lornetec.ExceptionHandling;
using Lornetec.Utilities.NetFramework.Windows;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;
using log4net;

namespace Lornetec.CompareTool.CompareSelector.OneToManyUi
{
    public sealed class OneToManySelectorControlViewModel :
        LornetecViewModelBase,
        IDisposable,
        IInputFilePoolLayout
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(OneToManySelectorControlViewModel));

        private readonly DragAndDropInputFileFactory _dragAndDropInputFileFactory;
        private readonly IDialogService _dialogService;
        private readonly IDesktopSettingsProvider _desktopSettingsProvider;
        private readonly IDispatcherWrapper _dispatcher;
        private readonly SettingsState _settingsState;
        private readonly SlotBrowseService _slotBrowser;
        private readonly VersionPickerCoordinator _versionPicker;
        private readonly TabId _tabId;
        private readonly ICompareSelectorSessionMessenger _sessionMessenger;
        private readonly IGlobalMessenger _globalMessenger;
        private readonly SideViewModelDependencies _sideDependencies;
        private readonly ReadyForCompareChangeObserver _readyObserver;
        /// <summary>
        /// Set to true while a batch assigns files to slots. OnSlotFileChanged returns early while
        /// it is set, so EnsureSpareSlot cannot add slots in the middle of a loop. The reference
        /// slot's handler does not check this flag.
        /// </summary>
        private bool _syncingFromCollection;

        /// <summary>
        /// Disposed last in Dispose; may be left null.
        /// </summary>
        internal IDisposable OwningScope { get; set; }

        public OneToManySelectorControlViewModel(
            IWindowConfigurationProvider windowConfigurationProvider,
            IDialogService dialogService,
            IDesktopSettingsProvider desktopSettingsProvider,
            IDispatcherWrapper dispatcherWrapper,
            DragAndDropInputFileFactory dragAndDropInputFileFactory,
            SettingsState settingState,
            SlotBrowseService slotBrowseService,
            VersionPickerCoordinator versionPicker,
            TabId tabId,
            SideViewModelDependencies sideDependencies
        ) : base(windowConfigurationProvider)
        {
            // One session per view model; its Value goes with every telemetry event this class
            // sends.
            CompareMultiplePairsSession = CompareMultiplePairsSession.Create();
            _dialogService = dialogService;
            _desktopSettingsProvider = desktopSettingsProvider;
            _dispatcher = dispatcherWrapper;
            _dragAndDropInputFileFactory = dragAndDropInputFileFactory;
            _settingsState = settingState;
            _slotBrowser = slotBrowseService;
            _versionPicker = versionPicker;
            _tabId = tabId;
            _sideDependencies = sideDependencies;
            _sessionMessenger = sideDependencies.SessionMessenger;
            _globalMessenger = sideDependencies.GlobalMessenger;
            // The observer calls RaiseSelectionAffectingChange when a tracked slot changes. The
            // reference is tracked here, and comparison slots are tracked as they enter the
            // collection.
            _readyObserver = new ReadyForCompareChangeObserver(RaiseSelectionAffectingChange);

            ReferenceSlot = CreateSlot();
            _readyObserver.Track(ReferenceSlot);
            ComparisonSlots = new ObservableCollection<SideViewModel>();
            // Subscribed before EnsureSpareSlot, so the two initial slots pass through
            // OnSlotsCollectionChanged and get their handlers and tracking.
            ComparisonSlots.CollectionChanged += OnSlotsCollectionChanged;
            EnsureSpareSlot();

            ReferenceSlot.FileChanged += OnReferenceFileChanged;
            ReferenceSlot.BrowseRequested += OnReferenceBrowseRequested;
            ReferenceSlot.SelectVersionRequested += OnSlotSelectVersionRequested;
            ReferenceSlot.AddVersionsRequested += OnSlotAddVersionsRequested;
            // Keyed by the tab id, so only drops for this tab arrive here. The static lambda
            // reaches the instance through recipient. A drop aimed at a slot goes to that slot's
            // visual side; an untargeted drop is appended.
            _globalMessenger.Register<OneToManySelectorControlViewModel, MultipleInputFilesDroppedMessage, TabId>(this, _tabId,
                static (recipient, message) =>
                {
                    var targetSlot = message.TargetSlot;
                    if (targetSlot is not null)
                    {
                        recipient.AddFilesToVisualSlot(targetSlot, message.Value);
                        return;
                    }

                    recipient.AppendFiles(message.Value);
                });

        }

        public SideViewModel ReferenceSlot { get; }

        public ObservableCollection<SideViewModel> ComparisonSlots { get; }

        private CompareMultiplePairsSession CompareMultiplePairsSession { get; set; }
        /// <summary>
        /// The setter returns early when the value is unchanged. Otherwise it raises the two column
        /// properties and redraws connector lines. It does not raise the selection change itself;
        /// Swap does that.
        /// </summary>
        internal OneToManyOrientation Orientation
        {
            get;
            private set
            {
                if (field == value) return;
                field = value;
                OnPropertyChanged(nameof(ReferenceColumn));
                OnPropertyChanged(nameof(ComparisonColumn));
                ApplyLabelLayout();
            }
        }

        /// <summary>
        /// OneToMany puts the reference in column 0 and the comparisons in column 2; ManyToOne
        /// swaps them.
        /// </summary>
        public int ReferenceColumn => Orientation == OneToManyOrientation.OneToMany ? 0 : 2;
        public int ComparisonColumn => Orientation == OneToManyOrientation.OneToMany ? 2 : 0;

        public string LeftColumnHeader => Lornetec.Culture.CompareSelector.LeftHeader;
        public string RightColumnHeader => Lornetec.Culture.CompareSelector.RightHeader_Plural;

        /// <summary>
        /// True once any slot, reference or comparison, holds a file; CanClearAll gives the same
        /// value.
        /// </summary>
        public bool SwapButtonEnabled => ReferenceSlot.IsFileSelected || ComparisonSlots.Any(s => s.IsFileSelected);
        public bool CanClearAll => SwapButtonEnabled;

        private IRelayCommand? _swapCmd;
        /// <summary>
        /// Created on first access and cached.
        /// </summary>
        public IRelayCommand SwapCmd => _swapCmd ??= new RelayCommand(Swap);

        public void Swap()
        {
            // Toggles between the two orientations. The selection-change notice that follows is
            // needed because the orientation reverses every pair ResolveLaunchInputContext builds.
            Orientation = Orientation == OneToManyOrientation.OneToMany
                ? OneToManyOrientation.ManyToOne
                : OneToManyOrientation.OneToMany;
            var loggingDto = LoggingDtoBuilder.BuildForOptionInBulkChange("OneToManySwapTriggered", string.Empty, string.Empty,CompareMultiplePairsSession.Value);
            TrackInsightsPubSub.Instance.TrackCustomRequest(loggingDto);
            RaiseSelectionAffectingChange();
        }

        /// <summary>
        /// Needs a reference file and at least one comparison file. The readiness check covers
        /// every comparison slot, empty spare slots included.
        /// </summary>
        public bool CanRunCompare => ReferenceSlot.IsFileSelected
                                  && ComparisonSlots.Any(s => s.IsFileSelected)
                                  && ReferenceSlot.IsReadyForCompare
                                  && ComparisonSlots.All(slot => slot.IsReadyForCompare);

        /// <summary>
        /// Returns false with a warning at the first problem. The null-forgiving access on the
        /// reference is backed by CanRunCompare having confirmed it has a file. Each filled
        /// comparison slot's extension is then checked against the reference extension in display
        /// order.
        /// </summary>
        public bool ValidateSelection(ComparisonOutput output)
        {
            if (!CanRunCompare)
            {
                _dialogService.Warn(Lornetec.Culture.CompareSelector.Bulk_Error_SelectAtLeastOnePair);
                return false;
            }

            var referenceExtension = ReferenceSlot.File!.OriginalFileName.Extension;
            foreach (var slot in ComparisonSlots.Where(s => s.IsFileSelected))
            {
                var comparisonExtension = slot.File!.OriginalFileName.Extension;
                if (ComparisonInputValidator.ValidateUserSelection(referenceExtension, comparisonExtension, output, true)
                        is InputValidationFailure inputValidationFailure)
                {
                    _dialogService.Warn(inputValidationFailure.Message);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Reference first, then filled comparison slots in display order. Returns an empty list,
        /// never null, when nothing is selected.
        /// </summary>
        public IList<IInputFile>? ExtractInputFiles()
        {
            var result = new List<IInputFile>();
            var reference = ReferenceSlot.File;
            if (reference is not null) result.Add(reference);
            result.AddRange(ComparisonSlots.Where(s => s.IsFileSelected).Select(s => s.File!));
            return result;
        }

        /// <summary>
        /// Throws when there is no reference. Example: with reference R and comparisons A and B,
        /// OneToMany gives (R,A),(R,B) with SingleSelection, and ManyToOne gives (A,R),(B,R) with
        /// MultipleSelectionSingleSide.
        /// </summary>
        public ComparisonInputFileContext ResolveLaunchInputContext()
        {
            var referenceFile = ReferenceSlot.File
                ?? throw new InvalidOperationException("One-to-many layout requires a reference input file");

            var comparisonFiles = ComparisonSlots
                .Where(slot => slot.IsFileSelected)
                .Select(slot => slot.File)
                .WhereNotNull()
                .ToList();

            var comparisonLayout = Orientation == OneToManyOrientation.OneToMany
                ? ComparisonLayout.SingleSelection
                : ComparisonLayout.MultipleSelectionSingleSide;
            var loggingDto = LoggingDtoBuilder.BuildForOptionInBulkChange(comparisonLayout.ToString(), string.Empty, string.Empty, CompareMultiplePairsSession.Value);
            TrackInsightsPubSub.Instance.TrackCustomRequest(loggingDto);

            var pairs = comparisonFiles.Select(file => Orientation == OneToManyOrientation.OneToMany
                    ? (reference: referenceFile, comparison: file)
                    : (reference: file, comparison: referenceFile))
                .ToList();

            return new ComparisonInputFileContext(pairs, comparisonLayout);
        }

        private SideViewModel CreateSlot()
        {
            return new SideViewModel(_dragAndDropInputFileFactory, _desktopSettingsProvider, _settingsState, _dialogService, _tabId, _sideDependencies);
        }

        /// <summary>
        /// For each file in turn, fills the reference if it is empty and otherwise passes the file
        /// to AppendFileToVisualComparison. Empty gaps are then compacted away. Example: slots
        /// [empty, empty] plus file A become [empty, A]; compaction removes index 0 to leave [A],
        /// and EnsureSpareSlot adds [A, empty].
        /// </summary>
        public void AppendFiles(IList<IInputFile> files)
        {
            _syncingFromCollection = true;
            try
            {
                foreach (var file in files)
                {
                    if (!ReferenceSlot.IsFileSelected)
                        ReferenceSlot.File = file;
                    else
                        AppendFileToVisualComparison(file);
                }
            }
            finally
            {
                _syncingFromCollection = false;
            }

            // Walks backwards from the second-to-last slot so that removals do not shift the
            // indices still to be visited, and the last slot is kept as the spare. Example: [A,
            // empty, B, empty] becomes [A, B, empty].
            for (var i = ComparisonSlots.Count - 2; i >= 0; i--)
                if (!ComparisonSlots[i].IsFileSelected)
                    ComparisonSlots.RemoveAt(i);
            EnsureSpareSlot();
            RaiseSelectionAffectingChange();
        }

        /// <summary>
        /// An empty list changes nothing. On the reference side the first file replaces the
        /// reference, even if one is set, and the remaining files go into comparison slots. Unlike
        /// AppendFiles, existing gaps are filled in place rather than compacted.
        /// </summary>
        public void AddFilesToVisualSide(Side side, IList<IInputFile> files)
        {
            if (files.Count == 0) return;

            _syncingFromCollection = true;
            try {
            if (TargetsVisualReference(side))
            {
                ReferenceSlot.File = files[0];
                foreach (var file in files.Skip(1))
                    EnsureFileAppended(file);
            }
            else
            {
                foreach (var file in files)
                    EnsureFileAppended(file);
            }
            } finally {
                _syncingFromCollection = false;
            }

            EnsureSpareSlot();
            RaiseSelectionAffectingChange();
        }

        /// <summary>
        /// Maps a visual side to the reference through the current column. In OneToMany, Left is
        /// the reference; after a swap, Right is.
        /// </summary>
        private bool TargetsVisualReference(Side side)
        {
            return (side == Side.Left && ReferenceColumn == 0)
                || (side == Side.Right && ReferenceColumn == 2);
        }

        /// <summary>
        /// A target slot that belongs neither to the reference nor to the comparison list is
        /// silently ignored.
        /// </summary>
        private void AddFilesToVisualSlot(SideViewModel targetSlot, IList<IInputFile> files)
        {
            if (ReferenceEquals(targetSlot, ReferenceSlot))
            {
                AddFilesToVisualSide(ReferenceColumn == 0 ? Side.Left : Side.Right, files);
                return;
            }

            if (ComparisonSlots.Contains(targetSlot))
            {
                AddFilesToVisualSide(ComparisonColumn == 0 ? Side.Left : Side.Right, files);
            }
        }

        /// <summary>
        /// OfType drops null entries. The first file becomes the reference, or the reference is
        /// cleared if the list is empty, and each remaining file gets a new slot. Orientation
        /// always comes back as OneToMany.
        /// </summary>
        public void RestoreInputFiles(IList<IInputFile> files)
        {
            var restoredFiles = files.OfType<IInputFile>().ToList();

            _syncingFromCollection = true;
            try {
            ReferenceSlot.File = restoredFiles.Count > 0 ? restoredFiles[0] : null;

            var restoredComparison = restoredFiles.Skip(1).Select(file =>
            {
                var slot = CreateSlot();
                slot.File = file;
                return slot;
            }).ToList();

            ComparisonSlots.ClearOneByOne();
            foreach (var slot in restoredComparison)
                ComparisonSlots.Add(slot);
            } finally {
                _syncingFromCollection = false;
            }

            Orientation = OneToManyOrientation.OneToMany;
            EnsureSpareSlot();
            RaiseSelectionAffectingChange();
        }

        /// <summary>
        /// A new command instance is built on each read.
        /// </summary>
        public IRelayCommand ClearAllCommand => new RelayCommand(RemoveAll);

        /// <summary>
        /// Clearing the reference raises its FileChanged. The list is emptied and then rebuilt by
        /// EnsureSpareSlot with two empty slots, and orientation goes back to OneToMany before the
        /// clear event is logged.
        /// </summary>
        public void RemoveAll()
        {
            ReferenceSlot.File = null;
            ComparisonSlots.ClearOneByOne();
            Orientation = OneToManyOrientation.OneToMany;
            EnsureSpareSlot();
            RaiseSelectionAffectingChange();
            var loggingDto = LoggingDtoBuilder.BuildForOptionInBulkChange("OneToManyClearAllTriggered", string.Empty, string.Empty, CompareMultiplePairsSession.Value);
            TrackInsightsPubSub.Instance.TrackCustomRequest(loggingDto);
        }

        /// <summary>
        /// Handled is set before the first await, so it is in place when the event returns. An
        /// InputFileException is shown to the user; any other exception is only logged, so none
        /// escapes the async void method.
        /// </summary>
        public async void HandleExternalDrop(DragEventArgs e)
        {
            var timing = FileAddTiming.ForDrop(Logger, "one-to-many drop");
            e.Handled = true;
            try
            {
                var files = await timing.WhileCurrent(() => _dragAndDropInputFileFactory.CreateAsync(e.Data));
                timing.Mark($"drop resolved {files?.Count ?? 0} file(s)");
                // A null or empty result leaves the slots untouched.
                if (files is { Count: > 0 })
                {
                    AppendFiles(files.ToList());
                    timing.Mark("file(s) added");
                    timing.MarkWhenRendered("slot rendered");
                }
            }
            catch (InputFileException inputFileException)
            {
                _dialogService.Warn(inputFileException.Message);
            }
            catch (Exception exception)
            {
                Logger.Error(exception);
            }
        }

        /// <summary>
        /// Only the last slot is checked: if it is empty it takes the file, otherwise a new slot is
        /// appended. Gaps earlier in the list stay until AppendFiles compacts them.
        /// </summary>
        private void AppendFileToVisualComparison(IInputFile file)
        {
            if (ComparisonSlots.Count > 0
                && !ComparisonSlots[ComparisonSlots.Count - 1].IsFileSelected)
            {
                ComparisonSlots[ComparisonSlots.Count - 1].File = file;
                return;
            }

            var slot = CreateSlot();
            slot.File = file;
            ComparisonSlots.Add(slot);
        }

        /// <summary>
        /// Takes the first empty slot anywhere in the list and appends a slot only when none is
        /// free.
        /// </summary>
        private void EnsureFileAppended(IInputFile file)
        {
            var existing = ComparisonSlots.FirstOrDefault(s => !s.IsFileSelected);
            if (existing is not null)
            {
                existing.File = file;
                return;
            }

            var newSlot = CreateSlot();
            newSlot.File = file;
            ComparisonSlots.Add(newSlot);
        }

        /// <summary>
        /// Guarantees at least two comparison slots and an empty last slot. Example: [A] becomes
        /// [A, empty]; [A, B] becomes [A, B, empty]. It adds at most one slot after the minimum is
        /// met.
        /// </summary>
        private void EnsureSpareSlot()
        {
            while (ComparisonSlots.Count < 2)
                ComparisonSlots.Add(CreateSlot());
            if (ComparisonSlots.Last().IsFileSelected)
                ComparisonSlots.Add(CreateSlot());
            OnPropertyChanged(nameof(CanRunCompare));
            
            ApplyLabelLayout();
        }

        /// <summary>
        /// Finds the last filled index, then sets connector lines for each slot up to it. If no
        /// slot is filled, every slot counts as part of the range. With no slots, lastFilled is -1
        /// and nothing is touched.
        /// </summary>
        private void ApplyLabelLayout()
        {
            var lastFilled = ComparisonSlots.Count - 1;
            while (lastFilled > 0 && !ComparisonSlots[lastFilled].IsFileSelected)
                lastFilled--;

            // Example: for [empty, empty] the loop stops at 0, slot 0 is empty, so lastFilled
            // becomes 1 and both slots are drawn. For [A, empty, B, empty], lastFilled is 2 and
            // slot 3 gets None.
            if (lastFilled == 0 && !ComparisonSlots[0].IsFileSelected)
                lastFilled = ComparisonSlots.Count - 1;

            for (var i = 0; i < ComparisonSlots.Count; i++)
            {
                var slot = ComparisonSlots[i];
                // Only the first comparison slot is marked required; the reference is always
                // marked required after the loop.
                slot.IsRequired = i == 0;

                var isManyToOne = Orientation == OneToManyOrientation.ManyToOne;
                // The two styles swap roles with orientation, so the line toward the reference
                // sits on the matching side.
                var outerChrome = isManyToOne ? LineStyle.SingleInputDiagram : LineStyle.ComparisonColumn;
                var innerChrome = isManyToOne ? LineStyle.ComparisonColumn : LineStyle.SingleInputDiagram;

                var layout = LineStyle.None;
                if (i <= lastFilled)
                {
                    // Example for lastFilled 2: slot 0 gets outer, inner and Down; slot 1 gets
                    // outer, Up and Down; slot 2 gets outer and Up.
                    layout |= outerChrome;
                    if (i == 0) layout |= innerChrome;
                    if (i > 0) layout |= LineStyle.Up;
                    if (i < lastFilled) layout |= LineStyle.Down;
                }

                slot.LineStyle = layout;
            }
            ReferenceSlot.IsRequired = true;
        }

        /// <summary>
        /// Slots entering the collection get the four handlers and tracking. Slots leaving it are
        /// unhooked, untracked and disposed, so a removed slot must not be added back.
        /// </summary>
        private void OnSlotsCollectionChanged(object? sender, NotifyCollectionChangedEventArgs args)
        {
            if (args.NewItems is not null)
            {
                foreach (SideViewModel slot in args.NewItems)
                {
                    slot.FileChanged += OnSlotFileChanged;
                    slot.BrowseRequested += OnSlotBrowseRequested;
                    slot.SelectVersionRequested += OnSlotSelectVersionRequested;
                    slot.AddVersionsRequested += OnSlotAddVersionsRequested;
                    _readyObserver.Track(slot);
                }
            }

            if (args.OldItems is not null)
            {
                foreach (SideViewModel slot in args.OldItems)
                {
                    slot.FileChanged -= OnSlotFileChanged;
                    slot.BrowseRequested -= OnSlotBrowseRequested;
                    slot.SelectVersionRequested -= OnSlotSelectVersionRequested;
                    slot.AddVersionsRequested -= OnSlotAddVersionsRequested;
                    _readyObserver.Untrack(slot);
                    slot.Dispose();
                }
            }
        }

        /// <summary>
        /// Assigning a file to the trailing spare fills it, and EnsureSpareSlot then grows a new
        /// empty slot behind it.
        /// </summary>
        private void OnSlotFileChanged(object? sender, EventArgs e)
        {
            if (_syncingFromCollection) return;
            EnsureSpareSlot();
            RaiseSelectionAffectingChange();
        }

        /// <summary>
        /// A reference change does not affect the spare slot, so only the notifications are raised.
        /// </summary>
        private void OnReferenceFileChanged(object? sender, EventArgs e)
        {
            RaiseSelectionAffectingChange();
        }

        private void OnSlotBrowseRequested(object? sender, SideViewModel.SideBrowseType browseType)
        {
            if (sender is SideViewModel slot)
                HandleBrowse(slot, browseType);
        }

        private void OnReferenceBrowseRequested(object? sender, SideViewModel.SideBrowseType browseType)
        {
            HandleBrowse(ReferenceSlot, browseType);
        }

        /// <summary>
        /// The callback is run through the dispatcher. The first file goes to the slot that asked,
        /// and any extra files go through AppendFiles, which can also fill an empty reference.
        /// </summary>
        private void HandleBrowse(SideViewModel slot, SideViewModel.SideBrowseType browseType)
        {
            _slotBrowser.HandleBrowse(browseType, files =>
            {
                _dispatcher.Run(() =>
                {
                    slot.File = files[0];
                    if (files.Count > 1)
                        AppendFiles(files.Skip(1).ToList());
                });
            });
        }

        private void OnSlotSelectVersionRequested(object? sender, EventArgs eventArgs)
        {
            if (sender is not SideViewModel slot) return;
            // The chosen version replaces the file in the requesting slot only.
            _versionPicker.ChangeVersion(slot, file => { slot.File = file; });
        }

        private void OnSlotAddVersionsRequested(object? sender, EventArgs eventArgs)
        {
            if (sender is not SideViewModel slot) return;
            // Added versions take the same path as dropped files, reference first and then
            // comparison slots.
            _versionPicker.AddVersions(slot, files => AppendFiles(files.ToList()));
        }

        /// <summary>
        /// Updates the three enable properties and sends a document-changed message on the session
        /// messenger for each selection change.
        /// </summary>
        private void RaiseSelectionAffectingChange()
        {
            OnPropertyChanged(nameof(CanRunCompare));
            OnPropertyChanged(nameof(SwapButtonEnabled));
            OnPropertyChanged(nameof(CanClearAll));
            _sessionMessenger.Send(new CompareSelectorDocumentChangedMessage());
        }

        /// <summary>
        /// Unhooks the collection first, so disposing slots below does not run
        /// OnSlotsCollectionChanged. It then disposes the reference, each comparison slot from a
        /// copied list, and the observer, unregisters from the global messenger, and finally
        /// disposes the owning scope.
        /// </summary>
        public void Dispose()
        {
            ComparisonSlots.CollectionChanged -= OnSlotsCollectionChanged;
            _readyObserver.Untrack(ReferenceSlot);
            ReferenceSlot.Dispose();
            foreach (var slot in ComparisonSlots.ToList())
            {
                slot.FileChanged -= OnSlotFileChanged;
                slot.BrowseRequested -= OnSlotBrowseRequested;
                _readyObserver.Untrack(slot);
                slot.Dispose();
            }
            _readyObserver.Dispose();
            _globalMessenger.UnregisterAll(this);
            OwningScope?.Dispose();
        }
    }
}
