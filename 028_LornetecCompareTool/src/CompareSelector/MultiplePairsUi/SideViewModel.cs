/*
 * Holds the state of one side of a compare pair: the chosen input file, layout flags such as user
 * placement and column constraint, and drag-and-drop between slots. Each file or placement change
 * bumps PlacementRevision and raises FileChanged so the host can refresh its grid. A
 * DocumentPreparationSlotController is built in the constructor and handles preparation, passwords
 * and sign-in; it reads the file through a getter and its property changes are re-raised here
 * under the same names. Browse, select-version and add-versions actions are not carried out here
 * but raised as events with this object as sender. Dispose detaches the settings and controller
 * subscriptions and disposes the controller.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Lornetec.CompareTool.Activation;
using Lornetec.CompareTool.CompareSelector.DragAndDrop;
using Lornetec.CompareTool.ComparisonDisplay;
using Lornetec.CompareTool.Configuration;
using Lornetec.CompareTool.Messaging;
using Lornetec.Dms;
using Lornetec.Dms.InputFile;
using Lornetec.ExceptionHandling;
using Lornetec.CompareTool.SettingsUi;
using Lornetec.Utilities.NetFramework.Windows;
using log4net;

namespace Lornetec.CompareTool.CompareSelector.MultiplePairsUi
{
    /// <summary>
    /// ViewModel for a single side of a Compare pair. This VM owns the file selection state,
    /// drag-and-drop handling, and per-side DMS browse intent.
    /// </summary>
    public class SideViewModel : ObservableRecipient, IDisposable
    {
        /// <summary>
        /// Identifies which DMS-backed source should be launched when the user picks a manager from a
        /// side's split button.
        /// </summary>
        public enum SideBrowseType
        {
            /// <summary>
            /// The explicit numbers fix each member's integer value; BrowseCommand sends Local and
            /// FavDmsBrowseCommand sends Dms.
            /// </summary>
            Local = 0,
            Dms = 1,
            Imanage = 2,
            NetDocs = 3,
            SharePoint = 4,
            Renvobex = 5,
            Quaritra = 6
        }

        /// <summary>
        /// Shared by all instances; used for drop timing and for logging unexpected errors caught
        /// in the drop handler.
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger(typeof(SideViewModel));

        private readonly DragAndDropInputFileFactory _dragAndDropInputFileFactory;
        private readonly IDesktopSettingsProvider _desktopSettingsProvider;
        /// <summary>
        /// Invoked afresh on every read, so the enabled flags and the drop licence check see the
        /// licensed features current at that moment.
        /// </summary>
        private readonly Func<LicensedFeatures> _licensedFeaturesFunc;
        private readonly SettingsState _settingsState;
        /// <summary>
        /// Created in the constructor and disposed in Dispose; the Document* members and
        /// IsReadyForCompare forward to it.
        /// </summary>
        private readonly DocumentPreparationSlotController _preparationController;
        private readonly IGlobalMessenger _globalMessenger;
        private readonly IDialogService _dialogService;
        private readonly TabId _tabId;

        private bool _disposed;
        private IInputFile _file;
        /// <summary>
        /// Starts true and is set back to true through the property on every File change.
        /// </summary>
        private bool _isValid = true;
        private bool _isUserPlaced;
        private bool _isColumnConstrained;
        private bool _isLoadingVersions;
        private bool _isRequired;
        private bool _showDownArrow;
        private LineStyle _lineStyle;
        private bool _isDragOver;
        private int _iconSectionMaxHeight = 20;
        private bool _isDragging;

        public SideViewModel(
            DragAndDropInputFileFactory dragAndDropInputFileFactory,
            IDesktopSettingsProvider desktopSettingsProvider,
            SettingsState settingsState,
            IDialogService dialogService,
            TabId tabId,
            SideViewModelDependencies preparationDependencies)
        {
            _dragAndDropInputFileFactory = dragAndDropInputFileFactory;
            _desktopSettingsProvider = desktopSettingsProvider;
            _licensedFeaturesFunc = preparationDependencies.LicensedFeatures;
            _settingsState = settingsState;
            _globalMessenger = preparationDependencies.GlobalMessenger;
            _dialogService = dialogService;
            _tabId = tabId;

            // Paired with the removal in Dispose; while attached, the settings state keeps a
            // reference to this view model.
            _settingsState.SettingsChanged += SettingsChanged;

            RemoveFileCommand = new RelayCommand(RemoveFileCommand_OnExecute);
            BrowseCommand = new RelayCommand(BrowseCommand_OnExecute);
            FavDmsBrowseCommand = new RelayCommand(FavDmsBrowseCommand_OnExecute);
            ImanageBrowseCommand = new RelayCommand(ImanageBrowseCommand_OnExecute);
            NetDocsBrowseCommand = new RelayCommand(NetDocsBrowseCommand_OnExecute);
            SharePointBrowseCommand = new RelayCommand(SharePointBrowseCommand_OnExecute);
            RenvobexBrowseCommand = new RelayCommand(RenvobexBrowseCommand_OnExecute);
            QuaritraBrowseCommand = new RelayCommand(QuaritraBrowseCommand_OnExecute);
            SelectVersionCommand = new RelayCommand(SelectVersionCommand_OnExecute);
            AddVersionsCommand = new RelayCommand(AddVersionsCommand_OnExecute);

            DragCommand = new RelayCommand<MouseEventArgs>(DragCommand_OnExecute);
            // The handler is async void, so RelayCommand does not await it; its own catch blocks
            // handle failures after the first await.
            DropCommand = new RelayCommand<DragEventArgs>(DropCommand_OnExecuteAsync);
            DragOverCommand = new RelayCommand<DragEventArgs>(DragOverCommand_OnExecute);
            DragEnterCommand = new RelayCommand<DragEventArgs>(DragEnterCommand_OnExecute);
            DragLeaveCommand = new RelayCommand<DragEventArgs>(DragLeaveCommand_OnExecute);

            _preparationController = new DocumentPreparationSlotController(
                preparationDependencies.PreparationRunner,
                preparationDependencies.InputPasswordProvider,
                preparationDependencies.SessionMessenger,
                () => File,
                preparationDependencies.ComparisonOutputProvider,
                preparationDependencies.SessionIdProvider,
                preparationDependencies.OcrOptionProvider,
                _desktopSettingsProvider,
                null,
                null,
                preparationDependencies.MipSignIn);
            // Subscribed after construction so every controller notification is re-raised on this
            // view model, letting bindings to the forwarded properties update.
            _preparationController.PropertyChanged += Controller_PropertyChanged;
        }

        /// <summary>
        /// The enabled flags are computed on each read, so raising their names is enough for
        /// bindings to re-read them against the new settings.
        /// </summary>
        private void SettingsChanged(object sender, EventArgs a)
        {
            OnPropertyChanged(nameof(IsFavDmsEnabled));
            OnPropertyChanged(nameof(IsImanageEnabled));
            OnPropertyChanged(nameof(IsNetDocsEnabled));
            OnPropertyChanged(nameof(IsSharePointEnabled));
            OnPropertyChanged(nameof(IsRenvobexEnabled));
            OnPropertyChanged(nameof(IsQuaritraEnabled));
        }

        /// <summary>
        /// Raised when this side's content changes (file added/removed, user-placed flag toggled, or a
        /// constrained column flag updated). The host listens so it can refresh the unified grid.
        /// </summary>
        public event EventHandler FileChanged;

        public bool IsValid
        {
            get => _isValid;
            set => SetProperty(ref _isValid, value);
        }

        /// <summary>
        /// Increments on every placement-affecting mutation (file, user-placed, or constrained-
        /// column flag changes).
        /// </summary>
        internal long PlacementRevision { get; private set; }

        /// <summary>
        /// For example, when PlacementRevision is 5, one call moves it to 6 and raises FileChanged
        /// once.
        /// </summary>
        private void RaisePlacementChanged()
        {
            PlacementRevision++;
            FileChanged?.Invoke(this, EventArgs.Empty);
        }

        public bool IsUserPlaced
        {
            get => _isUserPlaced;
            set
            {
                // SetProperty returns false for an unchanged value, so setting the same flag again
                // neither bumps the revision nor raises FileChanged.
                if (SetProperty(ref _isUserPlaced, value))
                {
                    RaisePlacementChanged();
                }
            }
        }

        public bool IsColumnConstrained
        {
            get => _isColumnConstrained;
            set
            {
                if (SetProperty(ref _isColumnConstrained, value))
                {
                    RaisePlacementChanged();
                }
            }
        }

        public IInputFile File
        {
            get => _file;
            set
            {
                // Comparison is by reference: assigning the same instance again does nothing,
                // while a different instance is treated as a change even if it describes the same
                // document.
                if (!ReferenceEquals(_file, value))
                {
                    // The revision is bumped once for the whole change, not once per reset flag.
                    PlacementRevision++;
                    _file = value;
                    // The backing fields are written directly, so these resets cause no extra
                    // revision bumps or FileChanged events and no property-changed notifications
                    // for the two flags; callers that want a flag set must assign it after File.
                    _isUserPlaced = false;
                    _isColumnConstrained = false;
                    // Goes through the property so a change from false raises its notification.
                    IsValid = true;
                    // The controller is told before the File notifications are raised, so handlers
                    // of those notifications see the controller already updated.
                    _preparationController.OnInputFileChanged();
                    OnPropertyChanged(nameof(File));
                    OnPropertyChanged(nameof(IsFileSelected));
                    OnPropertyChanged(nameof(FileSupportsVersions));
                    OnPropertyChanged(nameof(VersionLabel));
                    // Raised once per file change, after all dependent properties have been
                    // notified.
                    FileChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public string VersionLabel
        {
            get
            {
                // Only DMS files carry a version; for a DMS file with DisplayVersion "3" the
                // formatted VersionLabel resource receives "3", while a null or empty version, or
                // a non-DMS file, yields the no-number label, since null > 0 is false.
                string version = (File as IDmsInputFile)?.DisplayVersion;
                return version?.Length > 0
                    ? string.Format(CultureInfo.CurrentCulture, Lornetec.Culture.CompareSelector.VersionLabel, version)
                    : Lornetec.Culture.CompareSelector.VersionLabelNoNumber;
            }
        }

        public bool IsLoadingVersions
        {
            get => _isLoadingVersions;
            set => SetProperty(ref _isLoadingVersions, value);
        }

        /// <summary>
        /// Recomputed on read; its notification is raised from the File setter.
        /// </summary>
        public bool FileSupportsVersions => File is IDmsInputFile;

        /// <summary>
        /// Caps the side's icon section height. Defaults to 20.
        /// </summary>
        public int IconSectionMaxHeight
        {
            get => _iconSectionMaxHeight;
            set
            {
                // Skips the notification when the value is unchanged.
                if (value == _iconSectionMaxHeight)
                {
                    return;
                }
                _iconSectionMaxHeight = value;
                OnPropertyChanged(nameof(IconSectionMaxHeight));
            }
        }

        public bool IsRequired
        {
            get => _isRequired;
            set => SetProperty(ref _isRequired, value);
        }

        public bool ShowDownArrow
        {
            get => _showDownArrow;
            set => SetProperty(ref _showDownArrow, value);
        }

        public LineStyle LineStyle
        {
            get => _lineStyle;
            set => SetProperty(ref _lineStyle, value);
        }

        public bool IsFileSelected => File != null;

        /// <summary>
        /// Change notifications for this name arrive only if the controller raises them and
        /// Controller_PropertyChanged forwards them.
        /// </summary>
        public bool IsReadyForCompare => _preparationController.IsReadyForCompare;

        /// <summary>
        /// True when SlotBrowseService finds a favourite DMS for the current licensed features.
        /// </summary>
        public bool IsFavDmsEnabled => SlotBrowseService.FavouriteDms(_licensedFeaturesFunc()) != null;

        public IRelayCommand RemoveFileCommand { get; }

        public IRelayCommand BrowseCommand { get; }

        public IRelayCommand FavDmsBrowseCommand { get; }

        public IRelayCommand ImanageBrowseCommand { get; }

        public IRelayCommand NetDocsBrowseCommand { get; }

        public IRelayCommand SharePointBrowseCommand { get; }

        public IRelayCommand RenvobexBrowseCommand { get; }

        public IRelayCommand QuaritraBrowseCommand { get; }

        public IRelayCommand SelectVersionCommand { get; }

        public bool IsImanageEnabled => _licensedFeaturesFunc().ImanageEnabled;

        public bool IsNetDocsEnabled => _licensedFeaturesFunc().NetDocsEnabled;

        public bool IsSharePointEnabled => _licensedFeaturesFunc().SharePointEnabled;

        public bool IsRenvobexEnabled => _licensedFeaturesFunc().RenvobexEnabled;

        public bool IsQuaritraEnabled => _licensedFeaturesFunc().QuaritraEnabled;

        public IRelayCommand AddVersionsCommand { get; }

        /// <summary>
        /// Raised when the user asks to browse for a file on this side.
        /// `sender` is this <see cref="SideViewModel"/>; an event-arg of <see cref="SideBrowseType.Dms"/>
        /// asks for the favourite DMS.
        /// </summary>
        public event EventHandler<SideBrowseType> BrowseRequested;

        /// <summary>
        /// Raised when the user clicks "select version".
        /// </summary>
        public event EventHandler SelectVersionRequested;

        /// <summary>
        /// Raised when the user clicks "add versions".
        /// </summary>
        public event EventHandler AddVersionsRequested;

        /// <summary>
        /// Each browse command maps to exactly one SideBrowseType and only raises BrowseRequested;
        /// the subscriber does the browsing.
        /// </summary>
        private void BrowseCommand_OnExecute() => OnBrowseRequested(SideBrowseType.Local);

        private void FavDmsBrowseCommand_OnExecute() => OnBrowseRequested(SideBrowseType.Dms);

        private void ImanageBrowseCommand_OnExecute() => OnBrowseRequested(SideBrowseType.Imanage);

        private void NetDocsBrowseCommand_OnExecute() => OnBrowseRequested(SideBrowseType.NetDocs);

        private void SharePointBrowseCommand_OnExecute() => OnBrowseRequested(SideBrowseType.SharePoint);
        private void RenvobexBrowseCommand_OnExecute() => OnBrowseRequested(SideBrowseType.Renvobex);
        private void QuaritraBrowseCommand_OnExecute() => OnBrowseRequested(SideBrowseType.Quaritra);

        /// <summary>
        /// With no subscriber the click has no effect.
        /// </summary>
        private void SelectVersionCommand_OnExecute() => SelectVersionRequested?.Invoke(this, EventArgs.Empty);

        private void AddVersionsCommand_OnExecute() => AddVersionsRequested?.Invoke(this, EventArgs.Empty);

        /// <summary>
        /// With no subscriber the request is dropped.
        /// </summary>
        private void OnBrowseRequested(SideBrowseType type)
        {
            BrowseRequested?.Invoke(this, type);
        }

        /// <summary>
        /// Clearing File bumps PlacementRevision and raises FileChanged; a usage record with empty
        /// old and new values is then sent to the insights channel.
        /// </summary>
        private void RemoveFileCommand_OnExecute()
        {
            File = null;
            IsUserPlaced = false;
            LoggingDto item = LoggingDtoBuilder.BuildForOptionChange("BulkCompareRemoveSingleFileFromList", "", "");
            TrackInsightsPubSub.Instance.TrackCustomRequest(item);
        }

        /// <summary>
        /// Reads and writes go straight to the controller; this class stores no copy.
        /// </summary>
        public string DocumentErrorMessage
        {
            get => _preparationController.DocumentErrorMessage;
            set => _preparationController.DocumentErrorMessage = value;
        }

        public bool DocumentHasErrorMessage => _preparationController.DocumentHasErrorMessage;

        public bool DocumentAcceptsPasswordEntry
        {
            get => _preparationController.DocumentAcceptsPasswordEntry;
            set => _preparationController.DocumentAcceptsPasswordEntry = value;
        }

        public string DocumentPassword
        {
            get => _preparationController.DocumentPassword;
            set => _preparationController.DocumentPassword = value;
        }

        public bool DocumentIsProtected => _preparationController.DocumentIsProtected;

        public string DocumentProtectionMessage => _preparationController.DocumentProtectionMessage;

        public string DocumentProtectionTooltip => _preparationController.DocumentProtectionTooltip;

        public bool DocumentCanCancelSignIn => _preparationController.DocumentCanCancelSignIn;

        public IRelayCommand CancelDocumentSignInCmd => _preparationController.CancelDocumentSignInCmd;

        public bool DocumentCanSignInWithDifferentAccount => _preparationController.DocumentCanSignInWithDifferentAccount;

        public IRelayCommand SignInWithDifferentAccountCmd => _preparationController.SignInWithDifferentAccountCmd;

        public IRelayCommand ForwardPasswordCmd => _preparationController.ForwardPasswordCmd;

        /// <summary>
        /// Forwards the password to the controller, which owns password state.
        /// </summary>
        public void SubmitEnteredPassword(string password)
        {
            _preparationController.SubmitEnteredPassword(password);
        }

        private void Controller_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Notifications with a null or empty property name are dropped rather than forwarded.
            if (!string.IsNullOrEmpty(e.PropertyName))
            {
                OnPropertyChanged(e.PropertyName);
            }
        }

        public bool IsDragOver
        {
            get => _isDragOver;
            set => SetProperty(ref _isDragOver, value);
        }

        public bool IsDragging
        {
            get => _isDragging;
            set => SetProperty(ref _isDragging, value);
        }

        /// <summary>
        /// Constant, so every side accepts drops; DragOverCommand decides the offered effects.
        /// </summary>
        public bool AllowDrop => true;

        public IRelayCommand<MouseEventArgs> DragCommand { get; }

        public IRelayCommand<DragEventArgs> DropCommand { get; }

        public IRelayCommand<DragEventArgs> DragOverCommand { get; }

        public IRelayCommand<DragEventArgs> DragEnterCommand { get; }

        public IRelayCommand<DragEventArgs> DragLeaveCommand { get; }

        /// <summary>
        /// Marks the event handled so it is not routed further, and sets IsDragOver for the hover
        /// visual until leave or drop clears it.
        /// </summary>
        private void DragEnterCommand_OnExecute(DragEventArgs a)
        {
            if (a == null)
            {
                return;
            }
            IsDragOver = true;
            a.Handled = true;
        }

        private void DragLeaveCommand_OnExecute(DragEventArgs a)
        {
            if (a == null)
            {
                return;
            }
            IsDragOver = false;
            a.Handled = true;
        }

        /// <summary>
        /// Starts an in-app drag of this side's file so it can be dropped on a sibling slot.
        /// </summary>
        private void DragCommand_OnExecute(MouseEventArgs a)
        {
            if (a == null)
            {
                return;
            }
            // Presses that begin on a Thumb or Button are ignored, so those controls keep their
            // own mouse behaviour.
            if (a.OriginalSource is System.Windows.Controls.Primitives.Thumb or Button)
            {
                return;
            }
            if (a.LeftButton == MouseButtonState.Pressed && IsFileSelected)
            {
                // Assumes the event source is a UIElement; it is used for both the snapshot and
                // the drag source.
                var source = (UIElement)a.Source;
                SlotDragDropBehavior.PrepareSnapshot(source);
                var dataObject = new DataObject();
                // The two format keys must match those read in DropCommand_OnExecuteAsync and
                // DragOverCommand_OnExecute.
                dataObject.SetData("IInputFile", File);
                dataObject.SetData("SourceSideViewModel", this);
                IsDragging = true;
                try
                {
                    // WPF's DoDragDrop blocks until the drag ends, so the finally block runs after
                    // the drop has been handled, even if it throws.
                    DragDrop.DoDragDrop(source, dataObject, DragDropEffects.Move);
                }
                finally
                {
                    SlotDragDropBehavior.RemoveAdorner();
                    IsDragging = false;
                }
            }
        }

        /// <summary>
        /// Handles both in-app slot moves and drops from outside; outside data is resolved through
        /// the factory.
        /// </summary>
        private async void DropCommand_OnExecuteAsync(DragEventArgs args)
        {
            if (args == null)
            {
                return;
            }
            // The hover state is cleared for every drop, whichever path follows.
            IsDragOver = false;

            // In-app drags carry the "IInputFile" format set in DragCommand_OnExecute.
            if (args.Data.GetDataPresent("IInputFile"))
            {
                IInputFile droppedFile = args.Data.GetData("IInputFile") as IInputFile;
                SideViewModel source = args.Data.GetData("SourceSideViewModel") as SideViewModel;

                // Drag from a sibling slot: exchange the files between the two slots.
                if (droppedFile != null && source != null && source != this)
                {
                    // Swap order matters because the File setter resets the user-placed flag: if
                    // this side held B and the source held A, this side ends with A and the source
                    // with B, both flagged user-placed; if this side was empty, the source ends
                    // with null and is not flagged.
                    IInputFile previousFile = File;
                    File = droppedFile;
                    source.File = previousFile;
                    IsUserPlaced = true;
                    source.IsUserPlaced = previousFile != null;
                    args.Handled = true;
                    return;
                }

                // File data without a source view model is taken as-is; any other combination,
                // including a drop onto the slot it came from, falls through to the factory path
                // below.
                if (droppedFile != null && source == null)
                {
                    File = droppedFile;
                    IsUserPlaced = true;
                    args.Handled = true;
                    return;
                }
            }

            // Times the drop from here; the marks below record resolution, addition and rendering.
            FileAddTiming timing = FileAddTiming.ForDrop(_log, "pair slot drop");
            try
            {
                // Set before the await: the handler returns to the dispatcher at the first await,
                // so marking the event handled afterwards would come too late for routing.
                args.Handled = true;
                IList<IInputFile> files = await timing.WhileCurrent(
                    () => _dragAndDropInputFileFactory.CreateAsync(args.Data));
                // A null result is logged as 0 files.
                timing.Mark($"drop resolved {files?.Count ?? 0} file(s)");
                if (files == null || !files.Any())
                {
                    return;
                }
                // Only the first file's source is checked; when it is disabled an error dialog is
                // shown and none of the dropped files is used.
                IInputFile resolved = files.First();
                if (!_licensedFeaturesFunc().IsFileSourceEnabled(resolved.Source))
                {
                    _dialogService.Error(
                        string.Format(CultureInfo.CurrentCulture,
                            Lornetec.Culture.Messages.Integration_Disabled_ContactAdminOr_Format,
                            resolved.Source.ToFriendlyName(),
                            "{{CONTACT_PLACEHORDER}}"));
                    return;
                }
                // A single file is placed in this slot; several files are sent as one message to
                // this tab, with a copy of the list and this side, for the host to distribute.
                if (files.Count == 1)
                {
                    File = resolved;
                    IsUserPlaced = true;
                }
                else if (files.Count > 1)
                {
                    _globalMessenger.Send(new MultipleInputFilesDroppedMessage(files.ToList(), this), _tabId);
                }
                timing.Mark("file(s) added");
                timing.MarkWhenRendered("slot rendered");
            }
            catch (InputFileException ex)
            {
                _dialogService.Warn(ex.Message);
            }
            catch (Exception ex)
            {
                _log.Error(ex);
                ExceptionsPubSub.Instance.RequestHandling(ex, LogLevel.Warning);
            }
        }

        /// <summary>
        /// In-app data offers Copy or Move, matching the Move effect requested by DoDragDrop; other
        /// data is offered Copy; the event is marked handled in every case.
        /// </summary>
        private void DragOverCommand_OnExecute(DragEventArgs a)
        {
            if (a == null)
            {
                return;
            }
            if (a.Data.GetDataPresent("IInputFile"))
            {
                a.Effects = DragDropEffects.Copy | DragDropEffects.Move;
            }
            else if (HasSupportedData(a.Data))
            {
                a.Effects = DragDropEffects.Copy;
            }
            else
            {
                a.Effects = DragDropEffects.None;
            }
            a.Handled = true;
        }

        private static bool HasSupportedData(IDataObject data)
        {
            return true;
        }

        /// <summary>
        /// Unsubscribing before disposing the controller means no controller notification reaches
        /// this object during or after its disposal.
        /// </summary>
        public void Dispose()
        {
            // Guards against repeated disposal.
            GC.SuppressFinalize(this);
            if (_disposed)
            {
                return;
            }
            _disposed = true;
            _settingsState.SettingsChanged -= SettingsChanged;
            _preparationController.PropertyChanged -= Controller_PropertyChanged;
            _preparationController.Dispose();
        }
    }
}
