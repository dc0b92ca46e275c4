namespace Lornetec.CompareTool.Exporters.AllTabs;

using System;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.Input;
using Lornetec.CompareTool.ComparisonDisplay.SavingDialog;
using Lornetec.CompareTool.CustomControls;
using Lornetec.CompareTool.SettingsUi.QuickCompareSettings;
using Lornetec.Culture;
using Lornetec.Dms;

/// <summary>
/// One non-exportable tab shown under the Excluded block.
/// </summary>
/// <param name="Title">The tab title.</param>
/// <param name="Reason">The localized reason.</param>
public sealed record ExportAllTabsExclusionViewModel(string Title, string Reason);

/// <summary>
/// Backing view-model for the Export all tabs dialog.
/// </summary>
public sealed class ExportAllTabsViewModel : LornetecViewModelBase
{
    private readonly IReadOnlyList<IOutputExporter> _exporters;

    /// <summary>
    /// Initializes a new instance of the <see cref="ExportAllTabsViewModel"/> class.
    /// </summary>
    /// <param name="candidates">All open tabs with an export verdict.</param>
    /// <param name="windowConfigurationProvider">Window positioning provider.</param>
    /// <param name="exporters">The available exporters.</param>
    public ExportAllTabsViewModel(
        IReadOnlyList<TabExportCandidate> candidates,
        IWindowConfigurationProvider windowConfigurationProvider,
        IEnumerable<IOutputExporter> exporters)
        : base(windowConfigurationProvider)
    {
        ArgumentNullException.ThrowIfNull(candidates);
        ArgumentNullException.ThrowIfNull(exporters);

        // Only exporters that handle multiple outputs are offered, and AsciiDiffReport is always
        // left out. Ordering by Id keeps the combo box order stable.
        _exporters = exporters
            .Where(e => e.SupportsMultiple && e.Id != ExporterId.AsciiDiffReport)
            .OrderBy(e => e.Id)
            .ToList();

        // Index 0 throws when no exporter passes the filter, so the constructor needs at least one
        // multi-output exporter.
        SelectedExporter = ExportersList[0];
        Groups = AllTabsExportCandidates.GroupExportable(candidates)
            .Select(g => new ExportAllTabsGroupViewModel(g))
            .ToList();

        // Excluded keeps the candidates' own order, and every non-exportable tab gets exactly one
        // line with its reason.
        Excluded = candidates
            .Where(c => !c.IsExportable)
            .Select(c => new ExportAllTabsExclusionViewModel(c.Title, Describe(c.Exclusion)))
            .ToList();

        // File-type checkboxes report changes through the messenger rather than through this
        // object. Without this registration the Export button would stay stale when only a file
        // type is toggled. The weak messenger lets the dialog be collected without unregistering.
        CommunityToolkit.Mvvm.Messaging.IMessengerExtensions.Register<ExportAllTabsViewModel, QuickCompareOutputFilesChangedMessage>(
            CommunityToolkit.Mvvm.Messaging.WeakReferenceMessenger.Default,
            this,
            static (r, _) => r.OnPropertyChanged(nameof(CanExport)));

        // Toggling a tab can change whether any selection remains, so CanExport is re-raised.
        // These handlers live as long as the tab view-models do.
        foreach (var tab in Groups.SelectMany(g => g.Tabs))
        {
            tab.PropertyChanged += (_, _) => OnPropertyChanged(nameof(CanExport));
        }
    }

    /// <summary>Raised when the dialog should close.</summary>
    public event EventHandler CloseWindowEventHandler;

    /// <summary>Gets the exporters that support multi-output.</summary>
    public IReadOnlyList<IOutputExporter> ExportersList => _exporters;

    /// <summary>Gets the comparison groups in library order.</summary>
    public IReadOnlyList<ExportAllTabsGroupViewModel> Groups { get; }

    /// <summary>Gets the non-exportable tabs in library order.</summary>
    public IReadOnlyList<ExportAllTabsExclusionViewModel> Excluded { get; }

    /// <summary>Gets a value indicating whether any tab was excluded.</summary>
    public bool HasExclusions => Excluded.Count > 0;

    /// <summary>Gets a value indicating whether Export may proceed.</summary>
    public bool CanExport => BuildSelections(Groups).Count > 0;

    /// <summary>Gets a value indicating whether the dialog completed successfully.</summary>
    public bool IsSuccess { get; private set; }

    /// <summary>Gets or sets the selected exporter.</summary>
    public IOutputExporter SelectedExporter
    {
        get;
        set => SetProperty(ref field, value);
    }

    /// <summary>Gets or sets the selected compression option.</summary>
    public CompressionOptions SelectedCompressionOption
    {
        get;
        set => SetProperty(ref field, value);
    } = CompressionOptions.Files;

    /// <summary>Gets the dialog result or <see langword="null"/> when cancelled.</summary>
    public AllTabsExportRequest Result
    {
        get
        {
            // Cancel and window close leave IsSuccess false, so both give null.
            if (!IsSuccess)
            {
                return null;
            }

            // Selections are rebuilt from the current checkboxes. An empty set also gives null, so
            // a request is never returned with nothing to export.
            var selections = BuildSelections(Groups);
            return selections.Count == 0
                ? null
                : new AllTabsExportRequest(selections, SelectedExporter.Id, SelectedCompressionOption);
        }
    }

    /// <summary>Gets the command that export the dialog.</summary>
    public IRelayCommand ExportCommand => new RelayCommand(Export);

    /// <summary>Gets the command that cancel the dialog.</summary>
    public IRelayCommand CancelCommand => new RelayCommand(Close);

    /// <summary>Assembles the final selection from the checked items in each group.</summary>
    public static IReadOnlyList<AllTabsExportSelection> BuildSelections(IEnumerable<ExportAllTabsGroupViewModel> groups)
    {
        // A group with no checked file types adds nothing, even when its tabs are checked. A group
        // with types adds one selection per checked tab, each sharing that group's type list.
        // Example: 3 checked tabs and 2 types give 3 selections.
        ArgumentNullException.ThrowIfNull(groups);
        return groups.SelectMany(g =>
            {
                var types = g.CheckedFileTypes;
                return types.Count == 0
                    ? Enumerable.Empty<AllTabsExportSelection>()
                    : g.CheckedTabs.Select(t => new AllTabsExportSelection(t, types));
            })
            .ToList();
    }

    /// <summary>
    /// Any exclusion value not matched here, including new ones, shows the "not a comparison" text.
    /// </summary>
    private static string Describe(TabExportExclusion reason) =>
        reason switch
        {
            TabExportExclusion.StillComparing => Shared.ExportAllTabs_Excluded_StillComparing,
            TabExportExclusion.UnsupportedOutput => Shared.ExportAllTabs_Excluded_UnsupportedOutput,
            _ => Shared.ExportAllTabs_Excluded_NotAComparison,
        };

    private void Export()
    {
        // IsSuccess must be set before closing, because the caller reads Result after the close
        // event.
        IsSuccess = true;
        Close();
    }

    private void Close() => CloseWindowEventHandler?.Invoke(this, EventArgs.Empty);
}
