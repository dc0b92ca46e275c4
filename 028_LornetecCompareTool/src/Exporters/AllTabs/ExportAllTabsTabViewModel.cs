namespace Lornetec.CompareTool.Exporters.AllTabs;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

/// <summary>
/// One selectable tab in the Export all tabs dialog.
/// </summary>
public sealed class ExportAllTabsTabViewModel : ObservableObject
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ExportAllTabsTabViewModel"/> class.
    /// </summary>
    /// <param name="candidate">The underlying candidate.</param>
    public ExportAllTabsTabViewModel(TabExportCandidate candidate)
    {
        // Every tab starts checked, so by default the whole group is exported.
        Candidate = candidate;
        ClickedCmd = new RelayCommand(ReverseValue);
    }

    /// <summary>Gets the underlying tab candidate.</summary>
    public TabExportCandidate Candidate { get; }

    /// <summary>Gets the tab title.</summary>
    public string Title => Candidate.Title;

    /// <summary>Gets a value indicating whether the tab is selected.</summary>
    public bool IsChecked
    {
        get;
        set => SetProperty(ref field, value);
    } = true;

    /// <summary>Gets the command that toggles <see cref="IsChecked"/>.</summary>
    public IRelayCommand ClickedCmd { get; }

    private void ReverseValue() => IsChecked = !IsChecked;
}
