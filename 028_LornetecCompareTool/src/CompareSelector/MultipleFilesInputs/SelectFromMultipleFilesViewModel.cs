/*
 * Holds the state of the older/newer pick dialog: the full row list, the currently visible
 * Sources, and the two chosen rows. SetAllVersions stores the full list and the hide-minor flag.
 * Each visibility change rebuilds Sources from that list and drops a choice that is no longer
 * visible. SelectOlder and SelectNewer keep the two choices on distinct rows and mirror them into
 * each row's flags. Submit marks success and, like Cancel, asks the window to close through the
 * messenger.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Lornetec.CompareTool.CustomControls;
using Lornetec.Dms.InputFile;
using Lornetec.Dms.SharePoint.Adapters;

namespace Lornetec.CompareTool.CompareSelector.MultipleFilesInputs;

public class SelectFromMultipleFilesViewModel : LornetecViewModelBase
{
    private MultiSelectItem? _olderItem;
    private MultiSelectItem? _newerItem;
    /// <summary>
    /// The full row list given to SetAllVersions. It stays empty when rows go straight into
    /// Sources, which also keeps the version toggle hidden.
    /// </summary>
    private List<MultiSelectItem> _allSources = new();
    private bool _showAllVersions;
    private bool _minorVersionsHiddenByDefault;
    private readonly ObservableCollection<MultiSelectItem> _sources = new();
    private readonly IRelayCommand _submitCmd;
    private readonly IRelayCommand _cancelCmd;
    private bool _success;

    public SelectFromMultipleFilesViewModel(IWindowConfigurationProvider windowConfigurationProvider)
        : base(windowConfigurationProvider)
    {
        _submitCmd = new RelayCommand(Submit);
        _cancelCmd = new RelayCommand(Cancel);
    }

    public ObservableCollection<MultiSelectItem> Sources => _sources;

    public MultiSelectItem? OlderItem
    {
        get => _olderItem;
        private set
        {
            if (SetProperty(ref _olderItem, value))
            {
                OnPropertyChanged(nameof(CanSubmit));
            }
        }
    }

    public MultiSelectItem? NewerItem
    {
        get => _newerItem;
        private set
        {
            if (SetProperty(ref _newerItem, value))
            {
                OnPropertyChanged(nameof(CanSubmit));
            }
        }
    }

    /// <summary>
    /// One chosen side is enough to submit, so the result may hold only an older or only a newer
    /// file.
    /// </summary>
    public bool CanSubmit => OlderItem != null || NewerItem != null;
    public IRelayCommand SubmitCmd => _submitCmd;
    public IRelayCommand CancelCmd => _cancelCmd;
    /// <summary>
    /// Set to true only by Submit; the dialog service reads it after the window closes.
    /// </summary>
    public bool Success { get => _success; set => _success = value; }

    public bool ShowAllVersions
    {
        get => _showAllVersions;
        set
        {
            if (SetProperty(ref _showAllVersions, value))
            {
                ApplyVisibilityFromSnapshot();
            }
        }
    }

    public static string VersionToggleText => "Show minor versions";

    /// <summary>
    /// Shown only when hiding was requested and there is more than one row to filter.
    /// </summary>
    public bool ShouldShowVersionToggle => _minorVersionsHiddenByDefault && _allSources.Count > 1;

    public void SetAllVersions(IList<MultiSelectItem> items, bool hideMinorVersionsByDefault = false)
    {
        _minorVersionsHiddenByDefault = hideMinorVersionsByDefault;
        _allSources = items.ToList();
        // The field is set rather than the property so the setter does not rebuild Sources; the
        // call below rebuilds it once.
        _showAllVersions = !hideMinorVersionsByDefault;
        ApplyVisibilityFromSnapshot();
        OnPropertyChanged(nameof(ShouldShowVersionToggle));
    }

    /// <summary>
    /// Works as a toggle: choosing the current older row clears it, and choosing the current newer
    /// row moves it to older, so one row is never both. Unsupported rows are ignored. Example: with
    /// A older and B newer, SelectOlder(B) leaves B older and no newer.
    /// </summary>
    public void SelectOlder(MultiSelectItem? item)
    {
        if (item == null || !item.CanBeSelected)
        {
            return;
        }

        if (ReferenceEquals(OlderItem, item))
        {
            OlderItem = null;
        }
        else
        {
            if (ReferenceEquals(NewerItem, item))
            {
                NewerItem = null;
            }
            OlderItem = item;
        }

        RefreshSelectionFlags();
    }

    /// <summary>
    /// Mirror of SelectOlder for the newer side; choosing the current older row moves it to newer.
    /// </summary>
    public void SelectNewer(MultiSelectItem? item)
    {
        if (item == null || !item.CanBeSelected)
        {
            return;
        }

        if (ReferenceEquals(NewerItem, item))
        {
            NewerItem = null;
        }
        else
        {
            if (ReferenceEquals(OlderItem, item))
            {
                OlderItem = null;
            }
            NewerItem = item;
        }

        RefreshSelectionFlags();
    }

    /// <summary>
    /// Only visible rows are updated; ApplyVisibilityFromSnapshot clears any hidden choice before
    /// calling this.
    /// </summary>
    private void RefreshSelectionFlags()
    {
        foreach (var item in Sources)
        {
            item.IsOlderSelected = ReferenceEquals(item, OlderItem);
            item.IsNewerSelected = ReferenceEquals(item, NewerItem);
        }
    }

    private void ApplyVisibilityFromSnapshot()
    {
        _sources.Clear();
        if (_showAllVersions || !_minorVersionsHiddenByDefault)
        {
            _allSources.ForEach(a => _sources.Add(a));
        }
        else
        {
            // The first row always stays. Each later row stays only if it is a major version and
            // no kept row has the same ResourcePath. Example with distinct paths: versions 3.1,
            // 3.0, 2.5, 2.0 become 3.1, 3.0, 2.0.
            var filteredSources = new List<MultiSelectItem>();
            if (_allSources.Count > 0)
            {
                filteredSources.Add(_allSources[0]);
                foreach (var item in _allSources.Skip(1))
                {
                    if (IsMajorVersion(item.InputFile) && filteredSources.All(fv => fv.InputFile.ResourcePath != item.InputFile.ResourcePath))
                    {
                        filteredSources.Add(item);
                    }
                }
            }

            filteredSources.ForEach(a => _sources.Add(a));
        }

        // A chosen row that the filter hid is unselected, so the result only holds files the user
        // can see in the list.
        if (OlderItem != null && !_sources.Contains(OlderItem))
        {
            OlderItem = null;
        }

        if (NewerItem != null && !_sources.Contains(NewerItem))
        {
            NewerItem = null;
        }

        RefreshSelectionFlags();
        OnPropertyChanged(nameof(CanSubmit));
    }

    /// <summary>
    /// Files not from SharePoint always count as major. A SharePoint version counts as major only
    /// when it ends in ".0", and a null version counts as minor.
    /// </summary>
    private static bool IsMajorVersion(IInputFile file)
    {
        return file is not SharePointFileDescriptor sp || (sp.Version?.EndsWith(".0", StringComparison.Ordinal) ?? false);
    }

    private void Submit()
    {
        Success = true;
        WeakReferenceMessenger.Default.Send(new CloseSelectFromMultipleFilesWindowMessage());
    }

    private void Cancel()
    {
        WeakReferenceMessenger.Default.Send(new CloseSelectFromMultipleFilesWindowMessage());
    }
}
