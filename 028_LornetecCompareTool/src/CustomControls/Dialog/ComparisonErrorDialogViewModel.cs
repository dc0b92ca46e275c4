/*
 * Backs a comparison error dialog: Configure fills its texts and flags, the view binds to the
 * change-notifying properties, and the commands react to the user's clicks. Configure is expected
 * to run before the dialog is shown, as it decides whether the support section and the
 * include-files checkbox appear and resets the checkbox state. Emailing logs either sends the two
 * compared files, processed through a runner request, together with the exported logs, or falls
 * back to emailing the logs alone. Closing is signalled through CloseWindowEventHandler, which the
 * hosting window subscribes to, and IsAccepted tells the caller afterwards whether Yes was
 * pressed.
 */
using System;
using System.Diagnostics;
using System.Windows.Input;
using Lornetec.CompareRunner.Messages;
using Lornetec.CompareRunner.PDFCompare;
using Lornetec.CompareTool.Configuration;
using Lornetec.DesktopCommunicationUtils;
using Lornetec.ExceptionHandling;
using Lornetec.Utilities.NetFramework.Windows;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;
using CommunityToolkit.Mvvm.Input;

namespace Lornetec.CompareTool.CustomControls.Dialog
{
    public class ComparisonErrorDialogViewModel : LornetecViewModelBase
    {
        private static readonly log4net.ILog _log = log4net.LogManager.GetLogger(typeof(ComparisonErrorDialogViewModel));

        /// <summary>
        /// Each get creates a new RelayCommand; Cancel only raises the close event and leaves
        /// IsAccepted false.
        /// </summary>
        public ICommand CancelCommand => new RelayCommand(Close);
        public ICommand OnLinkClickCommand => new RelayCommand(onLinkClick);
        public ICommand EmailErrorLogsCommand => new RelayCommand(emailErrorLogs);

        /// <summary>
        /// Raised by Close; the owning window attaches its close handler here, and if nothing is
        /// attached, Close has no effect.
        /// </summary>
        public EventHandler CloseWindowEventHandler;

        private string _title;

        private string _subtitle;

        private string _content;

        private string _supportArticleRecommendationText;

        private string _supportUrlText;

        private string _cancelBtnText;

        private bool _exportLogsBtnVisibility;
        
        private readonly IDialogService _dialogService;

        private readonly Lornetec.CompareTool.SettingsUi.TroubleshootingSettings.LogsExporter _logsExporter;

        private readonly IDesktopSettingsProvider _desktopSettingsProvider;

        private readonly IRunnersService _runnersService;

        private bool _yesButtonVisible;

        private string _yesButtonContent;

        /// <summary>
        /// Initializes a new instance of the <see cref="ComparisonErrorDialogViewModel"/> class.
        /// </summary>
        /// <param name="windowConfigurationProvider">The window configuration provider.</param>
        /// <param name="dialogService">The dialog service.</param>
        /// <param name="logsExporter">The logs exporter.</param>
        /// <param name="desktopSettingsProvider">Desktop settings provider</param>
        /// <param name="runnersService">The runners service.</param>
        public ComparisonErrorDialogViewModel(IWindowConfigurationProvider windowConfigurationProvider, IDialogService dialogService, Lornetec.CompareTool.SettingsUi.TroubleshootingSettings.LogsExporter logsExporter, IDesktopSettingsProvider desktopSettingsProvider, IRunnersService runnersService)
            : base(windowConfigurationProvider)
        {
            // Starts the progress-email option as checked; Configure sets it to true again, so
            // every configuration of this instance also starts checked.
            NotifyByProgressEmailChecked = true;
            _dialogService = dialogService;
            _logsExporter = logsExporter;
            _desktopSettingsProvider = desktopSettingsProvider;
            _runnersService = runnersService;
        }

        public void Configure(string title, string subtitle, string content, string cancelBtnText, bool exportLogsBtnVisibility, bool yesButtonVisible, string supportArticleRecommendationText, string supportUrlText, string yesButtonContent, string helpArtUrl, (string OriginalFile, string ModifiedFile)? files = null)
        {
            Title = title;
            Subtitle = subtitle;
            // Placeholders in the content are filled with the configured contact setting, or with
            // a built-in fallback when that setting is null; the ?? operator replaces only null,
            // so an empty setting is still used as is.
            Content = Lornetec.Utilities.NetFramework.Windows.DialogPlaceholder
                .BuildContentWithPlaceholders(content, _desktopSettingsProvider.CustomErrorContactInfoSetting ?? "support@helpdesk.example");
            CancelBtnText = cancelBtnText;
            ExportLogsBtnVisibility = exportLogsBtnVisibility;
            // A null button text falls back to the localized Yes string.
            YesButtonContent = yesButtonContent ?? Lornetec.Culture.Shared.Yes;

            YesButtonVisible = yesButtonVisible;

            // The support section needs all three values, so if any one is null it is hidden; for
            // example, both texts set but helpArtUrl null gives no section. When it is hidden,
            // texts and _helpArtUrl from an earlier call are kept, not cleared.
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

            // Kept for emailErrorLogs, which attaches files only when this has a value.
            _files = files;

            // Show checkbox only if both files are available and both are .docx (for obfuscation)
            bool filesAreAvailable = files is not null;
            // The null-forgiving access is reached only after the null check has passed, because
            // && short-circuits; IsDocx must hold for both files, and one failing is enough to
            // hide the checkbox.
            bool filesCanBeObfuscated = filesAreAvailable &&
                files!.Value.OriginalFile.IsDocx() &&
                files!.Value.ModifiedFile.IsDocx();
            // Also tied to exportLogsBtnVisibility: with the export-logs button hidden, the
            // checkbox is hidden too, even when the files qualify.
            IncludeFilesCheckboxVisible = filesCanBeObfuscated && exportLogsBtnVisibility;
            // Reset on every Configure so that a choice made under an earlier configuration of
            // this instance is not carried over.
            IncludeFilesChecked = false;
            NotifyByProgressEmailChecked = true;
        }

        #region Properties
        /// <summary>
        /// Like the other properties below, the setter returns early on an equal value, so bindings
        /// get no redundant change notification.
        /// </summary>
        public bool ShowSupportSection
        {
            get => _showSupportSection;
            set
            {
                if (value == _showSupportSection) return;
                _showSupportSection = value;
                OnPropertyChanged();
            }
        }

        public bool YesButtonVisible
        {
            get { return _yesButtonVisible; }
            set
            {
                if (value == _yesButtonVisible) return;
                _yesButtonVisible = value;
                OnPropertyChanged();
            }
        }

        public string YesButtonContent
        {
            get { return _yesButtonContent; }
            private set
            {
                if (value == _yesButtonContent) return;
                _yesButtonContent = value;
                OnPropertyChanged();
            }
        }

        public string Title
        {
            get { return _title; }
            private set
            {
                if (value == _title) return;
                _title = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Computed with no backing field, so it notifies only through Subtitle's setter; a null or
        /// empty subtitle hides it.
        /// </summary>
        public bool SubtitleVisible => !string.IsNullOrEmpty(Subtitle);

        public string Subtitle
        {
            get { return _subtitle; }
            private set
            {
                if (value == _subtitle) return;
                _subtitle = value;
                OnPropertyChanged();
                // SubtitleVisible depends on Subtitle, so the view has to be told to re-read it
                // here or it would keep the stale visibility.
                OnPropertyChanged(nameof(SubtitleVisible));
            }
        }

        public string Content
        {
            get { return _content; }
            private set
            {
                if (value == _content) return;
                _content = value;
                OnPropertyChanged();
            }
        }

        public string SupportArticleRecommendationText
        {
            get { return _supportArticleRecommendationText; }
            set
            {
                if (value == _supportArticleRecommendationText) return;
                _supportArticleRecommendationText = value;
                OnPropertyChanged();
            }
        }

        public string SupportUrlText
        {
            get { return _supportUrlText; }
            set
            {
                if (value == _supportUrlText) return;
                _supportUrlText = value;
                OnPropertyChanged();
            }
        }

        public string CancelBtnText
        {
            get { return _cancelBtnText; }
            set
            {
                if (value == _cancelBtnText) return;
                _cancelBtnText = value;
                OnPropertyChanged();
            }
        }

        public bool ExportLogsBtnVisibility
        {
            get { return _exportLogsBtnVisibility; }
            set
            {
                if (value == _exportLogsBtnVisibility) return;
                _exportLogsBtnVisibility = value;
                OnPropertyChanged();
            }
        }

        public bool IncludeFilesCheckboxVisible
        {
            get { return _includeFilesCheckboxVisible; }
            set
            {
                if (value == _includeFilesCheckboxVisible) return;
                _includeFilesCheckboxVisible = value;
                OnPropertyChanged();
            }
        }

        public bool IncludeFilesChecked
        {
            get { return _includeFilesChecked; }
            set
            {
                if (value == _includeFilesChecked) return;
                _includeFilesChecked = value;
                OnPropertyChanged();
            }
        }

        public bool NotifyByProgressEmailChecked
        {
            get { return _notifyByProgressEmailChecked; }
            set
            {
                if (value == _notifyByProgressEmailChecked) return;
                _notifyByProgressEmailChecked = value;
                OnPropertyChanged();
            }
        }
        #endregion

        /// <summary>
        /// Starts false and only YesBtnCmd sets it to true, so Cancel or any other way of closing
        /// leaves it false.
        /// </summary>
        private bool _isAccepted;

        /// <summary>
        /// Indicates if user has accepted based on what button was pressed.
        /// </summary>
        public bool? IsAccepted => _isAccepted;

        private bool _showSupportSection;

        /// <summary>
        /// Set by Configure only when the support section is shown; onLinkClick opens it.
        /// </summary>
        private string _helpArtUrl;

        public RelayCommand YesBtnCmd
        {
            get
            {
                return new RelayCommand(() =>
                {
                    // The flag is set and announced before Close, so it is already true when the
                    // window closes and the caller reads it.
                    _isAccepted = true;
                    OnPropertyChanged(nameof(IsAccepted));
                    Close();
                });
            }
        }

        private (string OriginalFile, string ModifiedFile)? _files;

        private bool _includeFilesCheckboxVisible;

        private bool _includeFilesChecked;

        private bool _notifyByProgressEmailChecked;

        private void onLinkClick()
        {
            // UseShellExecute makes the shell open the URL with its registered handler instead of
            // treating it as an executable path.
            Process.Start(new ProcessStartInfo { FileName = _helpArtUrl, UseShellExecute = true });
        }

        private void emailErrorLogs()
        {
            // The feedback event is tracked on every click, whichever branch follows.
            var loggingModel = LoggingDtoBuilder.BuildForFeature(FeatureClickedType.Feedback, "ErrorDialog");
            TrackInsightsPubSub.Instance.TrackCustomRequest(loggingModel);

            // Files are sent only if the user ticked the checkbox and Configure received a file
            // pair.
            if (IncludeFilesChecked && _files.HasValue)
            {
                try
                {
                    // Runs synchronously through the runners service; a failure here, in the log
                    // export or in creating the email lands in the catch below.
                    var obfuscateResponse = ObfuscateFiles(_files.Value.OriginalFile, _files.Value.ModifiedFile);
                    // The using declaration disposes the exported logs at the end of the try
                    // block, after CreateSupportEmail has used their path.
                    using var logs = _logsExporter.GetLogs().AsDisposable();
                    _logsExporter.CreateSupportEmail(new FilePath[]
                    {
                        (FilePath)obfuscateResponse.OriginalFilePath,
                        (FilePath)obfuscateResponse.ModifiedFilePath,
                        logs.FilePath
                    });

                    var logDto = LoggingDtoBuilder.BuildForFeature(FeatureClickedType.DropErrorLogsAndFile, "ErrorDialog");
                    TrackInsightsPubSub.Instance.TrackCustomRequest(logDto);
                    // Returning skips both the logs-only fallback and the Close call below, so on
                    // this path this method does not close the dialog.
                    return;
                }
                catch (Exception)
                {
                    // The exception is not rethrown; after the info message, execution continues
                    // to the logs-only email.
                    _dialogService.Info(Lornetec.Culture.Messages.Error_UnableToObfuscateFiles, typeof(ComparisonErrorDialogViewModel));
                }
            }

            // Fallback: just logs without files
            _logsExporter.EmailLogs();
            // Reached when files were not requested, no pair was configured, or processing the
            // files failed.
            Close();
        }

        private ObfuscateDocxResponse ObfuscateFiles(string originalFile, string modifiedFile)
        {
            // The request is not tied to a comparison, so the null comparison id is cast and used
            // as its context.
            var obfuscateRequest = new ObfuscateDocxRequest((ContextId)ComparisonId.Null)
            {
                OriginalFilePath = (FilePath)originalFile,
                ModifiedFilePath = (FilePath)modifiedFile
            };

            return _runnersService.Run<ObfuscateDocxResponse>(obfuscateRequest);
        }

        /// <summary>
        /// Only raises the event; closing the window itself is left to whoever subscribed.
        /// </summary>
        private void Close()
        {
            CloseWindowEventHandler?.Invoke(this, EventArgs.Empty);
        }
    }
}
