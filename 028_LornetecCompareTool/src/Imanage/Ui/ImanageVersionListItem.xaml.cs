using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Lornetec.CompareTool.Imanage.Ui;

/// <summary>
/// One selectable version row; the selector view model drives IsChecked and IsEnabled.
/// </summary>
public class ImanageVersionListItem : ObservableRecipient
{
    public required int Version { get; [ExcludeFromCodeCoverage] init; }
    /// <summary>
    /// Shown label, for example "Version 3".
    /// </summary>
    public string DisplayName => $"Version {Version}";

    private bool _isChecked;
    /// <summary>
    /// Starts enabled; only multiple-selection mode disables unchecked rows.
    /// </summary>
    private bool _isEnabled = true;

    /// <summary>
    /// Whether to show checkbox as enabled and selected
    /// </summary>
    public bool IsChecked
    {
        get => _isChecked;
        set => SetProperty(ref _isChecked, value);
    }

    /// <summary>
    /// Whether to allow user to interact with list entry
    /// </summary>
    public bool IsEnabled
    {
        get => _isEnabled;
        set => SetProperty(ref _isEnabled, value);
    }
}
