namespace Lornetec.CompareTool.Exporters.AllTabs;

using System;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.Input;
using Lornetec.CompareTool.ComparisonDisplay.SavingDialog;
using Lornetec.CompareTool.CompareSelector;
using Lornetec.CompareTool.SettingsUi.QuickCompareSettings;
using Lornetec.CompareTool.CustomControls;
using Lornetec.CompareRunner;
using Lornetec.Culture;
using Lornetec.Dms;

/// <summary>
/// One comparison group as shown in the Export all tabs dialog.
/// </summary>
public sealed class ExportAllTabsGroupViewModel
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ExportAllTabsGroupViewModel"/> class.
    /// </summary>
    /// <param name="group">The group to wrap. Must not be <see langword="null"/>.</param>
    public ExportAllTabsGroupViewModel(AllTabsExportGroup group)
    {
        ArgumentNullException.ThrowIfNull(group);

        // Output is kept raw for the file-type lookup below, while Header is only its display
        // label.
        Output = group.Output;
        Header = ComparisonOutputCatalog.Label(group.Output);
        // One tab view-model per candidate, so each tab carries its own IsChecked state within
        // this group.
        Tabs = group.Tabs.Select(t => new ExportAllTabsTabViewModel(t)).ToList();
        // The exporter id is Undefined because only the output kind and the group's redline
        // extensions decide which file types are offered. The XAML binds Files[0] to Files[6] by
        // position, so this list must keep that order and hold at least seven entries.
        Files = QuickCompareHelper.GetOutputFilesFromDescriptor(
            new CompareDescriptor(group.Output, ExporterId.None),
            group.RedlineExtensions);
    }

    /// <summary>Gets the shared comparison output.</summary>
    public ComparisonOutput Output { get; }

    /// <summary>Gets the group header.</summary>
    public string Header { get; }

    /// <summary>Gets the selectable tabs in library order.</summary>
    public IReadOnlyList<ExportAllTabsTabViewModel> Tabs { get; }

    /// <summary>Gets the per-group file-type checkboxes.</summary>
    public IList<QuickCompareOutputFiles> Files { get; }

    /// <summary>Gets the checked file types in stable order.</summary>
    public IReadOnlyList<CompareFileType> CheckedFileTypes =>
        Files.Where(f => f.IsChecked).Select(f => f.FileType).ToList();

    /// <summary>Gets the checked tab candidates.</summary>
    public IReadOnlyList<TabExportCandidate> CheckedTabs =>
        Tabs.Where(t => t.IsChecked).Select(t => t.Candidate).ToList();
}
