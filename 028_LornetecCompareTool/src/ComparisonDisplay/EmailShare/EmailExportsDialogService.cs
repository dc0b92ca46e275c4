/*
 * Shows a modal export-selection dialog through the dispatcher wrapper and turns the boxes ticked
 * in its view model into an array of export types. Each call builds a new view model and window,
 * links them through the view model's close event, and unlinks them once ShowDialog returns. The
 * tuple is read after Run returns, so it relies on the callback having run by then.
 */
using System.Collections.Generic;

using Lornetec.CompareTool.Configuration;
using Lornetec.CompareTool.CustomControls;
using Lornetec.CompareTool.Viewer;
using Lornetec.Utilities.NetFramework.Windows;

// ReSharper disable once CheckNamespace
namespace Lornetec.CompareTool.ComparisonDisplay.EmailShare;

public class EmailExportsDialogService
{
    private readonly IDispatcherWrapper dispatcherWrapper;
    private readonly IWindowConfigurationProvider windowConfigurationProvider;

    public EmailExportsDialogService(IDispatcherWrapper dispatcherWrapper, IWindowConfigurationProvider windowConfigurationProvider)
    {
        this.dispatcherWrapper = dispatcherWrapper;
        this.windowConfigurationProvider = windowConfigurationProvider;
    }

    public (bool? IsAccepted, ViewerPrintExportType[] ViewerPrintExportTypes) ShowDefault(bool isDms = false)
    {
        // This stays null unless the dialog is accepted, so a cancelled dialog yields (null, empty
        // array), never false.
        bool? isAccepted = null;
        var result = new List<ViewerPrintExportType>();

        dispatcherWrapper.Run(() =>
        {
            var viewModel = new ExportSelectionViewModel(windowConfigurationProvider, isDms);
            var dialog = new ExportSelectionWindow
            {
                DataContext = viewModel
            };

            viewModel.CloseWindowEventHandler += dialog.CloseWindow;
            dialog.ShowDialog();

            // The types are added in a fixed order: Left, Right, Combined, SingleDoc. For example,
            // ticking the left box and the side-by-side box gives [Left, Combined].
            if (viewModel.IsAccepted)
            {
                if (viewModel.IsHighlightedLeftChecked)
                {
                    result.Add(ViewerPrintExportType.Left);
                }
                if (viewModel.IsHighlightedRightChecked)
                {
                    result.Add(ViewerPrintExportType.Right);
                }
                if (viewModel.IsSbsChecked)
                {
                    result.Add(ViewerPrintExportType.Combined);
                }
                if (viewModel.IsSingleDocChecked)
                {
                    result.Add(ViewerPrintExportType.SingleDoc);
                }
                isAccepted = viewModel.IsAccepted;
            }
            // Removing the handler once the dialog has closed means the view model's event no
            // longer holds a delegate to the window.
            viewModel.CloseWindowEventHandler -= dialog.CloseWindow;
        });
        return (isAccepted, result.ToArray());
    }
}
