using System;
using System.Collections.Generic;
using System.Linq;

using CommunityToolkit.Mvvm.Input;

using Lornetec.CompareTool.CustomControls;
using Lornetec.CompareTool.SettingsUi.QuickCompareSettings;
using Lornetec.Dms;
using Lornetec.Utilities.NetStandard.Files;

// ReSharper disable once CheckNamespace
namespace Lornetec.CompareTool.ComparisonDisplay.SavingDialog;

public class ExportOutputViewModel : LornetecViewModelBase
{
    private string saveLocation;
    private CompressionOptions selectedCompressionOption;
    private IOutputExporter selectedExporter;
    private IEnumerable<IOutputExporter> exportersList;
    private bool isSuccess;
    private IList<QuickCompareOutputFiles> panelCollapsedItems;
    public EventHandler CloseWindowEventHandler;

    public ExportOutputViewModel(CompareDescriptor descriptor,
        IWindowConfigurationProvider windowConfigurationProvider,
        IEnumerable<IOutputExporter> exporters,
        IReadOnlyCollection<FileExtension> redlineOutputExtensions = null)
        : base(windowConfigurationProvider)
    {
        // Each new dialog starts on separate files rather than any other bundling option.
        selectedCompressionOption = CompressionOptions.Files;

        // The "Redline" output exporter is not supposed to be exposed to the customer.
        // While other exporters can be swapped freely, Redline output needs an extra set of arguments.
        // The Redline PDF filename will depend on the final output filename, which is chosen in the UI.
        // In addition, the Redline output itself is not in a selectable list of *exportable* outputs.
        // It computed just before saving.
        // In other words, "SelectedExport" parameter would never be a valid value for Redline.
        // Hence, there is no point in including Redline in the list of exporters.
        ExportersList = exporters
            .Where(e => e.SupportsMultiple && e.Id != ExporterId.Redline)
            .OrderBy(e => e.Id);
        // First throws if no exporter supports multiple outputs, so at least one non-Redline
        // exporter with SupportsMultiple must be supplied.
        SelectedExporter = ExportersList.First();
        PanelItems = QuickCompareHelper.GetOutputFilesFromDescriptor(descriptor, redlineOutputExtensions);
    }

    public IEnumerable<IOutputExporter> ExportersList
    {
        get => exportersList;
        private set => SetProperty(ref exportersList, value);
    }
    /// <summary>
    /// Only Browse sets this; closing through Cancel leaves it false, which is how callers tell an
    /// accepted dialog from a cancelled one.
    /// </summary>
    public bool IsSuccess
    {
        get => isSuccess;
        private set => isSuccess = value;
    }

    /// <summary>
    /// A new command instance is built on every read, which is why raising a change for BrowseCmd
    /// makes bindings pick up a fresh command.
    /// </summary>
    public IRelayCommand BrowseCmd => new RelayCommand(Browse);

    public IList<QuickCompareOutputFiles> PanelItems
    {
        get => panelCollapsedItems;
        set => panelCollapsedItems = value;
    }

    public CompressionOptions SelectedCompressionOption
    {
        get => selectedCompressionOption;
        set
        {
            if (value == selectedCompressionOption)
                return;
            selectedCompressionOption = value;
            OnPropertyChanged(nameof(SelectedCompressionOption));
        }
    }

    public string SaveLocation
    {
        get => saveLocation;
        set
        {
            if (value == saveLocation) return;
            saveLocation = value;
            OnPropertyChanged(nameof(SaveLocation));
            // Notifies the browse command binding as well, so anything bound to it re-evaluates
            // once a location is set.
            OnPropertyChanged(nameof(BrowseCmd));
        }
    }

    public RelayCommand CancelCommand => new RelayCommand(Cancel);

    /// <summary>
    /// Throws if SelectedExporter has been set to null.
    /// </summary>
    public ExporterId SelectedExporterId => SelectedExporter.Id;

    public IOutputExporter SelectedExporter
    {
        get => selectedExporter;
        set => SetProperty(ref selectedExporter, value);
    }

    private void Cancel()
    {
        Close();
    }

    private void Close()
    {
        CloseWindowEventHandler?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Browse does not open a picker here; it marks the dialog accepted and closes it, leaving
    /// folder selection to the caller.
    /// </summary>
    private void Browse()
    {
        IsSuccess = true;
        Close();
    }
}
