/*
 * Opens a precomputed redline revision in a comparison tab in response to an IPC message. Handle
 * starts Open on the thread pool and returns at once. Open tracks the request and checks that
 * comparing is possible and that the redline output is licensed. GetRevision then turns the
 * message into a local revision file, ShowEngineVersionWarning checks its markup, and Show passes
 * it to the shell. A failed check ends the chain, and an exception inside Open's try is logged and
 * shown as a generic error.
 */
using Lornetec.CompareRunner;
using Lornetec.CompareTool.Activation;
using Lornetec.CompareTool.BackgroundWorker.Core;
using Lornetec.CompareTool.CompareSelector;
using Lornetec.CompareTool.ComparisonDisplay;
using Lornetec.CompareTool.Configuration;
using Lornetec.CompareTool.PrecomputedRedline;
using Lornetec.CompareTool.Profiles;
using Lornetec.CompareTool.SettingsUi.QuickCompareSettings;
using Lornetec.Culture;
using Lornetec.Docx.Compare;
using Lornetec.Dms;
using Lornetec.Dms.InputFile;
using Lornetec.ExceptionHandling;
using Lornetec.Utilities.NetFramework.Windows;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;
using log4net;

namespace Lornetec.CompareTool.BackgroundWorker.Handlers.ComparisonOperations
{
    /// <summary>
    /// Opens the redline of a revision, either downloaded from a link or read from a local file.
    /// </summary>
    public class OpenRedlineHandler
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(OpenRedlineHandler));

        /// <summary>
        /// The engine version that revisions are expected to carry; a revision stamped with another
        /// value, or with none, still opens after a warning.
        /// </summary>
        private const int SupportedEngineVersion = 1;

        private readonly IMainUiLauncher _mainUiLauncher;
        /// <summary>
        /// The delegate may be null or may return null; either way Open skips the pro-licence
        /// check.
        /// </summary>
        private readonly Func<LicensedFeatures?> _licensedFeatures;
        private readonly IDialogService _dialogService;
        private readonly IShellManager _shellManager;
        private readonly IRedlineProfilesService _redlineProfilesService;
        private readonly RevisionDownloader _revisionDownloader;
        private readonly ITempFileFactory _tempFileFactory;

        public OpenRedlineHandler(
                IMainUiLauncher mainUiLauncher,
                Func<LicensedFeatures?> licensedFeatures,
                IDialogService dialogService,
                IShellManager shellManager,
                IRedlineProfilesService redlineProfilesService,
                RevisionDownloader revisionDownloader,
                ITempFileFactory tempFileFactory)
        {
            _mainUiLauncher = mainUiLauncher;
            _licensedFeatures = licensedFeatures;
            _dialogService = dialogService;
            _shellManager = shellManager;
            _redlineProfilesService = redlineProfilesService;
            _revisionDownloader = revisionDownloader;
            _tempFileFactory = tempFileFactory;
        }

        public void Handle(IpcMessage.OpenRedline message)
        {
            // The task is discarded and never awaited, so failures surface only through the
            // dialogs and logs inside Open.
            _ = Task.Run(() => Open(message));
        }

        internal async Task Open(IpcMessage.OpenRedline message)
        {
            // This runs before the try block, so an exception here is not caught by Open's
            // handler.
            TrackInsightsPubSub.Instance.TrackCustomRequest(
                LoggingDtoBuilder.BuildForStartArgs(StartArgsType.OpenRedline, message.Source ?? "unknown"));

            try
            {
                if (!_mainUiLauncher.EnsureCanCompare()) return;

                var features = _licensedFeatures?.Invoke();
                // With null features only the catalog check applies; when features are present, a
                // non-pro licence refuses the request even if the catalog allows the redline.
                if ((features != null && !features.IsValidPro) ||
                        !ComparisonOutputCatalog.IsAccessible(ComparisonOutput.Redline, features))
                {
                    _dialogService.Error(Messages.OpenRedline_RedlineUnavailable);
                    return;
                }

                // A null revision means GetRevision has already shown an error, and a false
                // version check has shown its own, so both return quietly.
                var revision = await GetRevision(message).ConfigureAwait(false);
                if (revision == null) return;
                if (!ShowEngineVersionWarning(revision)) return;

                Show(revision, message);
            }
            catch (Exception ex)
            {
                Log.Error("Opening a redline from a revision failed", ex);
                _dialogService.Error(Messages.Error_Generic_SomethingWentWrong);
            }
        }

        /// <summary>
        /// Refuses a file without revision markup; a revision from another engine version warns
        /// rather than being refused.
        /// </summary>
        private bool ShowEngineVersionWarning(FilePath file)
        {
            RevisionMarkup markup;

            // A file that cannot be read counts as markup without paragraph indices, so it ends in
            // the not-a-revision error rather than an exception.
            try { markup = RevisionStamp.Read(file); }
            catch (Exception ex)
            {
                Log.Warn($"{file.Name} is not a readable docx", ex);
                markup = new RevisionMarkup(null, false);
            }

            if (!markup.HasParagraphIndices)
            {
                Log.Warn($"{file.Name} has no Lornetec markup");
                _dialogService.Error(Messages.OpenRedline_NotARevision);
                return false;
            }

            // A null engine version also differs and is logged as "unknown". For example, version
            // 2 logs "2 differs from this app's 1", shows a warning and still returns true.
            if (markup.EngineVersion != SupportedEngineVersion)
            {
                var found = markup.EngineVersion?.ToString(System.Globalization.CultureInfo.InvariantCulture) ?? "unknown";

                Log.Warn($"Revision engine version {found} differs from this app's {SupportedEngineVersion}");
                _dialogService.Warn(Messages.OpenRedline_EngineVersionMismatch);
            }

            return true;
        }

        /// <summary>
        /// The revision the message points to, downloaded or copied to a temporary file; null where
        /// there is none.
        /// </summary>
        private async Task<FilePath> GetRevision(IpcMessage.OpenRedline message)
        {
            // Exactly one of Url and File must be set. A message with both, with neither, or a
            // null message falls through to the invalid-link error.
            if (message?.Url != null && message.File == null)
            {
                // When TryCreate fails, uri is null, and the log line uses this to tell an
                // unparsable link from a disallowed one. In both cases control reaches the
                // invalid-link error, and only the scheme and host are logged.
                if (!Uri.TryCreate(message.Url, UriKind.Absolute, out var uri) || !RevisionDownloader.IsAllowed(uri))
                {
                    Log.Warn("Refusing to open a redline from " + (uri == null ? "an invalid link" : uri.Scheme + "://" + uri.Host));
                }
                else
                {
                    // A failed download shows its own error and returns null instead of falling
                    // through to the invalid-link error.
                    try { return await _revisionDownloader.Download(uri, CancellationToken.None).ConfigureAwait(false); }
                    catch (Exception ex)
                    {
                        Log.Error("Downloading a redline from " + uri.Host + " failed", ex);
                        _dialogService.Error(Messages.OpenRedline_DownloadFailed);
                        return null;
                    }
                }
            }
            else if (message?.Url == null && message?.File != null)
            {
                // A path that is not a drive path is logged and falls through to the invalid-link
                // error. A missing file gets the file-not-found error. For an existing file, the
                // path of a temporary copy made by the factory is returned.
                if (!NetworkPath.IsDrivePath(message.File))
                {
                    Log.Warn("Refusing to open a redline from anything but a drive path");
                }
                else if (!System.IO.File.Exists(message.File))
                {
                    _dialogService.Error(Messages.Error_FileNotFound);
                    return null;
                }
                else return _tempFileFactory.AsCopyOfExistingFile((FilePath)message.File).FilePath;
            }

            _dialogService.Error(Messages.OpenRedline_InvalidLink);
            return null;
        }

        /// <remarks>
        /// Opens with the default redline profile, like a quick comparison.
        /// </remarks>
        private void Show(FilePath precomputedRevision, IpcMessage.OpenRedline message)
        {
            // The same redline descriptor, with value 0, goes into the settings and is also passed
            // to the shell.
            var descriptor = new CompareDescriptor(ComparisonOutput.Redline, 0);

            // Uses the default redline profile, no OCR and the reviewing open mode, and sets
            // PrecomputedRevision to the revision path.
            var settings = new ComparisonLaunchSettings(
                    CompareSelectorSessionId.Create(),
                    _redlineProfilesService.GetDefaultProfile().ToRedlineProfile(),
                    descriptor,
                    OcrOption: OcrUiOption.No,
                    WordOpenMode: WordOpenMode.Reviewing)
                {
                    PrecomputedRevision = precomputedRevision
                };

            // Both sides wrap the same revision file and differ only in their display names.
            IInputFile original = new PrecomputedRevisionInputFile(precomputedRevision, DisplayName(message.OriginalName, message));
            IInputFile modified = new PrecomputedRevisionInputFile(precomputedRevision, DisplayName(message.ModifiedName, message));

            Log.Info($"Opening the redline of {precomputedRevision.Name} as {settings.Id}");

            _shellManager.OpenComparisonFromSelectorContext(
                    settings,
                    new ComparisonInputFileContext(new[] { (original, modified) }, ComparisonLayout.Single),
                    descriptor,
                    new TabId());
        }

        /// <summary>
        /// Falls back from the given name to the file name of message.File, then to
        /// "revision.docx". For example, a null OriginalName with File "C:\docs\a.docx" gives
        /// "a.docx", and a download with no names gives "revision.docx".
        /// </summary>
        private static FileName DisplayName(string name, IpcMessage.OpenRedline message) =>
                (name ?? (message.File != null ? System.IO.Path.GetFileName(message.File)
                        : "revision.docx")).ParseWindowsFriendly();
    }
}
