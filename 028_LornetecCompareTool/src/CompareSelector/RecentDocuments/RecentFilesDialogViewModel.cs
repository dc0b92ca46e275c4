/*
 * Backs the recent-files dialog. It loads stored recent files into tile view models, tracks which
 * tiles are selected, and closes the window by sending a messenger message. In MultiSelectAdd mode
 * a tile click toggles its selection and the primary button confirms. In SingleClickToImport mode
 * a click selects only that tile and confirms at once. Success stays false on cancel and is true
 * after confirm, so it tells the two outcomes apart once the window has closed.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Lornetec.CompareTool.Recent;
using Lornetec.Culture;

namespace Lornetec.CompareTool.CompareSelector.RecentDocuments;

public enum RecentDialogMode
{
    MultiSelectAdd,
    SingleClickToImport
}

public class RecentFilesDialogViewModel
    : ObservableObject
{
    private readonly IRecentDocumentsService _recentDocumentsService;
    private readonly ObservableCollection<RecentFileViewModel> _recentFiles;
    private readonly string _title;
    private readonly RecentDialogMode _mode;

    public ObservableCollection<RecentFileViewModel> RecentFiles => _recentFiles;
    public string Title => _title;
    public RecentDialogMode Mode => _mode;

    private readonly IRelayCommand _confirmCommand;
    private readonly IRelayCommand _cancelCommand;


    public IRelayCommand ConfirmSelectionCommand => _confirmCommand;
    public IRelayCommand CancelCommand => _cancelCommand;

    public RecentFilesDialogViewModel(IRecentDocumentsService recentDocumentsService,
        RecentDialogMode mode,
        string? title)
    {
        _recentFiles = new ObservableCollection<RecentFileViewModel>();
        _recentDocumentsService = recentDocumentsService;
        _mode = mode;

        // A null title falls back to the singular localized prompt for single-click import and to
        // the plural prompt otherwise.
        _title = title ?? (mode == RecentDialogMode.SingleClickToImport
                ? Lornetec.Culture.CompareSelector.SelectRecentFile
                : Lornetec.Culture.CompareSelector.SelectRecentFiles);

        foreach (RecentFile rf in _recentDocumentsService.GetFromLocalStorage())
        {
            _recentFiles.Add(new RecentFileViewModel(rf));
        }

        // Only tiles loaded here are subscribed. A tile added to RecentFiles later would not
        // refresh the button text or the confirm command state.
        foreach (RecentFileViewModel file in _recentFiles)
        {
            file.PropertyChanged += File_PropertyChanged;
        }

        // CanConfirm needs at least one selected tile. Its result is re-queried only when
        // File_PropertyChanged calls NotifyCanExecuteChanged.
        _confirmCommand = new RelayCommand(Confirm, CanConfirm);
        _cancelCommand = new RelayCommand(Cancel);
    }

    // --- Primary actions ---
    public bool Success { get; set; } = false;
    public bool IsPrimaryButtonVisible => Mode == RecentDialogMode.MultiSelectAdd;

    public string PrimaryButtonText =>
        FormatPrimaryButtonText(RecentFiles.Count(f => f.IsSelected), CultureInfo.CurrentCulture);

    /// <summary>
    /// With a count of 3 this returns the culture-formatted add-count text. With a count of 0 it
    /// returns the shared OK text.
    /// </summary>
    internal static string FormatPrimaryButtonText(int count, CultureInfo culture) 
        => count > 0
            ? SelectionDialogHelper.FormatAddCount(count, culture)
            : Shared.Ok;
    private bool CanConfirm() => RecentFiles.Count(f => f.IsSelected) > 0;

    public void OnTileActivated(RecentFileViewModel tile)
    {
        if (_mode == RecentDialogMode.SingleClickToImport)
        {
            // Single-click import: select only this tile and confirm immediately
            foreach (var f in RecentFiles)
                f.IsSelected = ReferenceEquals(f, tile);

            // If the tile is not in RecentFiles, every tile has just been deselected, but Confirm
            // still sets Success and closes the dialog.
            Confirm();
            return;
        }

        // Multi-select-add (Add): toggle this tile's selection
        tile.IsSelected = !tile.IsSelected;
    }

    /// <summary>
    /// Reacts only to IsSelected changes, because those are the only changes that affect the button
    /// text and the command state.
    /// </summary>
    private void File_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (e.PropertyName != nameof(RecentFileViewModel.IsSelected))
            return;

        OnPropertyChanged(nameof(PrimaryButtonText));
        ConfirmSelectionCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// Success is set before the close message is sent, because the messenger calls the window's
    /// handler synchronously and the window closes inside that call.
    /// </summary>
    private void Confirm()
    {
        Success = true;
        Cancel();
    }

    /// <summary>
    /// Sends the close message without touching Success, so a cancel leaves it false.
    /// </summary>
    private void Cancel()
    {
        WeakReferenceMessenger.Default.Send(new CloseRecentFilesDialogWindowMessage());
    }
}
