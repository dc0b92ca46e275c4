using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Lornetec.CompareTool.CustomControls;
using Lornetec.Dms.InputFile;
using Lornetec.Dms.SharePoint.Adapters;

namespace Lornetec.CompareTool.CompareSelector.MultipleFilesInputs;

/// <summary>
/// Files match on document id and version when both are DMS files, otherwise on resource path; the
/// hash follows the same split so the snapshot set keeps these rules.
/// </summary>
public sealed class InputFileIdentityComparer : IEqualityComparer<IInputFile>
{
    public static readonly InputFileIdentityComparer Instance = new();

    public bool Equals(IInputFile? x, IInputFile? y)
    {
        if (ReferenceEquals(x, y)) return true;
        if (x is null || y is null) return false;

        if (x is IDmsInputFile dmsX && y is IDmsInputFile dmsY)
            return dmsX.DocumentId == dmsY.DocumentId && dmsX.Version == dmsY.Version;

        return x.ResourcePath == y.ResourcePath;
    }

    public int GetHashCode(IInputFile obj) => obj is IDmsInputFile dms
        ? HashCode.Combine(dms.DocumentId, dms.Version)
        : obj.ResourcePath?.GetHashCode() ?? 0;
}

public class CloseFilesFilterDialogMessage
{
}

public class FilesFilterDialogViewModel : LornetecViewModelBase
{
    private List<MultiSelectItem> _allSources = new();
    private HashSet<IInputFile> _selectedFilesSnapshot = new(InputFileIdentityComparer.Instance);
    private bool _showAllVersions;
    private bool _autoFilterMinorVersions;

    public FilesFilterDialogViewModel(IWindowConfigurationProvider windowConfigurationProvider)
        : base(windowConfigurationProvider)
    {
        Title = Culture.CompareSelector.FilesFilter_ChangeVersionTitle;
        MultiSelectEnabled = true;
        SubmitCmd = new RelayCommand(Submit);
        CancelCmd = new RelayCommand(Cancel);
    }

    public ObservableCollection<MultiSelectItem> Sources { get; } = new();
    public string Title { get; set; }
    public bool MultiSelectEnabled { get; set; }
    public bool CanSubmit => Sources.Any(s => s.IsChecked);

    /// <summary>
    /// Records the currently checked files as the baseline. The submit button text then reports
    /// how many newly selected files it would add, or whether it replaces the baseline files.
    /// </summary>
    public void SnapshotInitialSelection()
    {
        _selectedFilesSnapshot = new HashSet<IInputFile>(
            Sources.Where(s => s.IsChecked).Select(s => s.InputFile),
            InputFileIdentityComparer.Instance);
        OnPropertyChanged(nameof(SubmitButtonText));
    }

    public string SubmitButtonText
    {
        get
        {
            var selection = Sources.Where(s => s.IsChecked).Select(s => s.InputFile).ToList();
            if (selection.Count == 0)
                return Culture.Shared.Ok;

            // Counts checked files that were not in the baseline, i.e. additions.
            var matchingExisting = selection.Count(f => !_selectedFilesSnapshot.Contains(f));
            // Counts baseline files no longer checked; this uses reference inequality, not the
            // identity comparer used above.
            var replacingExisting = _selectedFilesSnapshot.Count(f => selection.All(c => c != f));

            if (matchingExisting == 0 && replacingExisting == 0)
                return Culture.Shared.Ok;

            // Dropping a baseline file while adding at most one counts as a replace; e.g. baseline
            // {A}, now {B} gives 1 added, 1 dropped, so the text says replace.
            if (replacingExisting > 0 && matchingExisting <= 1)
                return Culture.CompareSelector.FilesFilter_SubmitReplace;

            // Otherwise the label reports the number added; e.g. baseline {A}, now {A, B, C} gives
            // "add 2".
            return SelectionDialogHelper.FormatAddCount(matchingExisting, CultureInfo.CurrentCulture);
        }
    }

    public IRelayCommand SubmitCmd { get; }

    private void Submit() 
    {
        Success = true;
        WeakReferenceMessenger.Default.Send(new CloseFilesFilterDialogMessage());
    }

    public IRelayCommand CancelCmd { get; }

    private static void Cancel() => WeakReferenceMessenger.Default.Send(new CloseFilesFilterDialogMessage());

    public bool Success { get; set; }

    public IList<IInputFile> GetSelectedFiles() =>
        Sources.Where(s => s.IsChecked).Select(s => s.InputFile).ToList();

    /// <summary>
    /// Flips the IsChecked state of the given item according to the current multi-select rule:
    /// - Multi-select enabled: toggles only this item, leaving the others untouched.
    /// - Multi-select disabled: clears every checked item, then toggles this one.
    /// No-op if the item cannot be selected (CanBeSelected == false).
    /// </summary>
    public void ToggleSelection(MultiSelectItem? item)
    {
        if (item is null || !item.CanBeSelected)
            return;

        if (MultiSelectEnabled)
        {
            item.IsChecked = !item.IsChecked;
        }
        else
        {
            // The previous state is read before clearing, otherwise clicking the only checked item
            // would clear it and then check it again.
            var prev = item.IsChecked;
            // Clearing happens first so single-select mode ends with at most one checked item.
            foreach (var source in Sources.Where(s => s.IsChecked))
                source.IsChecked = false;
            item.IsChecked = !prev;
        }

        // Both properties derive from the checked items, so they are raised after every toggle.
        OnPropertyChanged(nameof(CanSubmit));
        OnPropertyChanged(nameof(SubmitButtonText));
    }

    public bool ShowAllVersions
    {
        get => _showAllVersions;
        set
        {
            // SetProperty returns false when the value is unchanged, so the sources are only refiltered on a real change.
            if (SetProperty(ref _showAllVersions, value))
                FilterSources();
        }
    }

    public static string VersionToggleText => Culture.CompareSelector.FilesFilter_ShowMinorVersions;

    // The toggle is only meaningful in hide-by-default mode when there is more than one version.
    public bool ShouldShowVersionToggle => _autoFilterMinorVersions && _allSources.Count() > 1;

    public void SetAllVersions(IList<MultiSelectItem> items, bool hideMinorVersionsByDefault = false)
    {
        _autoFilterMinorVersions = hideMinorVersionsByDefault;
        // A copy is kept so refiltering never depends on later changes to the caller's list.
        _allSources = items.ToList();
        // Set the backing field directly so the filter is applied exactly once, whether or not the value changes.
        _showAllVersions = !hideMinorVersionsByDefault;
        FilterSources();
        OnPropertyChanged(nameof(ShouldShowVersionToggle));
    }

    private void FilterSources()
    {
        // Sources is rebuilt from scratch on every filter, so the checked items shown depend on
        // IsChecked stored on the items themselves.
        Sources.Clear();

        if (_showAllVersions || !_autoFilterMinorVersions)
        {
            _allSources.ForEach(Sources.Add);
        }
        else
        {
            // Keep the first item, then every revision version whose resource path is not already shown.
            var filtered = new List<MultiSelectItem>();

            if (_allSources.Any())
            {
                // Always include the first item
                filtered.Add(_allSources.First());

                // Only show versions that are revision versions (major version changes).
                foreach (var item in _allSources.Skip(1))
                {
                    if (!IsRevisionVersion(item.InputFile)) continue;
                    // Only the first item of each resource path is kept, so a path with several
                    // major versions shows once.
                    if (filtered.Any(fv => fv.InputFile.ResourcePath == item.InputFile.ResourcePath)) continue;
                    filtered.Add(item);
                }
            }

            filtered.ForEach(Sources.Add);
        }

        // Hidden items can still be checked, but CanSubmit only looks at visible Sources, so it is
        // raised after each rebuild.
        OnPropertyChanged(nameof(CanSubmit));
    }

    /// <summary>
    /// Determines if a file version represents a revision version (major version change).
    /// Examples:
    /// - "0.0", "1.0", "2.0" = revision versions (returns true)
    /// - "0.1", "0.2", "1.1", "1.2", "2.1" = minor versions (returns false)
    /// </summary>
    private static bool IsRevisionVersion(IInputFile file) => file is not SharePointFileDescriptor descriptor
        || (descriptor.Version?.EndsWith(".0", StringComparison.Ordinal) ?? false);
}
