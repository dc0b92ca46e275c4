/*
 * Opens the bulk export dialog for a comparison and turns the user's choices into a
 * MultipleFileSavingRequestParams. Show builds an ExportOutputViewModel from the descriptor, the
 * window configuration provider and the injected exporters, then creates and shows the window
 * through the dispatcher wrapper. Afterwards it reads the result back from the view model: the
 * checked file types, the selected exporter id and the compression option, or null when IsSuccess
 * is false.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Lornetec.CompareTool.CompareSelector;
using Lornetec.CompareTool.CustomControls;
using Lornetec.CompareTool.SettingsUi.QuickCompareSettings;
using Lornetec.Dms;
using Lornetec.Utilities.NetFramework.Windows;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.CompareTool.ComparisonDisplay.SavingDialog;

public class BulkExportOutputDialogService
{
    private readonly IWindowConfigurationProvider m_windowConfigurationProvider;
    private readonly IDispatcherWrapper m_dispatcherWrapper;
    private readonly IEnumerable<IOutputExporter> m_exporters;

    public BulkExportOutputDialogService(IWindowConfigurationProvider windowConfigurationProvider,
                                         IDispatcherWrapper dispatcherWrapper,
                                         IEnumerable<IOutputExporter> exporters)
    {
        m_windowConfigurationProvider = windowConfigurationProvider;
        m_dispatcherWrapper = dispatcherWrapper;
        m_exporters = exporters;
    }

    public MultipleFileSavingRequestParams? Show(CompareDescriptor? descriptor,
                                                 string? initialSaveLocation = null,
                                                 IReadOnlyCollection<FileExtension>? redlineOutputExtensions = null)
    {
        var viewModel = new ExportOutputViewModel(descriptor, m_windowConfigurationProvider, m_exporters,
                                                  redlineOutputExtensions);
        m_dispatcherWrapper.Run(() =>
        {
            var window = new ExportOutputDialogWindow { DataContext = viewModel };
            WindowDialogHelper.SetWindowStartupLocation(window, typeof(CompareSelectorWindow));
            // The view model closes the dialog by raising CloseWindowEventHandler. The handler is
            // attached only while ShowDialog runs and is detached afterwards, so the view model
            // keeps no reference to the closed window.
            viewModel.CloseWindowEventHandler += window.CloseWindow;
            window.ShowDialog();
            viewModel.CloseWindowEventHandler -= window.CloseWindow;
        });

        if (viewModel.IsSuccess)
        {
            // The Where/Select query is passed on unevaluated and keeps PanelItems order;
            // unchecked items contribute no file type.
            return new MultipleFileSavingRequestParams(viewModel.PanelItems.Where(f => f.IsChecked)
                                                                .Select(f => f.FileType),
                                                       viewModel.SelectedExporterId,
                                                       viewModel.SelectedCompressionOption);
        }

        return null;
    }
}
