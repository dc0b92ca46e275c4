/*
 * Shows each output exporter that the licence enables for desktop use as a button, and runs the
 * chosen one against a single export target. Init builds the buttons. Each button calls Export,
 * which passes the comparison's left and right inputs and the export-directory policy to the
 * exporter and hands the result to the result handler. The window closes through a messenger
 * message, but only after a successful export. Exceptions are logged and shown as an error dialog,
 * and the window stays open.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

using CommunityToolkit.Mvvm.Messaging;

using Lornetec.CompareTool.Activation;
using Lornetec.CompareTool.CompareSelector.DirectExportDialog;
using Lornetec.CompareTool.Configuration;
using Lornetec.CompareTool.CustomControls;
using Lornetec.CompareTool.Exporters;
using Lornetec.Utilities.NetFramework.Windows;
using Lornetec.Utilities.NetStandard.Files;
using Lornetec.WPF;

using log4net;

// ReSharper disable once CheckNamespace
namespace Lornetec.CompareTool.ComparisonDisplay.SaveFileFromViewerDialog;

public class SaveFileFromViewerViewModel : LornetecViewModelBase
{
    private static readonly ILog logger = LogManager.GetLogger(typeof(SaveFileFromViewerViewModel));
    private readonly IEnumerable<Dms.IOutputExporter> outputExporters;
    private readonly IDesktopSettingsProvider desktopSettingsProvider;
    /// <summary>
    /// The factory is called on every GetAllButtons, so each Init sees the licences current at that
    /// moment.
    /// </summary>
    private readonly Func<LicensedFeatures> licensedFeatures;
    private readonly IDialogService dialogService;
    private readonly IDispatcherWrapper dispatcherWrapper;
    private readonly OutputExporterResultHandler outputExporterResultHandler;
    private readonly PreprocessedComparisonContext preprocessedComparisonContext;

    public SaveFileFromViewerViewModel(IWindowConfigurationProvider windowConfigurationProvider,
        IEnumerable<Dms.IOutputExporter> uploaders,
        IDesktopSettingsProvider desktopSettingsProvider,
        Func<LicensedFeatures> licensedFeatures,
        IDialogService dialogService,
        IDispatcherWrapper dispatcherWrapper,
        OutputExporterResultHandler outputExporterResultHandler,
        PreprocessedComparisonContext preprocessedComparisonContext)
        : base(windowConfigurationProvider)
    {
        outputExporters = uploaders;
        this.desktopSettingsProvider = desktopSettingsProvider;
        this.licensedFeatures = licensedFeatures;
        this.dialogService = dialogService;
        this.dispatcherWrapper = dispatcherWrapper;
        this.outputExporterResultHandler = outputExporterResultHandler;
        this.preprocessedComparisonContext = preprocessedComparisonContext;
    }

    public void Init(ExportTarget exportTarget)
    {
        SectionViewModels = new ObservableCollection<AdditionalSaveOptionViewModel>(GetAllButtons(exportTarget));
    }

    public ObservableCollection<AdditionalSaveOptionViewModel> SectionViewModels { get; set; }
    public ICommand CancelCmd
    {
        get
        {
            // A new command is created on each read, and it can always execute.
            return new SafeCommand(_ => Close(), _ => true);
        }
    }
    private void Close()
    {
        dispatcherWrapper.Run(() =>
        {
            // The window is closed by message rather than by a reference to it.
            // SaveFileFromViewerWindow registers for this message in its constructor.
            WeakReferenceMessenger.Default.Send(new CloseSaveFileFromViewerWindowMessage());
        });
    }

    private List<AdditionalSaveOptionViewModel> GetAllButtons(ExportTarget exportTarget)
    {
        var licenses = licensedFeatures();
        var prohibitedUploaders = new[]
        {
            //I want to export quickly and choose a destination.
            //I am unable to choose anywhere to Quick Save.
            Dms.ExporterId.QuickSave,
        };
        // An exporter is kept only if it is enabled for Desktop and is not prohibited, in the
        // injected order. For example, an enabled exporter A, an enabled QuickSave and a disabled
        // exporter B yield a single button for A.
        return outputExporters
            .Where(uploader => licenses.IsActionEnabled(uploader.Id, Dms.ActionSource.Desktop) &&
                               prohibitedUploaders.All(t => t != uploader.Id))
            .Select(u => GetSaveOption(u, exportTarget)).ToList();
    }

    private AdditionalSaveOptionViewModel GetSaveOption(Dms.IOutputExporter outputExporter, ExportTarget exportTarget)
    {
        var exportAction = () =>
        {
            // A failed or thrown export leaves the window open, so the user can pick another
            // exporter.
            if (Export(outputExporter, exportTarget))
            {
                Close();
            }
        };

        return new AdditionalSaveOptionViewModel(exportAction, outputExporter.Label);
    }

    private bool Export(Dms.IOutputExporter outputExporter, ExportTarget exportTarget)
    {
        try
        {
            var saveOptions = new Dms.ExporterOptions(
                desktopSettingsProvider.ExportInitialDirectoryPolicy,
                (preprocessedComparisonContext.LeftInput, preprocessedComparisonContext.RightInput),
                null
            );
            var result = outputExporter.Export([exportTarget], saveOptions);

            outputExporterResultHandler.HandleResult(result);

            // A null Success counts as failure: the button returns false and the window stays
            // open.
            return result.Success ?? false;
        }
        catch (Exception ex)
        {
            logger.Error(ex);
            // This is reached only when the exporter or the result handler throws, and the method
            // then falls through to return false.
            dialogService.Error(Culture.Messages.Error_Upload_Unknown);
        }
        return false;
    }
}
