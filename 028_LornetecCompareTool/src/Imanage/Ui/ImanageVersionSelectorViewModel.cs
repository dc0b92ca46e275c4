/*
 * Tracks which versions are checked and enforces how many: exactly one in single mode, exactly two
 * in multiple mode. Each item added to Versions gets a PropertyChanged handler. In multiple mode
 * every IsChecked change disables unchecked items once two are checked, and any item change
 * re-raises CanSubmit. Switching to single mode unchecks the last of two checked items and
 * re-enables every item. Dispose detaches the handlers.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using Lornetec.Utilities.NetStandard.Diagnostics;

namespace Lornetec.CompareTool.Imanage.Ui;

public sealed class ImanageVersionSelectorViewModel : ObservableRecipient, IDisposable
{
    public ObservableCollection<ImanageVersionListItem> Versions { get; } = new();

    public bool CanSubmit
    {
        get
        {
            int selectedVersionsCount = Versions.Count(version => version.IsChecked);

            // Example: with three versions and two checked, this is true in Multiple mode and
            // false in Single mode.
            return SelectionMode switch
            {
                SelectionMode.Single => selectedVersionsCount == 1,
                SelectionMode.Multiple => selectedVersionsCount == 2,
                _ => false,
            };
        }
    }

    public bool HasAtLeastTwoVersions => Versions.Count >= 2;

    public ImanageVersionSelectorViewModel()
    {
        Versions.CollectionChanged += OnCollectionChanged;
    }

    public SelectionMode SelectionMode => ModeIsSingleSelection ? SelectionMode.Single : SelectionMode.Multiple;

    public bool ModeIsSingleSelection
    {
        get;
        set
        {
            // The steps below run even when the value is unchanged, because SetProperty's result
            // is ignored.
            SetProperty(ref field, value);

            if (value)
            {
                ResetSelectedToSingle();
            }

            OnPropertyChanged(nameof(SelectionMode));
            OnPropertyChanged(nameof(CanSubmit));
        }
    } = false;

    private void Validate()
    {
        Assert.That(Versions.Count(version => version.IsChecked) <= 2, "cannot select more than two versions");
    }

    /// <summary>
    /// Guards against re-entry, because changing IsChecked or IsEnabled below fires
    /// OnVersionPropertyChanged, which would otherwise call back into these methods mid-update.
    /// </summary>
    private bool _isUpdating;

    private void ResetSelectedToSingle()
    {
        if (_isUpdating)
        {
            return;
        }

        Validate();

        _isUpdating = true;

        if (Versions.Count(version => version.IsChecked) == 2)
        {
            // SelectionMode is already Single here, because the field was set before this call, so
            // unchecking triggers no multiple-mode update.
            Versions.Last(v => v.IsChecked).IsChecked = false;
        }

        foreach (ImanageVersionListItem version in Versions.Where(version => version.IsEnabled is false))
        {
            version.IsEnabled = true;
        }

        _isUpdating = false;
    }

    private void UpdateVersionsStateToMultipleMode()
    {
        if (_isUpdating)
        {
            return;
        }

        Validate();

        // Once two items are checked, unchecked ones are disabled so that a third cannot be
        // picked; below two, they are enabled again.
        bool enableCheckbox = Versions.Count(version => version.IsChecked) < 2;

        _isUpdating = true;

        foreach (ImanageVersionListItem version in Versions.Where(version => version.IsChecked is false))
        {
            version.IsEnabled = enableCheckbox;
        }

        _isUpdating = false;
    }

    private void OnCollectionChanged(object? sender, NotifyCollectionChangedEventArgs args)
    {
        // Only added items need a handler, and removals or resets carry no new items.
        if (args.NewItems is null)
        {
            return;
        }

        foreach (ImanageVersionListItem version in args.NewItems.Cast<ImanageVersionListItem>())
        {
            version.PropertyChanged += OnVersionPropertyChanged;
        }
    }

    private void OnVersionPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs args)
    {
        if (SelectionMode is SelectionMode.Multiple && args.PropertyName == nameof(ImanageVersionListItem.IsChecked))
        {
            UpdateVersionsStateToMultipleMode();
        }

        OnPropertyChanged(nameof(CanSubmit));
    }

    public void Dispose()
    {
        foreach (ImanageVersionListItem version in Versions)
        {
            version.PropertyChanged -= OnVersionPropertyChanged;
        }

        Versions.CollectionChanged -= OnCollectionChanged;
    }
}
