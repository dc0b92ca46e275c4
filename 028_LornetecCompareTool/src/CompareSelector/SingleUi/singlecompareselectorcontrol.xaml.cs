/*
 * View model for the two-sided single compare selector. It owns a left and a right
 * FileSelectorControlViewModel and a text-only preview. It listens to changes on both sides and
 * re-raises CanRunCompare, SwapButtonEnabled and CanClearAll through the dispatcher. Files arrive
 * via AddFiles, AddFileToSide or RestoreInputFiles. ValidateSelection checks the pair before
 * ResolveLaunchInputContext packages it for launch. Swap exchanges the two side instances rather
 * than their contents, so handlers attached in the constructor stay valid; Dispose detaches them
 * and disposes both sides and OwningScope.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using Lornetec.CompareTool.CompareSelector.TextOnlyPreview;
using Lornetec.CompareTool.ComparisonInputValidation;
using Lornetec.CompareTool.CustomControls;
using Lornetec.CompareTool.Recent;
using Lornetec.Dms.InputFile;
using Lornetec.ExceptionHandling;
using Lornetec.Utilities.NetFramework.Windows;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Lornetec.CompareRunner;
using Lornetec.CompareRunner.Messages;
using Lornetec.Culture;
using log4net;
using Array = System.Array;

namespace Lornetec.CompareTool.CompareSelector.SingleUi;

public partial class SingleCompareSelectorControl : UserControl
{
    public SingleCompareSelectorControl()
    {
        InitializeComponent();
    }
}

public sealed class SingleCompareSelectorControlViewModel : 
    LornetecViewModelBase, IDisposable, IInputFilePoolLayout
{
    private static readonly ILog LOG = LogManager.GetLogger(typeof(SingleCompareSelectorControlViewModel));
    private readonly IDialogService _dialogService;
    private readonly IDispatcherWrapper _dispatcherWrapper;
    /// <summary>
    /// Taken from the parent so every telemetry record from this layout carries the same session
    /// id.
    /// </summary>
    private readonly CompareSelectorSessionId _compareSelectorSessionId;
    
    /// <summary>
    /// Disposed last in Dispose, after both sides.
    /// </summary>
    internal IDisposable? OwningScope { get; set; }
    public SingleCompareSelectorControlViewModel(IWindowConfigurationProvider windowConfigurationProvider,
        IDialogService dialogService, 
        IDispatcherWrapper dispatcherWrapper, 
        FileSelectorControlViewModelBuilder fileSelectorControlViewModelBuilder,
        TextOnlyPreviewViewModel.Factory textOnlyPreviewViewModelFactory,
        CompareSelectorViewModel parent) : base(windowConfigurationProvider)
    {
        _dialogService = dialogService;
        _dispatcherWrapper = dispatcherWrapper;
        _compareSelectorSessionId = parent.CompareSelectorSessionId;
        
        LeftFileSelectorControlViewModel = fileSelectorControlViewModelBuilder.Build(Side.Left, parent);
        RightFileSelectorControlViewModel = fileSelectorControlViewModelBuilder.Build(Side.Right, parent);
        TextOnlyPreviewViewModel = textOnlyPreviewViewModelFactory(parent.CompareSelectorSessionId);

        // Both sides share one handler, so Swap needs no re-subscription.
        LeftFileSelectorControlViewModel.PropertyChanged += SideViewModelOnPropertyChanged;
        RightFileSelectorControlViewModel.PropertyChanged += SideViewModelOnPropertyChanged;
        LeftFileSelectorControlViewModel.TextInputViewModel.PropertyChanged += TextInputViewModelOnTextContentChanged;
        RightFileSelectorControlViewModel.TextInputViewModel.PropertyChanged += TextInputViewModelOnTextContentChanged;
        // Only the metadata of the instance currently on the right side is forwarded, matching
        // GetMetadataDerivedRedlineAuthor, which reads only the right side.
        var initialLeft = LeftFileSelectorControlViewModel;
        var initialRight = RightFileSelectorControlViewModel;
        // After one Swap, initialLeft sits on the right, so its events are forwarded and
        // initialRight's are dropped; a second Swap reverses this.
        initialLeft.MetadataChanged += (s, a) => { if (ReferenceEquals(initialLeft, RightFileSelectorControlViewModel)) MetadataChanged?.Invoke(s, a); };
        initialRight.MetadataChanged += (s, a) => { if (ReferenceEquals(initialRight, RightFileSelectorControlViewModel)) MetadataChanged?.Invoke(s, a); };
    }

    public FileSelectorControlViewModel LeftFileSelectorControlViewModel { get; private set; }
    public FileSelectorControlViewModel RightFileSelectorControlViewModel { get; private set; }
    public TextOnlyPreviewViewModel TextOnlyPreviewViewModel { get; }
    public string LeftColumnHeader => Lornetec.Culture.CompareSelector.LeftHeader;
    public string RightColumnHeader => Lornetec.Culture.CompareSelector.RightHeader;
    /// <summary>
    /// Needs both sides filled, whereas SwapButtonEnabled and CanClearAll below are true when
    /// either side has content.
    /// </summary>
    public bool CanRunCompare => !LeftFileSelectorControlViewModel.IsEmpty &&
                                 !RightFileSelectorControlViewModel.IsEmpty;
    public bool SwapButtonEnabled => !LeftFileSelectorControlViewModel.IsEmpty ||
                                     !RightFileSelectorControlViewModel.IsEmpty;
    public bool CanClearAll => !LeftFileSelectorControlViewModel.IsEmpty || !RightFileSelectorControlViewModel.IsEmpty;

    /// <summary>
    /// Checks run in a fixed order: both inputs present, then extension and settings validation,
    /// then document protection, then identical text. The first failure shows a dialog and returns
    /// false.
    /// </summary>
    public bool ValidateSelection(ComparisonLaunchSettings launchSettings)
    {
        var leftInputFile = LeftFileSelectorControlViewModel.ResolveSingleInputFile();
        var rightInputFile = RightFileSelectorControlViewModel.ResolveSingleInputFile();

        if (leftInputFile is null || rightInputFile is null)
        {
            _dialogService.Info(Lornetec.Culture.CompareSelector.PleaseSelectTwoFilesDialogMsg_CompareSelector, GetType());
            return false;
        }

        // Any result that is not an InputValidationFailure counts as valid.
        var error = ComparisonInputValidator.ValidateLaunchSettings(
            leftInputFile.OriginalFileName.Extension, rightInputFile.OriginalFileName.Extension, launchSettings);
        if (error is not InputValidationFailure errorInfo)
        {
            // two files exist and the combination&compare settings are valid
            // check if one of the files has (un)encrypted protection status
            var failedSide = new[] { LeftFileSelectorControlViewModel, RightFileSelectorControlViewModel }
                .FirstOrDefault(side => side.DocumentProtectionBlocksCompare);
            
            if (failedSide is not null)
            {
                _dialogService.Warn(failedSide.DocumentErrorMessage);
                return false;
            }

            // check if left and right side are same - and text content is not empty
            if (HasDuplicatedText())
            {
                _dialogService.Info(Lornetec.Culture.Messages.Error_ComparisonFilesIdentical, GetType());
                return false;
            }

            return true;
        }

        // Only Error-level failures are logged and offer a help article. Unknown levels fall
        // through to an info dialog.
        switch (errorInfo.LogLevel)
        {
            case LogLevel.Error:
                LOG.Error(errorInfo.Message);
                _dialogService.Error(errorInfo.Message, errorInfo.HelpArticle);
                break;
            case LogLevel.Warning:
                _dialogService.Warn(errorInfo.Message);
                break;
            case LogLevel.Info:
            default:
                _dialogService.Info(errorInfo.Message);
                break;
        }

        return false;
    }

    /// <summary>
    /// Compares only the text-input contents, and only when both are non-empty. Two empty text
    /// boxes, or two files, never count as duplicates here.
    /// </summary>
    private bool HasDuplicatedText()
    {
        var left = LeftFileSelectorControlViewModel.TextInputViewModel;
        var right = RightFileSelectorControlViewModel.TextInputViewModel;
        return !left.IsEmpty && !right.IsEmpty && left.TextContent == right.TextContent;
    }

    /// <summary>
    /// Each read creates a new command, as does ClearAllCommand.
    /// </summary>
    public RelayCommand SwapCmd => new(Swap);
    public IRelayCommand ClearAllCommand => new RelayCommand(RemoveAll);

    public void RemoveAll()
    {
        LeftFileSelectorControlViewModel.Clear();
        RightFileSelectorControlViewModel.Clear();
        // Records a bulk-change telemetry event with empty values, tagged with the session id.
        var loggingDto = LoggingDtoBuilder.BuildForOptionInBulkChange("SingleClearAllTriggered", "", "", _compareSelectorSessionId.Value);
        TrackInsightsPubSub.Instance.TrackCustomRequest(loggingDto);
    }

    public void AddFileToSide(IInputFile inputFile, Side side, FileSelectionSource source)
    {
        // side.Select picks the left or the right view model according to side.
        var sideToAddFilesTo = side.Select(LeftFileSelectorControlViewModel, RightFileSelectorControlViewModel);
        sideToAddFilesTo.AddFile(inputFile, source);
        
        // Telemetry records the extension, the selection source, the session and the input file's
        // own source.
        var loggingDto = LoggingDtoBuilder.BuildForLauncherFileSelected(
            inputFile.OriginalFileName.Extension.ToRepr(), source, _compareSelectorSessionId,
            inputFile.Source.ToString());

        TrackInsightsPubSub.Instance.TrackCustomRequest(loggingDto);
    }
    
    public void SetLoadingState(Side side)
    {
        var sideToAddFilesTo = side.Select(LeftFileSelectorControlViewModel, RightFileSelectorControlViewModel);
        // ViewMode is one of the watched property names, so this change also re-raises the enable
        // flags.
        sideToAddFilesTo.ViewMode = FileSelectorViewMode.Load;
    }
    
    /// <summary>
    /// A null half is skipped, so the file already on that side stays.
    /// </summary>
    public void AddFiles(FilePairInput pairInput, FileSelectionSource selectionSource)
    {
        if (pairInput.Left is not null)
        {
            AddFileToSide(pairInput.Left, Side.Left, selectionSource);
        }
        
        if (pairInput.Right is not null)
        {
            AddFileToSide(pairInput.Right, Side.Right, selectionSource);
        }
    }

    /// <summary>
    /// Returns Right whenever the left side has content, even if the right side is filled too.
    /// Example: left filled and right empty gives Right; left empty and right filled gives Left.
    /// </summary>
    public Side NextEmptySide => !LeftFileSelectorControlViewModel.IsEmpty ? Side.Right : Side.Left;
    public event EventHandler? MetadataChanged;

    /// <summary>
    /// Reads only the right side's metadata. Returns null when there is no metadata or when the
    /// option is neither LastModified nor DocumentAuthor.
    /// </summary>
    public string? GetMetadataDerivedRedlineAuthor(RedlineDefaultAuthorOptions defaultAuthorOption)
    {
        var currentMetadata = RightFileSelectorControlViewModel.Metadata;
        
        return defaultAuthorOption switch
        {
            RedlineDefaultAuthorOptions.LastModified =>
                currentMetadata?.ValueOrDefault(MetadataKey.LastAuthor),
            RedlineDefaultAuthorOptions.DocumentAuthor =>
                currentMetadata?.ValueOrDefault(MetadataKey.Author),
            _ => null,
        };
    }

    /// <summary>
    /// Returns an empty list when both sides are empty. Otherwise it returns exactly two entries,
    /// left at index 0 and right at index 1, with null for a missing side. SetCount gives the list
    /// a length of 2 so the span writes are in range.
    /// </summary>
    public IList<IInputFile> ExtractInputFiles()
    {
        var left = LeftFileSelectorControlViewModel.ResolveSingleInputFile();
        var right = RightFileSelectorControlViewModel.ResolveSingleInputFile();

        if (left is null && right is null)
        {
            return new List<IInputFile>();
        }

        var result = new List<IInputFile>(capacity: 2);
        CollectionsMarshal.SetCount(result, 2);
        var span = CollectionsMarshal.AsSpan(result);
        span[0] = left;
        span[1] = right;
        return result;
    }

    /// <summary>
    /// The inverse of ExtractInputFiles. Both sides are cleared first, index 0 goes left and index
    /// 1 goes right, null entries are skipped and extra entries are ignored. Unlike AddFileToSide,
    /// no telemetry is sent.
    /// </summary>
    public void RestoreInputFiles(IList<IInputFile> files)
    {
        LeftFileSelectorControlViewModel.Clear();
        RightFileSelectorControlViewModel.Clear();

        if (files.Count > 0 && files[0] is { } left)
        {
            LeftFileSelectorControlViewModel.AddFile(left, FileSelectionSource.UI_FILE_SELECT);
        }

        if (files.Count > 1 && files[1] is { } right)
        {
            RightFileSelectorControlViewModel.AddFile(right, FileSelectionSource.UI_FILE_SELECT);
        }
    }

    /// <summary>
    /// Throws if either side is empty. ValidateSelection returns false in that case, so running it
    /// first avoids the exception.
    /// </summary>
    public ComparisonInputFileContext ResolveLaunchInputContext()
    {
        var leftInputFile = LeftFileSelectorControlViewModel.ResolveSingleInputFile() ??
                            throw new InvalidOperationException("Single layout requires a left input file");
        var rightInputFile = RightFileSelectorControlViewModel.ResolveSingleInputFile() ??
                             throw new InvalidOperationException("Single layout requires a right input file");

        var inputContext = new ComparisonInputFileContext(
            new[] { (leftInputFile, rightInputFile) },
            ComparisonLayout.Single);

        return inputContext;
    }

    public void Swap()
    {
        // swap left and right viewmodels
        var leftControlViewModel = RightFileSelectorControlViewModel;
        var rightControlViewModel = LeftFileSelectorControlViewModel;
        LeftFileSelectorControlViewModel = leftControlViewModel;
        RightFileSelectorControlViewModel = rightControlViewModel;
        
        // set file side for left and right buttons to be primed for next picks
        LeftFileSelectorControlViewModel.SwapSide();
        // Each side flips its own side marker so later picks target its new position.
        RightFileSelectorControlViewModel.SwapSide();
        
        OnPropertyChanged(nameof(LeftFileSelectorControlViewModel));
        OnPropertyChanged(nameof(RightFileSelectorControlViewModel));
        // CanRunCompare and CanClearAll depend only on whether each side is empty, and a swap
        // cannot change that, so only SwapButtonEnabled is re-raised.
        OnPropertyChanged(nameof(SwapButtonEnabled));
    }
    
    /// <summary>
    /// These side properties are the ones that count as a selection change.
    /// </summary>
    private static readonly string[] _propertyChangedNames = new[]
    {
        nameof(FileSelectorControlViewModel.InputFile),
        nameof(FileSelectorControlViewModel.DocumentAcceptsPasswordEntry),
        nameof(FileSelectorControlViewModel.ViewMode)
    };
    
    private void SideViewModelOnPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // IndexOf returns -1 for any other name, including a null PropertyName.
        if (Array.IndexOf(_propertyChangedNames, e.PropertyName) == -1)
        {
            return;
        }
        SelectedFileChanged();
    }

    private void TextInputViewModelOnTextContentChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName != nameof(TextInputViewModel.TextContent))
        {
            return;
        }
        SelectedFileChanged();
    }

    private void SelectedFileChanged()
    {
        // The notifications are handed to the dispatcher wrapper rather than raised inline on the
        // caller's thread.
        _dispatcherWrapper.Run(NotifyOnSelectionChanged);
    }

    private void NotifyOnSelectionChanged()
    {
        OnPropertyChanged(nameof(SwapButtonEnabled));
        OnPropertyChanged(nameof(CanClearAll));
        OnPropertyChanged(nameof(CanRunCompare));
    }

    public void Dispose()
    {
        // The handlers are removed from the current instances. Swap only exchanges the same two
        // objects, so both subscriptions are found.
        LeftFileSelectorControlViewModel.PropertyChanged -= SideViewModelOnPropertyChanged;
        RightFileSelectorControlViewModel.PropertyChanged -= SideViewModelOnPropertyChanged;
        LeftFileSelectorControlViewModel.TextInputViewModel.PropertyChanged -= TextInputViewModelOnTextContentChanged;
        RightFileSelectorControlViewModel.TextInputViewModel.PropertyChanged -= TextInputViewModelOnTextContentChanged;

        LeftFileSelectorControlViewModel.Dispose();
        RightFileSelectorControlViewModel.Dispose();

        OwningScope?.Dispose();
    }
}
