/*
 * Builds the dialog shown when a comparison result is ready, where the user can open, save, or
 * pick one of several extra export destinations. The factory filters the injected exporters and
 * wraps each one in a view model whose action runs that export and, if it succeeds, calls a
 * completion callback on the dispatcher. The dialog view model passes its own Close as that
 * callback, so Open, Save and a successful extra export all end the same way. Close sends an empty
 * message through the default weak-reference messenger, and the window registers for that message
 * type in its constructor and closes itself when it arrives.
 */
using System;
using System.Linq;
using CommunityToolkit.Mvvm.Messaging;
using Lornetec.CompareRunner;
using Lornetec.CompareTool.Configuration;
using Lornetec.CompareTool.CustomControls;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.WPF;

namespace Lornetec.CompareTool.CompareSelector.DirectExportDialog
{
    public class AdditionalSaveOptionViewModelFactory
    {
        private static readonly log4net.ILog Log =
            log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private readonly Configuration.IDesktopSettingsProvider _desktopSettingsProvider;

        private readonly System.Collections.Generic.IEnumerable<Dms.IOutputExporter> _outputExporters;
        private readonly Utilities.NetFramework.Windows.IDialogService _dialogService;
        private readonly Utilities.NetFramework.Windows.IDispatcherWrapper _dispatcherWrapper;
        private readonly Exporters.OutputExporterResultHandler _outputExporterResultHandler;
        private readonly PreprocessedComparisonContext _preprocessedComparisonContext;

        public AdditionalSaveOptionViewModelFactory(
            Configuration.IDesktopSettingsProvider desktopSettingsProvider,
            System.Collections.Generic.IEnumerable<Dms.IOutputExporter> outputExporters,
            Utilities.NetFramework.Windows.IDialogService dialogService,
            Utilities.NetFramework.Windows.IDispatcherWrapper dispatcherWrapper,
            Exporters.OutputExporterResultHandler outputExporterResultHandler,
            PreprocessedComparisonContext preprocessedComparisonContext)
        {
            _desktopSettingsProvider = desktopSettingsProvider;
            _outputExporters = outputExporters;
            _dialogService = dialogService;
            _dispatcherWrapper = dispatcherWrapper;
            _outputExporterResultHandler = outputExporterResultHandler;
            _preprocessedComparisonContext = preprocessedComparisonContext;
        }

        /// <summary>
        /// The LINQ query is deferred, so the filters and view model creation run when the sequence
        /// is enumerated, which DirectExportDialogViewModel does once when it copies the result
        /// into its collection.
        /// </summary>
        public System.Collections.Generic.IEnumerable<AdditionalSaveOptionViewModel> GetAdditionalSaveOptions(
            Utilities.NetStandard.Files.FilePath filePath,
            Utilities.NetStandard.Files.FileName filename,
            System.Action onCompletion)
        {
            // An exporter must pass both filters: it must not be one of the three excluded IDs,
            // and it must be enabled for the comparison-result action source in the desktop
            // settings.
            return _outputExporters
                .Where(a => !a.Id.IsAnyOf(
                    Dms.ExporterId.Email,
                    Dms.ExporterId.CompareLog,
                    Dms.ExporterId.ChangeList))
                .Where(exporter => _desktopSettingsProvider.IsActionEnabled(exporter.Id, Dms.ActionSource.ComparisonResult))
                .Select(exporter => CreateAdditionalSaveOptionViewModel(exporter, filePath, filename, onCompletion));
        }

        private AdditionalSaveOptionViewModel CreateAdditionalSaveOptionViewModel(
            Dms.IOutputExporter outputExporter,
            Utilities.NetStandard.Files.FilePath filePath,
            Utilities.NetStandard.Files.FileName filename,
            System.Action onCompletion)
        {
            // The lambda captures the exporter, path, name and callback, so the export runs only
            // when the option's action is invoked, not when the view model is created.
            return new AdditionalSaveOptionViewModel(
            () =>
            {
                if (Export(outputExporter, filePath, filename))
                {
                    // The callback is dispatched only when Export returns true, so a failed,
                    // null-success or thrown export leaves the dialog open.
                    _dispatcherWrapper.Run(onCompletion);
                }
            }, outputExporter.Label);
        }

        private bool Export(
            Dms.IOutputExporter outputExporter,
            Utilities.NetStandard.Files.FilePath filePath,
            Utilities.NetStandard.Files.FileName filename)
        {
            try
            {
                // The single target is passed through EnsureFileNames with this exporter's path
                // length limit, and ToArray materializes the result before it is handed to the
                // exporter.
                var exportTargets = Exporters.ExporterHelper.EnsureFileNames(
                    new[] {new Utilities.NetStandard.Files.ExportTarget(filePath, filename)},
                    outputExporter.FilePathMaxCharacterLimit).ToArray();

                // The options carry the initial directory policy from settings and the left and
                // right inputs of the shared preprocessed comparison as a tuple, and the third
                // argument is left null.
                var exporterOptions = new Dms.ExporterOptions(
                    _desktopSettingsProvider.ExportInitialDirectoryPolicy,
                    (
                        _preprocessedComparisonContext.LeftInput,
                        _preprocessedComparisonContext.RightInput
                    ),
                    null);

                var result = outputExporter.Export(exportTargets, exporterOptions);
                // Every returned result goes to the result handler, whether it succeeded or not,
                // before its success flag is read.
                _outputExporterResultHandler.HandleResult(result);
                // Success is nullable, and null counts as failure here.
                return result.Success ?? false;
            } catch (Exception ex)
            {
                // Any exception is logged and shown in an error dialog, and control then reaches
                // the final return false, so the completion callback is not run.
                Log.Error(ex);
                _dialogService.Error("Unknown error occurred while trying to upload the file.");
            }

            return false;
        }
    }


    /// <summary>
    /// Carries no data and acts only as a close signal from the view model to the window through
    /// the messenger.
    /// </summary>
    class DirectExportDialogMessage
    {
    }

    public class DirectExportDialogViewModel : LornetecViewModelBase
    {
        private readonly bool _isNotShowAgainSectionVisible;
        private readonly System.Collections.ObjectModel.ObservableCollection<AdditionalSaveOptionViewModel>
            _additionalSaveOptions;

        private bool _doNotShowAgain;
        private RedlineTrackChangesBehaviour _selectedAction;

        public DirectExportDialogViewModel(IWindowConfigurationProvider windowConfigurationProvider,
            AdditionalSaveOptionViewModelFactory additionalSaveOptionViewModelFactory,
            Utilities.NetStandard.Files.FilePath filePath,
            Utilities.NetStandard.Files.FileName fileName,
            bool isNotShowAgainSectionVisible = true)
            : base(windowConfigurationProvider)
        {
            _isNotShowAgainSectionVisible = isNotShowAgainSectionVisible;
            // Close is passed as the completion callback, so a successful extra export closes the
            // dialog the same way Open and Save do.
            var viewModels = additionalSaveOptionViewModelFactory.GetAdditionalSaveOptions(
                filePath,
                fileName,
                Close);
            // Copying into the ObservableCollection enumerates the factory's deferred query once,
            // so the exporter view models are created here.
            _additionalSaveOptions = new(viewModels);
        }

        public bool IsNotShowAgainSectionVisible => _isNotShowAgainSectionVisible;

        public string MsgText => "Your comparison is ready.\r\nWould you like to save or open the output?";

        public string NotShowAgainMsg => "Remember my choice";

        /// <summary>
        /// The choice is stored before Close is called, so SelectedAction already holds it when the
        /// window receives the close message.
        /// </summary>
        public SafeCommand OpenCommand => new(_ =>
        {
            SelectedAction = RedlineTrackChangesBehaviour.Open;
            Close();
        }, _ => true);

        public SafeCommand SaveCommand => new(_ =>
        {
            SelectedAction = RedlineTrackChangesBehaviour.Save;
            Close();
        }, _ => true);

        /// <summary>
        /// True when at least one exporter passed the factory's filters.
        /// </summary>
        public bool AdditionalSaveOptionsVisible => AdditionalSaveOptions.Any();

        public System.Collections.ObjectModel.ObservableCollection<AdditionalSaveOptionViewModel> AdditionalSaveOptions
            => _additionalSaveOptions;

        public bool DoNotShowAgain
        {
            get => _doNotShowAgain;
            set => SetProperty(ref _doNotShowAgain, value);
        }


        public RedlineTrackChangesBehaviour SelectedAction
        {
            get => _selectedAction;
            set => _selectedAction = value;
        }

        /// <summary>
        /// The view model holds no reference to the window, and every recipient registered for this
        /// message type on the default messenger receives the signal.
        /// </summary>
        private void Close()
        {
            WeakReferenceMessenger.Default.Send(new DirectExportDialogMessage());
        }
    }

    public partial class DirectExportDialogWindow : LornetecWindowBase
    {
        public DirectExportDialogWindow()
        {
            InitializeComponent();

            // The window itself is the recipient, and the weak-reference messenger holds it only
            // weakly, so this registration alone does not keep a closed window alive.
            WeakReferenceMessenger.Default.Register<DirectExportDialogMessage>(this,
                (_, m) => Close());
        }

        public void CloseWindow(object sender, EventArgs e)
        {
            Close();
        }

        private void MainButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Toggles the popup, so a second click on the main button closes it again.
            ButtonsPopup.IsOpen = !ButtonsPopup.IsOpen;
        }
    }
}
