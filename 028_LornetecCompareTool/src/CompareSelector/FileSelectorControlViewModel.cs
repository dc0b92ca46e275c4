/*
 * Backs one side's document slot in the compare selector and switches between the Initial, Load,
 * File and TextBlob view modes. Files come in from the browse commands (run on a background task),
 * from drag-and-drop or from the version picker. They are routed by count: one file goes to the
 * parent's single add, two go to a batch, and more go to the pairs layout. A
 * DocumentPreparationSlotController, built in the constructor, reads this slot's current file and
 * the parent's settings through delegates, and its property changes are relayed to the view.
 * Dispose must run to unhook the controller and sign-in subscriptions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using CommunityToolkit.Mvvm.Input;
using Lornetec.CompareRunner;
using Lornetec.CompareRunner.Messages;
using Lornetec.CompareTool.Activation;
using Lornetec.CompareTool.CompareSelector.DragAndDrop;
using Lornetec.CompareTool.CompareSelector.Messages;
using Lornetec.CompareTool.CompareSelector.MultiplePairsUi;
using Lornetec.CompareTool.CompareSelector.MultipleFilesInputs;
using Lornetec.CompareTool.CompareSelector.SingleUi;
using Lornetec.CompareTool.Configuration;
using Lornetec.CompareTool.CustomControls;
using Lornetec.CompareTool.DocumentPreparation;
using Lornetec.CompareTool.InputFile;
using Lornetec.CompareTool.Services.VersionOrdering;
using Lornetec.Dms;
using Lornetec.Dms.Renvobex;
using Lornetec.Dms.Quaritra;
using Lornetec.Dms.Imanage.Adapters;
using Lornetec.Dms.InputFile;
using Lornetec.Dms.Local;
using Lornetec.Dms.NetDocuments.Adapters;
using Lornetec.Dms.SharePoint.Adapters;
using Lornetec.Dms.Worldox;
using Lornetec.ExceptionHandling;
using Lornetec.Identity;
using Lornetec.Utilities.NetFramework.Windows;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;
using Lornetec.WPF.Extensions;
using log4net;
using System.Threading.Tasks;

namespace Lornetec.CompareTool.CompareSelector
{
    /// <summary>
    /// One instance exists per side. Its Side can be flipped by SwapSide, and its layout decisions
    /// are made through ParentViewModel.
    /// </summary>
    public sealed class FileSelectorControlViewModel : LornetecViewModelBase, IDisposable
    {
        #region Fields

        private static readonly ILog Logger = LogManager.GetLogger(typeof(FileSelectorControlViewModel));
        private readonly IDesktopSettingsProvider _desktopSettingsProvider;
        /// <summary>
        /// Held as a delegate so that each Is*Enabled read sees the current licence state.
        /// RefreshDms raises the notifications that make bindings read it again.
        /// </summary>
        private readonly Func<LicensedFeatures> _licensedFeatures;
        private readonly IDialogService _dialogService;
        private readonly IDispatcherWrapper _dispatcherWrapper;
        private readonly DragAndDropInputFileFactory _dragAndDropInputFileFactory;
        private readonly InputFilesSelectorService _inputFilesSelectorService;
        private readonly IInputResourceIdentifierResolverService _inputResourceIdentifierResolverService;
        private readonly RenvobexOneDriveInputFileRemap _renvobexOneDriveRemap;
        private readonly VersionPickerCoordinator _versionPickerCoordinator;
        /// <summary>
        /// Owns the password, protection and sign-in state shown for the slot's document. It is
        /// disposed in Dispose after its PropertyChanged handler is removed.
        /// </summary>
        private readonly DocumentPreparationSlotController slotController;
        private readonly SlotBrowseService _slotBrowseService;
        private readonly ICompareSelectorSessionMessenger _sessionMessenger;
        private readonly IInteractiveSignInController _interactiveSignIn;

        /// <summary>
        /// Starts as the side name plus "Document", so Side.Left gives "LeftDocument". SwapSide
        /// does not recompute it.
        /// </summary>
        private string _dragHelperName;
        private IInputFile? _inputFile;
        private FileSelectorViewMode _viewMode;
        private bool _isDragging;
        private bool _isLoadingVersions;
        private bool _isSignInPending;
        /// <summary>
        /// Set only by BrowseSharePoint and cleared when any browse finishes. It gates
        /// IsSignInPending, so a sign-in started by some other path does not show the pending UI in
        /// this slot.
        /// </summary>
        private bool _userRequestedRemoteAccess;

        /// <summary>
        /// When set, owns this slot and is disposed together with it.
        /// </summary>
        internal IDisposable? OwningScope { get; set; }

        #endregion

        /// <summary>
        /// Raised when the slot controller reports validated metadata, and again when Clear resets
        /// Metadata to null.
        /// </summary>
        public event EventHandler? MetadataChanged;

        /// <summary>
        /// Stores the collaborators, builds the text input model and the slot controller, and
        /// subscribes to the controller and interactive sign-in events. Both subscriptions are
        /// removed in Dispose.
        /// </summary>
        public FileSelectorControlViewModel(
            Side side,
            CompareSelectorViewModel parentViewModel,
            IWindowConfigurationProvider windowConfigurationProvider,
            IDesktopSettingsProvider desktopSettingsProvider,
            Func<LicensedFeatures> licensedFeatures,
            IDialogService dialogService,
            IDispatcherWrapper dispatcherWrapper,
            DragAndDropInputFileFactory dragAndDropInputFileFactory,
            InputFilesSelectorService inputFilesSelectorService,
            VersionPickerCoordinator versionPicker,
            IInputResourceIdentifierResolverService inputResourceIdentifierResolverService,
            RenvobexOneDriveInputFileRemap renvobexOneDriveRemap,
            IDocumentPreparationRunner filePreparationService,
            InputPasswordProvider inputPasswordProvider,
            ICompareSelectorSessionMessenger sessionMessenger,
            SlotBrowseService slotBrowseService,
            Identity.IInteractiveSignInController signIn,
            Identity.MipInteractiveSignIn mipSignIn
            ) : base(windowConfigurationProvider)
        {
            _interactiveSignIn = signIn;
            _desktopSettingsProvider = desktopSettingsProvider;
            _licensedFeatures = licensedFeatures;
            _dialogService = dialogService;
            _dispatcherWrapper = dispatcherWrapper;
            _dragAndDropInputFileFactory = dragAndDropInputFileFactory;
            _inputFilesSelectorService = inputFilesSelectorService;
            _versionPickerCoordinator = versionPicker;
            _inputResourceIdentifierResolverService = inputResourceIdentifierResolverService;
            this._renvobexOneDriveRemap = renvobexOneDriveRemap;
            this._slotBrowseService = slotBrowseService;
            this._sessionMessenger = sessionMessenger;
            ParentViewModel = parentViewModel;

            TextInputViewModel = new TextInputViewModel(this);
            Side = side;
            _dragHelperName = $"{side}Document";

            // The delegates are evaluated on each use, so later changes to InputFile, the chosen
            // output, the session id or the OCR flag reach the controller without rewiring. The
            // loaded callback gives the loaded local file to ProcessProtectedFileIfNecessary, and
            // the validated callback stores the metadata and raises MetadataChanged.
            this.slotController = new DocumentPreparationSlotController(
                filePreparationService,
                inputPasswordProvider,
                _sessionMessenger,
                () => InputFile,
                () => ParentViewModel.ComparisonOutputSelectorViewModel.OutputSelected.ComparisonOutput,
                () => ParentViewModel.CompareSelectorSessionId,
                () => ParentViewModel.OcrSelected.Value,
                _desktopSettingsProvider,
                loaded => ProcessProtectedFileIfNecessary(loaded.LocalFile),
                validated =>
                {
                    Metadata = validated.Metadata;
                    MetadataChanged?.Invoke(this, EventArgs.Empty);
                },
                mipSignIn);
            slotController.PropertyChanged += OnSlotControllerPropertyChanged;

            _interactiveSignIn.InteractiveInFlightChanged += OnInteractiveInFlightChanged;
        }

        #region Properties

        public CompareSelectorViewModel ParentViewModel { get; }

        public TextInputViewModel TextInputViewModel { get; }

        public Side Side { get; private set; }

        /// <summary>
        /// The setter has no equality check, so every assignment, even of the same mode, sends the
        /// messages and raises the panel notifications.
        /// </summary>
        public FileSelectorViewMode ViewMode
        {
            get => _viewMode; set
            {
                _viewMode = value;

                // TextBlob is left out of the document-changed message. Text mode is reported
                // instead by NotifyTextInputUpdated, which carries IsInTextMode.
                if (value == FileSelectorViewMode.Initial ||
                    value == FileSelectorViewMode.Load ||
                    value == FileSelectorViewMode.File)
                {
                    // The message is sent through the dispatcher wrapper rather than directly from
                    // the setter.
                    _dispatcherWrapper.Run(() => _sessionMessenger.Send(new CompareSelectorDocumentChangedMessage()));
                }

                NotifyTextInputUpdated();
                UpdatePropertiesRelatedToDisplayedPanel();
            }
        }

        /// <summary>
        /// The private setter raises no notification. SetIsDragging raises IsDragging and the
        /// dependent mode flags itself.
        /// </summary>
        public bool IsDragging
        {
            get => _isDragging;
            private set
            {
                _isDragging = value;
            }
        }


        public string DragHelperName
        {
            get => _dragHelperName;
            set
            {
                _dragHelperName = value;
                OnPropertyChanged(nameof(DragHelperName));
            }
        }

        /// <summary>
        /// Each flag is false while dragging, so at most one mode flag is true, and none is true
        /// during a drag.
        /// </summary>
        public bool IsInitialMode => ViewMode == FileSelectorViewMode.Initial && !IsDragging;
        public bool IsLoadMode => ViewMode == FileSelectorViewMode.Load && !IsDragging;
        public bool IsTextBlobMode => ViewMode == FileSelectorViewMode.TextBlob && !IsDragging;
        public bool IsFileMode => ViewMode == FileSelectorViewMode.File && !IsDragging;

        public bool IsLoadingVersions
        {
            get => _isLoadingVersions;
            private set
            {
                _isLoadingVersions = value;
                OnPropertyChanged(nameof(IsLoadingVersions));
            }
        }

        public bool IsImanageEnabled => _licensedFeatures().ImanageEnabled;
        public bool IsNetDocsEnabled => _licensedFeatures().NetDocsEnabled;
        public bool IsWorldoxEnabled => _licensedFeatures().WorldoxEnabled;
        public bool IsRenvobexEnabled => _licensedFeatures().RenvobexEnabled;
        public bool IsQuaritraEnabled => _licensedFeatures().QuaritraEnabled;
        public bool IsSharePointEnabled => _licensedFeatures().IsFileSourceEnabled(FileSource.SharePoint);

        /// <summary>
        /// Each read of these command properties returns a new RelayCommand instance.
        /// </summary>
        public RelayCommand SwitchToTextCommand => new(OnSwitchToTextClick);

        public RelayCommand OpenImanageCommand => new(Browse<ImanageFileDescriptor>);

        public RelayCommand OpenSharePointCommand => new(BrowseSharePoint);

        public RelayCommand OpenNetDocsCommand => new(Browse<NetDocsFileDescriptor>);

        public RelayCommand OpenWorldoxCommand => new(Browse<WorldoxFileDescriptor>);

        public RelayCommand OpenRenvobexCommand => new(Browse<RenvobexFileDescriptor>);

        public RelayCommand OpenQuaritraCommand => new(Browse<QuaritraFileDescriptor>);

        public RelayCommand BrowseCommand => new(Browse<LocalInputFile>);

        public RelayCommand CancelCmd => new(Clear);

        public bool IsSignInPending
        {
            get => _isSignInPending;
            private set
            {
                _isSignInPending = value;
                OnPropertyChanged(nameof(IsSignInPending));
            }
        }

        /// <summary>
        /// Cancels the interactive sign-in through the shared controller. IsSignInPending is then
        /// cleared when the in-flight event reports false.
        /// </summary>
        public RelayCommand CancelSignInCommand => new(() => _interactiveSignIn.CancelInteractive());

        /// <summary>
        /// Marshals to the dispatcher at Background priority. With inFlight true after a SharePoint
        /// browse click, pending becomes true. With inFlight true but no user-requested remote
        /// access, it stays false.
        /// </summary>
        private void OnInteractiveInFlightChanged(bool inFlight) =>
            _dispatcherWrapper.BeginInvoke(
                () => IsSignInPending = inFlight && _userRequestedRemoteAccess,
                System.Windows.Threading.DispatcherPriority.Background);

        /// <summary>
        /// In Load mode the slot counts as empty only when no file is held, so a file kept from
        /// before a new browse still makes it non-empty.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                switch (ViewMode)
                {
                    case FileSelectorViewMode.Initial:
                        return true;
                    case FileSelectorViewMode.Load:
                        return InputFile == null;
                    case FileSelectorViewMode.File:
                        return InputFile == null;
                    case FileSelectorViewMode.TextBlob:
                        return TextInputViewModel.IsEmpty;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// Load returns null even when an InputFile is still held. Only File mode hands back the
        /// stored file, and TextBlob builds a file from the typed text.
        /// </summary>
        public IInputFile? ResolveSingleInputFile()
        {
            switch (ViewMode)
            {
                case FileSelectorViewMode.Initial:
                    return null;
                case FileSelectorViewMode.Load:
                    return null;
                case FileSelectorViewMode.File:
                    return InputFile;
                case FileSelectorViewMode.TextBlob:
                    return TextInputViewModel.AsInputFile();
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// TextBlob always reports txt, whatever the text holds. File mode returns null when no
        /// file is set.
        /// </summary>
        public FileExtension? ResolveSingleInputFileExtension()
        {
            switch (ViewMode)
            {
                case FileSelectorViewMode.Initial:
                    return null;
                case FileSelectorViewMode.Load:
                    return null;
                case FileSelectorViewMode.File:
                    return InputFile?.GetExtension();
                case FileSelectorViewMode.TextBlob:
                    return FileExtension.txt;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// SetProperty returns false for the same reference, so the controller and dependent
        /// notifications fire only on a real change. The controller is told first, before the icon,
        /// version and visibility notifications.
        /// </summary>
        public IInputFile? InputFile
        {
            get => _inputFile;
            private set
            {
                if (!SetProperty(ref _inputFile, value))
                    return;

                slotController.OnInputFileChanged();
                OnPropertyChanged("DocumentIcon");
                OnPropertyChanged("FileSupportsVersions");
                OnPropertyChanged("VersionLabel");
                OnPropertyChanged("DocumentVisible");
            }
        }

        public Dictionary<MetadataKey, string>? Metadata { get; private set; }

        /// <summary>
        /// With no file, the PDF icon is the fallback. Otherwise the icon is looked up from the
        /// original file name.
        /// </summary>
        public ImageSource DocumentIcon
        {
            get
            {
                if (InputFile == null)
                    return IconProvider.PdfDocumentIcon;

                return $"{InputFile.OriginalFileName}".GetNewIcon();
            }
        }

        /// <summary>
        /// Only document-management files (IDmsInputFile) offer version commands. Local and text
        /// inputs do not.
        /// </summary>
        public bool FileSupportsVersions => InputFile is IDmsInputFile;

        public string VersionLabel
        {
            get
            {
                // The pattern needs a DMS file with a non-null, non-empty DisplayVersion. For
                // example, DisplayVersion "3" is formatted into the localized label, while null or
                // "" falls through to the no-number label.
                if (InputFile is IDmsInputFile { DisplayVersion: not null and { Length: > 0 } } dmsFile)
                {
                    return string.Format(CultureInfo.CurrentCulture, Culture.CompareSelector.VersionLabel, dmsFile.DisplayVersion);
                }
                return Culture.CompareSelector.VersionLabelNoNumber;
            }
        }

        /// <summary>
        /// The coordinator toggles IsLoadingVersions through the first callback. A chosen version
        /// replaces this slot's file through AddFile with the VersionPicker source.
        /// </summary>
        public RelayCommand SelectVersionCommand =>
            new(() =>
                _versionPickerCoordinator.ChangeVersion(
                    InputFile,
                    b => IsLoadingVersions = b,
                    file => AddFile(file, FileSelectionSource.VersionPicker))
            );

        public RelayCommand AddVersionsCommand => new(AddVersions);

        public bool DocumentVisible => InputFile != null;

        #region Protected Document Properties

        /// <summary>
        /// These members forward to the slot controller. Their change notifications reach the view
        /// through OnSlotControllerPropertyChanged.
        /// </summary>
        public string DocumentErrorMessage
        {
            get => slotController.DocumentErrorMessage;
            set => slotController.DocumentErrorMessage = value;
        }

        public bool DocumentHasErrorMessage => slotController.DocumentHasErrorMessage;

        public string? DocumentPassword
        {
            get => slotController.DocumentPassword;
            set => slotController.DocumentPassword = value;
        }

        public bool DocumentAcceptsPasswordEntry
        {
            get => slotController.DocumentAcceptsPasswordEntry;
            set => slotController.DocumentAcceptsPasswordEntry = value;
        }

        public bool DocumentIsProtected => slotController.DocumentIsProtected;

        /// <summary>
        /// Protection blocks compare only while the slot is in File mode. In Text, Load or Initial
        /// mode this is false whatever the controller holds.
        /// </summary>
        public bool DocumentProtectionBlocksCompare =>
            ViewMode == FileSelectorViewMode.File
            && slotController.DocumentProtectionBlocksCompare;


        public string? DocumentProtectionMessage => slotController.DocumentProtectionMessage;
        public string? DocumentProtectionTooltip => slotController.DocumentProtectionTooltip;

        public bool DocumentCanCancelSignIn => slotController.DocumentCanCancelSignIn;
        public IRelayCommand CancelDocumentSignInCmd => slotController.CancelDocumentSignInCmd;

        public bool DocumentCanSignInWithDifferentAccount => slotController.DocumentCanSignInWithDifferentAccount;
        public IRelayCommand SignInWithDifferentAccountCmd => slotController.SignInWithDifferentAccountCmd;

        public IRelayCommand ForwardPasswordCmd => slotController.ForwardPasswordCmd;

        public void SubmitEnteredPassword(string? password) => slotController.SubmitEnteredPassword(password);

        #endregion


        /// <summary>
        /// Unsubscribes before disposing the controller, so no relayed notification is raised from
        /// a disposing controller. The owning scope, when set, is disposed last.
        /// </summary>
        public void Dispose()
        {
            _interactiveSignIn.InteractiveInFlightChanged -= OnInteractiveInFlightChanged;
            slotController.PropertyChanged -= OnSlotControllerPropertyChanged;
            slotController.Dispose();
            OwningScope?.Dispose();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Does nothing when the value is unchanged. Otherwise it raises IsDragging by hand,
        /// because the setter does not, and then refreshes the mode flags that depend on it.
        /// </summary>
        public void SetIsDragging(bool isDragging)
        {
            if (IsDragging == isDragging)
                return;

            IsDragging = isDragging;
            OnPropertyChanged("IsDragging");

            UpdatePropertiesRelatedToDisplayedPanel();
        }

        /// <summary>
        /// The flag is set before the picker opens, so a sign-in started during this browse shows
        /// the pending UI.
        /// </summary>
        private void BrowseSharePoint()
        {
            _userRequestedRemoteAccess = true;
            Browse<SharePointFileDescriptor>();
        }

        /// <summary>
        /// Switches to Load and runs the picker on the thread pool. An InputFileException is
        /// logged, reported and shown in an error dialog on the UI thread, while other exceptions
        /// are only logged and reported. Either way, the finally block returns to the UI thread to
        /// settle the mode.
        /// </summary>
        private void Browse<T>() where T : IInputFile
        {
            var timing = FileAddTiming.Start(Logger, "browse click");
            ViewMode = FileSelectorViewMode.Load;
            Task.Run(() =>
            {
                timing.Mark("browse task started");
                // Stays null when the picker throws, so the finally block adds nothing.
                List<IInputFile>? resolved = null;
                try
                {
                    // Selections are passed through the Renvobex OneDrive remap before use, so the
                    // list handed on may hold other file objects than the picker returned.
                    resolved = _renvobexOneDriveRemap.Remap(_inputFilesSelectorService.OpenFilesSelector<T>().Cast<IInputFile>());
                    timing.Mark($"picker returned {resolved.Count} file(s)");
                }
                catch (InputFileException ex)
                {
                    Logger.Error("Unable to load file selector", ex);
                    ExceptionsPubSub.Instance.RequestHandling(ex, LogLevel.NonLogging);
                    _dispatcherWrapper.Run(() => _dialogService.Error(ex.Message));
                }
                catch (Exception ex)
                {
                    Logger.Error("Unexpected error in file selector", ex);
                    ExceptionsPubSub.Instance.RequestHandling(ex, LogLevel.NonLogging);
                }
                finally
                {
                    timing.Mark("UI dispatch requested");
                    _dispatcherWrapper.Run(() =>
                    {
                        timing.Mark("UI dispatch started");
                        // A cancelled picker yields an empty list, so nothing is added and only
                        // the mode is settled.
                        if (resolved != null && resolved.Count > 0)
                        {
                            ConvertAndAppendToSlot(resolved, FileSelectionSource.FileDialog);
                            timing.Mark("file(s) added");
                            timing.MarkWhenRendered("slot rendered");
                        }

                        // Decided from the file held at this point. A cancelled browse on an empty
                        // slot returns to Initial, while a slot that already held a file goes back
                        // to File.
                        ViewMode = InputFile == null ? FileSelectorViewMode.Initial : FileSelectorViewMode.File;
                        _userRequestedRemoteAccess = false;
                        IsSignInPending = false;
                    });
                }
            });
        }

        /// <summary>
        /// Resets the slot to its Initial state, releasing every property the
        /// slot owns.
        /// </summary>
        public void Clear()
        {
            // Order matters: the file is set to null (which notifies the controller) before the
            // mode change. That change sends the document-changed and text messages for the
            // cleared state.
            DocumentPassword = string.Empty;
            SetIsDragging(false);
            TextInputViewModel.Clear();
            InputFile = null;
            Metadata = null;
            MetadataChanged?.Invoke(this, EventArgs.Empty);
            ViewMode = FileSelectorViewMode.Initial;
            UpdatePropertiesRelatedToDisplayedPanel();
        }

        /// <summary>
        /// Sent on every ViewMode assignment. Null text is sent as an empty string, and
        /// IsInTextMode reflects the current mode.
        /// </summary>
        internal void NotifyTextInputUpdated()
        {
            _sessionMessenger.Send(new TextInputUpdatedMessage()
            {
                Text = TextInputViewModel.TextContent ?? string.Empty,
                Side = Side,
                IsInTextMode = ViewMode == FileSelectorViewMode.TextBlob
            });
        }

        /// <summary>
        /// Flips only Side. The held file, text and DragHelperName keep their values.
        /// </summary>
        public void SwapSide()
        {
            Side = Side == Side.Left ? Side.Right : Side.Left;
            UpdatePropertiesRelatedToDisplayedPanel();
        }

        /// <summary>
        /// Called on the destination slot when a drag-and-drop moves a file from a slot.
        /// Swaps the slots when the file came from the opposite side.
        /// </summary>
        internal void HandleFileSelectorMoveDrop(Side sourceSide)
        {
            // A file dropped on its own slot changes nothing.
            if (sourceSide == Side)
            {
                return;
            }

            // A drop from the opposite side asks the parent to swap both slots rather than moving
            // just one file.
            ParentViewModel.TrySwap();
        }

        /// <summary>
        /// Sets the file directly and skips the count-based routing in ConvertAndAppendToSlot. The
        /// parent refresh runs after the mode change.
        /// </summary>
        public void AddFile(IInputFile inputFile, FileSelectionSource fileSelectionSource)
        {
            InputFile = inputFile;
            ViewMode = FileSelectorViewMode.File;
            ParentViewModel.RefreshUiAfterInputChanged();
        }

        /// <summary>
        /// Checks a local file's extension and, for .txt files below 1000 characters, switches to text blob mode.
        /// </summary>
        private void ProcessProtectedFileIfNecessary(Lornetec.Dms.LocalFile localFile)
        {
            // Runs as the slot controller's loaded callback. A read failure is logged and leaves
            // the slot as it was. A 999-character file switches to text mode, while one of 1000
            // characters stays in File mode; length counts .NET string characters.
            try
            {
                if (localFile.FilePath.Extension != FileExtension.txt)
                    return;

                var text = File.ReadAllText(localFile.FilePath);
                if (text.Length < 1000)
                {
                    TextInputViewModel.TextContent = text;
                    ViewMode = FileSelectorViewMode.TextBlob;
                }
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
        }

        /// <summary>
        /// Bubbles the slot controller's property notifications through the FileSelectorControlViewModel so the UI only needs to bind to one object
        /// </summary>
        private void OnSlotControllerPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // Notifications with a null or empty name, which mean that all properties changed, are
            // not forwarded.
            if (!string.IsNullOrEmpty(e.PropertyName))
            {
                OnPropertyChanged(e.PropertyName);
            }
        }

        /// <summary>
        /// The coordinator lets the user pick several versions of the current file and toggles
        /// IsLoadingVersions while loading. The result goes to OnVersionsSelected.
        /// </summary>
        private void AddVersions()
        {
            _versionPickerCoordinator.AddVersions(
                InputFile,
                b => IsLoadingVersions = b,
                OnVersionsSelected);
        }

        /// <summary>
        /// The slot chosen here is the one on the opposite side. If this is Left holding a file and
        /// one version is picked while Right is empty, the version goes into Right. Any other
        /// selection is sent to the pairs layout against the other side.
        /// </summary>
        private void OnVersionsSelected(IList<IInputFile> files)
        {
            // Copies the list so that indexing and the later bulk call use a stable snapshot.
            var filteredList = files.ToList();

            var sideViewModel =
                ParentViewModel.SingleCompareSelectorControlViewModel;
            var currentSlot = Side == Side.Left
                ? sideViewModel.RightFileSelectorControlViewModel
                : sideViewModel.LeftFileSelectorControlViewModel;

            if (filteredList.Count == 1 && currentSlot.InputFile == null)
            {
                // Single version, empty slot — stay in single mode.
                currentSlot.AddFile(
                    filteredList[0], FileSelectionSource.VersionPicker
                );
                return;
            }

            _dispatcherWrapper.Run(() =>
                ConvertAndAppendToBulk(
                    Side.OtherSide(), filteredList,
                    BulkFileSource.VersionSelect
                )
            );
        }

        /// <summary>
        /// Raises each licensed-source flag so that bindings call the licence delegate again.
        /// </summary>
        public void RefreshDms()
        {
            OnPropertyChanged(nameof(IsWorldoxEnabled));
            OnPropertyChanged(nameof(IsImanageEnabled));
            OnPropertyChanged(nameof(IsNetDocsEnabled));
            OnPropertyChanged(nameof(IsSharePointEnabled));
            OnPropertyChanged(nameof(IsRenvobexEnabled));
            OnPropertyChanged(nameof(IsQuaritraEnabled));
        }

        #region DocumentRegion

        private void OnSwitchToTextClick()
        {
            ViewMode = FileSelectorViewMode.TextBlob;
        }

        /// <summary>
        /// Raises the mode flags, ViewMode and DragHelperName together, because they all derive
        /// from ViewMode, IsDragging or Side. It then refreshes the source icons through
        /// RefreshDms.
        /// </summary>
        private void UpdatePropertiesRelatedToDisplayedPanel()
        {
            OnPropertyChanged(nameof(ViewMode));
            OnPropertyChanged(nameof(IsInitialMode));
            OnPropertyChanged(nameof(IsTextBlobMode));
            OnPropertyChanged(nameof(IsFileMode));
            OnPropertyChanged(nameof(IsLoadMode));
            OnPropertyChanged(nameof(DragHelperName));

            // Update icons
            RefreshDms();
        }


        #endregion
        #endregion

        #region Drag and Drop
        /// <summary>
        /// Converts drop data to actual input files, and adds them to the compare inputs.
        /// </summary>
        public async void HandleExternalDragAndDrop(IDataObject data)
        {
            // Reuses the current timing when one exists and otherwise starts a new one. Being
            // async void, it catches its own exceptions: an InputFileException shows a warning,
            // and others are logged and reported.
            var timing = FileAddTiming.Current ?? FileAddTiming.Start(Logger, "drop");
            try
            {
                var formats = data.GetFormats();
                Logger.Info($"Drop event data includes these formats: {string.Join(", ", formats)}");
                var inputFiles = await timing.WhileCurrent(() => _dragAndDropInputFileFactory.CreateAsync(data));
                // Null entries from the factory are dropped. A null result from the factory stays
                // null and leads to the Initial reset below.
                var resolved = inputFiles?.WhereNotNull().ToList();
                timing.Mark($"drop resolved {resolved?.Count ?? 0} file(s)");
                // Any non-null list returns early without touching the mode, including an empty
                // one. Only a null result or an exception resets the slot to Initial.
                if (resolved != null)
                {
                    ConvertAndAppendToSlot(resolved, FileSelectionSource.Drag);
                    timing.Mark("file(s) added");
                    timing.MarkWhenRendered("slot rendered");
                    return;
                }
            }
            catch (InputFileException ex)
            {
                _dialogService.Warn(ex.Message);
            }
            catch (Exception e)
            {
                Logger.Error(e);
                ExceptionsPubSub.Instance.RequestHandling(e, LogLevel.NonLogging);
            }

            ViewMode = FileSelectorViewMode.Initial;
        }
        #endregion


        /// <summary>
        /// Version ordering is tried only for two or more files, and the list is replaced only when
        /// it was actually reordered. The ordering is passed on only in the two-file batch case.
        /// </summary>
        private void ConvertAndAppendToSlot(List<IInputFile> files, FileSelectionSource fileSelectionSource)
        {
            FlatOrdering? ordering = null;
            if (files.Count > 1)
            {
                ordering = ParentViewModel.ApplyVersionOrdering(files);
                if (ordering.WasReordered)
                {
                    files = ordering.Ordered.ToList();
                    Logger.Info("Version ordering applied in local file selection: " + ordering.Reason);
                }
            }

            // Zero files changes nothing. One file goes to this side. Two files go in as a batch.
            // For three or more, single mode converts to the pairs layout on this side, while
            // pairs mode adds them as one multiple-files input.
            switch (files.Count)
            {
                case 0:
                    break;
                case 1:
                    ParentViewModel.AddFiles(FilePairInput.FromSide(files.First(), Side), fileSelectionSource);
                    UpdatePropertiesRelatedToDisplayedPanel();
                    break;
                case 2:
                    ParentViewModel.AddBatchFiles(files, ordering, fileSelectionSource);
                    UpdatePropertiesRelatedToDisplayedPanel();
                    break;
                default:
                    if (ParentViewModel.IsSingleMode)
                    {
                        ConvertAndAppendToBulk(Side, files, BulkFileSource.Drop);
                        UpdatePropertiesRelatedToDisplayedPanel();
                    }
                    else
                    {
                        // Pairs mode, add N files to the current pair set.
                        var single = new MultipleFilesInput(files);
                        ParentViewModel.AddFiles(single, fileSelectionSource);
                        UpdatePropertiesRelatedToDisplayedPanel();
                    }
                    break;
            }
        }
        /// <summary>
        /// Both files are read before Clear sets them to null, and all existing pairs are removed
        /// before the layout switches to Pairs. The pairs view then receives the two old files, the
        /// target side and the new files. For example, with v3 on the left and v1 and v2 picked,
        /// the left file plus both versions are rebuilt as pairs.
        /// </summary>
        private void ConvertAndAppendToBulk(Side side, IList<IInputFile> files, BulkFileSource source)
        {
            var viewModel = ParentViewModel.SingleCompareSelectorControlViewModel;

            // Capture both slots' files before clearing them.
            var leftFile = viewModel.LeftFileSelectorControlViewModel.InputFile;
            var rightFile = viewModel.RightFileSelectorControlViewModel.InputFile;

            viewModel.LeftFileSelectorControlViewModel.Clear();
            viewModel.RightFileSelectorControlViewModel.Clear();

            var multi = ParentViewModel.ComparisonPairsSelectorControlViewModel;
            multi.RemoveAll();

            ParentViewModel.Layout = ComparisonLayout.Pairs;
            multi.AddFromSingleLayout(
                leftFile,
                rightFile,
                side,
                files,
                source
            );
        }
    }
}
