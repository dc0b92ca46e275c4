using CommunityToolkit.Mvvm.Input;
using Lornetec.CompareRunner;
using Lornetec.CompareRunner.Messages;
using Lornetec.CompareRunner.PDFCompare;
using Lornetec.CompareTool.Configuration;
using Lornetec.CompareTool.SettingsUi.TroubleshootingSettings;
using Lornetec.Culture;
using Lornetec.ExceptionHandling;
using Lornetec.Utilities.NetFramework.Windows;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;
using Lornetec.Ioc;
using log4net;
using System;
using System.Reflection;
using System.Windows.Input;

namespace Lornetec.CompareTool.CustomControls.Dialog
{
    public class ComparisionErrorDialogViewModel : LornetecViewModelBase
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public System.EventHandler CloseWindowEventHandler;
        private string _title;
        private string _subtitle;
        private string _content;
        private string _supportArticleRecommendationText;
        private string _supportUrlText;
        private string _cancelBtnText;
        private bool _exportLogsBtnVisibility;
        private readonly IDialogService _dialogService;
        private readonly LogsExporter _logsExporter;
        private readonly IDesktopSettingsProvider _desktopSettingsProvider;
        private (string original, string revised)? _errorDialogFiles;

        #region Commands

        /// <summary>
        /// Each read of these properties creates a new command instance.
        /// </summary>
        public ICommand CancelCommand => new RelayCommand(Close);
        public ICommand OnLinkClickCommand => new RelayCommand(OnLinkClickCommandActionHandler);
        public ICommand EmailErrorLogsCommand => new RelayCommand(EmailErrorLogsCommandActionHandler);

        #endregion

        public ComparisionErrorDialogViewModel(IWindowConfigurationProvider windowConfigurationProvider, IDialogService dialogService, LogsExporter logsExporter, IDesktopSettingsProvider desktopSettingsProvider) : base(windowConfigurationProvider)
        {
            _dialogService = dialogService;
            _logsExporter = logsExporter;
            _desktopSettingsProvider = desktopSettingsProvider;
        }

        public void Configure(string title, string subtitle, string content, string cancelBtnText, bool exportLogsBtnVisibility, bool yesButtonVisible, string supportArticleRecommendationText, string supportUrlText, string yesButtonContent, string helpArtUrl, (string original, string revised)? files = null)
        {
            Title = title;
            Subtitle = subtitle;
            // The configured contact info fills the content placeholders; when that setting is
            // null the built-in support address is used.
            Content = DialogPlaceholder.BuildContentWithPlaceholders(content, _desktopSettingsProvider.CustomErrorContactInfoSetting ?? "support@vendor.example");
            CancelBtnText = cancelBtnText;
            ExportLogsBtnVisibility = exportLogsBtnVisibility;
            YesButtonContent = yesButtonContent ?? Shared.Yes;
            YesButtonVisible = yesButtonVisible;

            // The support section is shown only when all three of text, link text and URL are
            // present; otherwise the older values are left as they were but hidden.
            if (supportArticleRecommendationText == null || supportUrlText == null || helpArtUrl == null)
            {
                ShowSupportSection = false;
            }
            else
            {
                ShowSupportSection = true;
                SupportArticleRecommendationText = supportArticleRecommendationText;
                SupportUrlText = supportUrlText;
                _helpArtUrl = helpArtUrl;
            }

            _errorDialogFiles = files;

            // Files can be included only when both are .docx, since anonymising works on Word
            // documents; the stored files are kept either way.
            bool canTransformErrorDialogFiles = files != null && 
                files.Value.original.IsDocx() &&
                files.Value.revised.IsDocx();
            IncludeFilesCheckboxVisible = canTransformErrorDialogFiles;
        }

        private string _helpArtUrl;
        private bool _showSupportSection;

        public bool ShowSupportSection
        {
            get => _showSupportSection;
            set
            {
                if (value == _showSupportSection)
                    return;
                _showSupportSection = value;
                OnPropertyChanged();
            }
        }

        private bool _yesButtonVisible;

        public bool YesButtonVisible
        {
            get => _yesButtonVisible;
            set
            {
                if (value == _yesButtonVisible)
                    return;
                _yesButtonVisible = value;
                OnPropertyChanged();
            }
        }

        private string _yesButtonContent;

        public string YesButtonContent
        {
            get => _yesButtonContent;
            private set
            {
                if (value == _yesButtonContent)
                    return;
                _yesButtonContent = value;
                OnPropertyChanged();
            }
        }

        private void OnLinkClickCommandActionHandler()
        {
            // Starts the shell handler for the URL; when the support section was never shown this
            // may still hold an earlier value or null.
            System.Diagnostics.Process.Start(_helpArtUrl);
        }

        public string Title
        {
            get => _title;
            private set
            {
                if (value == _title)
                    return;
                _title = value;
                OnPropertyChanged();
            }
        }

        public bool SubtitleVisible => !string.IsNullOrEmpty(Subtitle);

        public string Subtitle
        {
            get => _subtitle;
            private set
            {
                if (value == _subtitle)
                    return;
                _subtitle = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(SubtitleVisible));
            }
        }

        public string Content
        {
            get => _content;
            private set
            {
                if (value == _content)
                    return;
                _content = value;
                OnPropertyChanged();
            }
        }

        public string SupportArticleRecommendationText
        {
            get => _supportArticleRecommendationText;
            set
            {
                if (value == _supportArticleRecommendationText)
                    return;
                _supportArticleRecommendationText = value;
                OnPropertyChanged();
            }
        }

        public string SupportUrlText
        {
            get => _supportUrlText;
            set
            {
                if (value == _supportUrlText)
                    return;
                _supportUrlText = value;
                OnPropertyChanged();
            }
        }

        public string CancelBtnText
        {
            get => _cancelBtnText;
            set
            {
                if (value == _cancelBtnText)
                    return;
                _cancelBtnText = value;
                OnPropertyChanged();
            }
        }

        public bool ExportLogsBtnVisibility
        {
            get => _exportLogsBtnVisibility;
            set
            {
                if (value == _exportLogsBtnVisibility)
                    return;
                _exportLogsBtnVisibility = value;
                OnPropertyChanged();
            }
        }

        private bool _includeFilesCheckboxVisible;
        private bool _includeFilesChecked;

        public bool IncludeFilesCheckboxVisible
        {
            get => _includeFilesCheckboxVisible;
            set
            {
                if (value == _includeFilesCheckboxVisible)
                    return;
                _includeFilesCheckboxVisible = value;
                OnPropertyChanged();
            }
        }

        public bool IncludeFilesChecked
        {
            get => _includeFilesChecked;
            set
            {
                if (value == _includeFilesChecked)
                    return;
                _includeFilesChecked = value;
                OnPropertyChanged();
            }
        }

        private bool _isAccepted;

        /// <summary>
        /// Stays false until Yes is clicked; cancel and email never set it, so it is never null.
        /// </summary>
        public bool? IsAccepted => _isAccepted;

        public RelayCommand YesBtnCmd => new RelayCommand(YesButtonHandler);

        private void EmailErrorLogsCommandActionHandler()
        {
            var feature = LoggingDtoBuilder.BuildForFeature(FeatureClickedType.ErrorDialog_DiagStartHyperlink, "ErrorDialog");
            TrackInsightsPubSub.Instance.TrackCustomRequest(feature);

            // With the box ticked, both anonymised files and a log zip go into one support mail,
            // and the dialog stays open after the return.
            if (IncludeFilesChecked && _errorDialogFiles != null)
            {
                try
                {
                    var response = ObfuscateFiles(_errorDialogFiles.Value.original, _errorDialogFiles.Value.revised);
                    // The temporary zip is deleted when the block ends, after the mail has been
                    // created from it.
                    using (DisposableTempFile zip = _logsExporter.GetLogs().AsDisposable())
                    {
                        _logsExporter.CreateSupportEmail(new FilePath[] { (FilePath)response.OriginalFilePath, (FilePath)response.ModifiedFilePath, zip.FilePath });

                        var ex = LoggingDtoBuilder.BuildForFeature(FeatureClickedType.ErrorDialog_ObfuscatedLogSucceed, "ErrorDialog");
                        TrackInsightsPubSub.Instance.TrackCustomRequest(ex);

                        return;
                    }
                }
                catch (Exception) // just a warning if it fails
                {
                    _dialogService.Info(Messages.Error_UnableToObfuscateFiles, typeof(ComparisionErrorDialogViewModel));
                }
            }

            _logsExporter.EmailLogs();
            Close();
        }

        private static ObfuscateDocxResponse ObfuscateFiles(string original, string revised)
        {
            IRunnersService runner = IocContainer.Instance.Get<IRunnersService>();
            // The request uses the null comparison id because it is not tied to a running
            // comparison.
            var request = new ObfuscateDocxRequest(ComparisonId.Null)
            {
                OriginalFilePath = (FilePath)original,
                ModifiedFilePath = (FilePath)revised
            };
            return runner.Run<ObfuscateDocxResponse>(request);
        }

        private void Close()
        {
            CloseWindowEventHandler?.Invoke(this, EventArgs.Empty);
        }

        private void YesButtonHandler()
        {
            // Set before closing so a listener on the close event reads the accepted state.
            _isAccepted = true;
            OnPropertyChanged(nameof(IsAccepted));
            Close();
        }
    }
}
