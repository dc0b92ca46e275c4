/*
 * Pairs a left and a right side view model and relays their requests upward, adding which side
 * asked and, for version requests, the pair itself. Both sides share the same construction
 * dependencies and are owned by the pair, which disposes them. Listeners watch BothSidesEmpty and
 * AnySideSelected and rebind on the IsEmpty and LineStyle change notifications raised after each
 * side file change or swap. Validity is set on both sides together, or per side from whether a
 * file is selected.
 */
using System.ComponentModel;
using CommunityToolkit.Mvvm.ComponentModel;
using Lornetec.CompareTool.CompareSelector.DragAndDrop;
using Lornetec.CompareTool.ComparisonDisplay;
using Lornetec.CompareTool.Configuration;
using Lornetec.CompareTool.SettingsUi;
using Lornetec.Dms.InputFile;
using Lornetec.Utilities.NetFramework.Windows;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.CompareTool.CompareSelector.MultiplePairsUi;

public class FilePair : ObservableRecipient, IDisposable
{
    // ReSharper disable once InconsistentNaming
    public event EventHandler<(SideViewModel side, SideViewModel.SideBrowseType type)>? SideBrowseRequested;
    
    // ReSharper disable once InconsistentNaming
    public event EventHandler<(FilePair filePair, SideViewModel sideViewModel)>? SideSelectVersionRequested;

    // ReSharper disable once InconsistentNaming
    public event EventHandler<(FilePair filePair, SideViewModel sideViewModel)>? SideAddVersionsRequested;
    
    [Browsable(false)]
    public event EventHandler BothSidesEmpty;

    [Browsable(false)]
    public event EventHandler AnySideSelected;

    private LineStyle _lineStyle;
    private SideViewModel _leftSide;
    private SideViewModel _rightSide;

    public FilePair(
        DragAndDropInputFileFactory dragAndDropInputFileFactory,
        IDesktopSettingsProvider desktopSettingsProvider,
        SettingsState settingsState,
        IDialogService dialogService,
        TabId tabId,
        SideViewModelDependencies preparationDependencies)
    {
        // Both sides get identical dependencies, so they differ only by position and by the file
        // each holds.
        LeftSide = new SideViewModel(dragAndDropInputFileFactory, desktopSettingsProvider, settingsState, dialogService, tabId, preparationDependencies);
        RightSide = new SideViewModel(dragAndDropInputFileFactory, desktopSettingsProvider, settingsState, dialogService, tabId, preparationDependencies);

        LeftSide.FileChanged += OnSideFileChanged;
        RightSide.FileChanged += OnSideFileChanged;
        
        LeftSide.BrowseRequested += OnSideBrowseRequested;
        RightSide.BrowseRequested += OnSideBrowseRequested;
        
        LeftSide.SelectVersionRequested += OnSideSelectVersionRequested;
        RightSide.SelectVersionRequested += OnSideSelectVersionRequested;
        
        LeftSide.AddVersionsRequested += OnSideAddVersionsRequested;
        RightSide.AddVersionsRequested += OnSideAddVersionsRequested;
    }

    private void OnSideBrowseRequested(object? sender, SideViewModel.SideBrowseType type)
    {
        // Only SideViewModel senders are forwarded; the tuple tells the listener which side asked
        // and how it wants to browse.
        if (sender is SideViewModel source)
        {
            SideBrowseRequested?.Invoke(this, (source, type));
        }
    }

    private void OnSideSelectVersionRequested(object? sender, EventArgs args)
    {
        if (sender is SideViewModel source)
        {
            // The pair travels in the payload as well as the sender, so a listener can act on the
            // pair and the side together.
            SideSelectVersionRequested?.Invoke(this, (this, source));
        }
    }
    
    private void OnSideAddVersionsRequested(object? sender, EventArgs args)
    {
        if (sender is SideViewModel source)
        {
            SideAddVersionsRequested?.Invoke(this, (this, source));
        }
    }

    [Browsable(false)]
    public bool IsEmpty => (!LeftSide.IsFileSelected && !RightSide.IsFileSelected);

    public LineStyle LineStyle
    {
        get => _lineStyle;
        set => SetProperty(ref _lineStyle, value);
    }

    public void SetValid()
    {
        LeftSide.IsValid = true;
        RightSide.IsValid = true;
    }
    public void SetInvalid()
    {
        LeftSide.IsValid = false;
        RightSide.IsValid = false;
    }
    /// <summary>
    /// Validity follows selection, so a pair with a left file and an empty right ends with left
    /// valid and right invalid.
    /// </summary>
    public void SetEmptySidesInvalid()
    {
        LeftSide.IsValid = LeftSide.IsFileSelected;
        RightSide.IsValid = RightSide.IsFileSelected;
    }

    public (FileExtension? left, FileExtension? right) GetFileExtensions()
    {
        // A side with no file yields a null extension in its slot.
        return (LeftSide.File?.GetExtension(), RightSide.File?.GetExtension());
    }

    public SideViewModel LeftSide
    {
        get => _leftSide;
        set => SetProperty(ref _leftSide, value);
    }

    public SideViewModel RightSide
    {
        get => _rightSide;
        set => SetProperty(ref _rightSide, value);
    }

    /// <summary>
    /// Swaps the side objects rather than their contents, so event subscriptions move with each
    /// side.
    /// </summary>
    public void SwapSides()
    {
        var right = RightSide;
        var left = LeftSide;

        LeftSide = right;
        RightSide = left;

        // Whichever side now holds a file is marked as user-placed; an empty side is not.
        LeftSide.IsUserPlaced = LeftSide.File is not null;
        RightSide.IsUserPlaced = RightSide.File is not null;

        OnPropertyChanged(nameof(IsEmpty));
        // LineStyle is not changed here; the notification only lets bindings re-read it.
        OnPropertyChanged(nameof(LineStyle));
    }

    private void OnSideFileChanged(object? sender, EventArgs e)
    {
        // Each file change raises exactly one of the two pair events, then the change
        // notifications.
        if (!LeftSide.IsFileSelected && !RightSide.IsFileSelected)
        {
            BothSidesEmpty?.Invoke(this, EventArgs.Empty);
        }
        else if (LeftSide.IsFileSelected || RightSide.IsFileSelected)
        {
            AnySideSelected?.Invoke(this, EventArgs.Empty);
        }

        OnPropertyChanged(nameof(IsEmpty));
        OnPropertyChanged(nameof(LineStyle));
    }
    private bool _isDisposed;

    public void Dispose()
    {
        // This runs before the guard, so every call suppresses finalization, including repeated
        // calls.
        GC.SuppressFinalize(this);
        if (_isDisposed)
        {
            return;
        }

        _isDisposed = true;

        // Handlers are detached before the sides are disposed.
        LeftSide.FileChanged -= OnSideFileChanged;
        RightSide.FileChanged -= OnSideFileChanged;

        LeftSide.BrowseRequested -= OnSideBrowseRequested;
        RightSide.BrowseRequested -= OnSideBrowseRequested;

        LeftSide.Dispose();
        RightSide.Dispose();
    }
}
