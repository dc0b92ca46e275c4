/*
 * Uploads a single exported file to SharePoint through the file manager's save window, and also
 * offers a SharePoint folder picker. Both entry points first pass through the same
 * pre-authentication gate and block on async calls synchronously. Export picks a starting folder:
 * the parent of a known SharePoint input file, or else the last location. It then launches the
 * save window, and a SaveCompletedMarker among the returned items signals a finished upload.
 * Results are tri-state: true for saved, false for failed, and null for cancelled. Exceptions
 * thrown inside Export are logged and turned into a failure result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Lornetec.Culture;
using Lornetec.Utilities.NetStandard.Files;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Dms;
using Lornetec.FileManager;
using Lornetec.Dms.SharePoint;
using ILog = log4net.ILog;

namespace Lornetec.Dms.SharePoint.Adapters
{
    /// <summary>
    /// Exports files to SharePoint.
    /// </summary>
    public class SharePointOutputExporter : IOutputExporter
    {
        /// <summary>
        /// One logger is shared by all instances.
        /// </summary>
        private static readonly ILog _log = log4net.LogManager.GetLogger(typeof(SharePointOutputExporter));

        private readonly IFileManagerWindowLauncher _launcher;
        private readonly IFileManagerFileProvider _spFileProvider;
        private readonly IFileManagerConfigProvider _configProvider;
        private readonly ISharePointService _sharePointService;
        /// <summary>
        /// Set once in the constructor from Shared.Upload and exposed through ActionLabel.
        /// </summary>
        private readonly string _actionLabel;

        public SharePointOutputExporter(
            IFileManagerWindowLauncher launcher,
            IFileManagerFileProvider spFileProvider,
            IFileManagerConfigProvider configProvider,
            ISharePointService sharePointService)
        {
            _actionLabel = Shared.Upload;
            // Each dependency is checked here, so a null surfaces at construction and not later
            // inside Export.
            _launcher = launcher ?? throw new ArgumentNullException(nameof(launcher));
            _spFileProvider = spFileProvider ?? throw new ArgumentNullException(nameof(spFileProvider));
            _configProvider = configProvider ?? throw new ArgumentNullException(nameof(configProvider));
            _sharePointService = sharePointService ?? throw new ArgumentNullException(nameof(sharePointService));
        }

        public string Label => Lornetec.Culture.Export.Exporter_SharePoint_Label;
        public string RibbonLabel => Lornetec.Culture.Export.Exporter_SharePoint_RibbonLabel;
        public ExporterId Id => ExporterId.SharePoint;

        /// <summary>
        /// A new list is built on every read. Extensions are lowercase and have no leading dot.
        /// </summary>
        public IList<string> SupportedExtensions => new List<string>
        {
            "pdf",
            "docx",
            "xlsx",
            "pptx"
        };

        public ExporterResult Export(ExportTarget[] files, ExporterOptions options = null)
        {
            // An empty array returns a failure before the single-file assertion runs.
            if (files.Length == 0)
            {
                return new ExporterResult(false, "No files to export.");
            }
            // More than one file breaks the single-file contract that SupportsMultiple also
            // states.
            Assert.That(files.Length == 1, Messages.Error_SingleFileExporter);

            var file = files.First();

            try
            {
                // Ensure SharePoint authentication before opening the file manager window
                var isBackgroundJob = options?.IsBackgroundJob ?? false;
                var authResult = EnsureSharePointAuthentication(isBackgroundJob);

                if (authResult.Status == SharePointPreAuthStatus.Cancelled)
                {
                    _log.Info("User cancelled SharePoint authentication");
                    // A null success flag marks a cancellation, keeping it separate from the false
                    // used for failures.
                    return new ExporterResult(null, "Authentication cancelled");
                }

                if (authResult.Status == SharePointPreAuthStatus.Failed)
                {
                    _log.Warn($"SharePoint authentication failed: {authResult.ErrorMessage}");
                    return new ExporterResult(false, $"SharePoint authentication failed: {authResult.ErrorMessage}");
                }

                _log.Info("SharePoint authentication successful, proceeding to open file manager");

                // Default to the last-visited location, unless a SharePoint input file is known.
                // In that case, start in the input's parent folder so the output defaults next
                // to its source doc. If that folder can't be resolved, GetLastLocation() is kept.
                var defaultLocation = _spFileProvider.GetLastLocation();

                // This may be null when no SharePoint input is known, and then the last location
                // is kept.
                var sourceInput = SelectSharePointInput(options);
                if (sourceInput != null)
                {
                    // A null locator means the input could not be mapped, so the parent lookup is
                    // skipped.
                    var sourceLocator = _spFileProvider.MapInputFileToLocator(sourceInput);
                    if (sourceLocator != null)
                    {
                        // Ask SharePoint for the input file's parent folder.
                        var parentResult = _spFileProvider.GetParentLocator(sourceLocator)
                            .ConfigureAwait(false).GetAwaiter().GetResult();

                        // Any result other than SuccessResult leaves defaultLocation as
                        // GetLastLocation().
                        if (parentResult is SuccessResult sp)
                        {
                            defaultLocation = (IItemLocator) sp.Value;
                        }
                    }
                }

                var exportConfig = new FileManagerConfig
                {
                    DefaultProviderId = "sharepoint",
                    DefaultLocation = defaultLocation,
                    Providers = new List<IProviderDetails>
                    {
                        new ProviderDetails(
                            "sharepoint",
                            Lornetec.Culture.Export.Exporter_SharePoint_Label,
                            "")
                    },
                    Mode = EFileManagerMode.Save,
                    AcceptedExtensions = new List<string> {file.Source.Extension.ToString().ToLowerInvariant()},
                    SaveFileSuggestedName = file.ExportName.WithoutExt,
                    SaveFileLocalPath = file.Source.ToString(),
                    HideMinorVersionsByDefault = _configProvider.HideMinorVersionsByDefault,
                    Locale = _configProvider.Locale
                };

                var saveResult = AsyncHelpers.RunSync(async () => await _launcher
                    .LaunchAsync(exportConfig, true));

                // A null result or one without a SaveCompletedMarker counts as the user
                // cancelling, not as a failure.
                var saveUploaded = saveResult?.OfType<SaveCompletedMarker>().Any() ?? false;
                if (!saveUploaded)
                {
                    _log.Info("SharePoint save cancelled by user");
                    return new ExporterResult(default(bool?), Messages.Exporter_Save_Cancelled);
                }

                return new ExporterResult(true, Messages.Exporter_Save_Successful);
            }
            catch (Exception ex)
            {
                _log.Error($"Error during SharePoint export: {ex.Message}", ex);
                return new ExporterResult(false, Messages.Exporter_Save_Failed);
            }
        }

        /// <summary>
        /// Opens the SharePoint picker and returns the folder the user chose, or null on cancel.
        /// The file manager is opened in SelectFolders mode so users can click a folder to select it.
        /// </summary>
        public IItemLocator PickDestinationFolder(bool isBackgroundJob = false)
        {
            // Any status other than Authenticated returns null, so the caller cannot tell a
            // cancelled sign-in from a failed one or from a cancelled pick.
            var authResult = EnsureSharePointAuthentication(isBackgroundJob);
            if (authResult.Status != SharePointPreAuthStatus.Authenticated)
            {
                _log.Info($"SharePoint authentication did not complete ({authResult.Status}); folder pick aborted");
                return null;
            }

            var pickConfig = new FileManagerConfig
            {
                DefaultProviderId = "sharepoint",
                DefaultLocation = _spFileProvider.GetLastLocation(),
                Providers = new List<IProviderDetails>
                {
                    new ProviderDetails(
                        "sharepoint",
                        Lornetec.Culture.Export.Exporter_SharePoint_Label,
                        "")
                },
                Mode = EFileManagerMode.SelectFolder,
                AcceptedExtensions = new List<string>(),
                HideMinorVersionsByDefault = _configProvider.HideMinorVersionsByDefault,
                Locale = _configProvider.Locale
            };

            var result = AsyncHelpers.RunSync(async () => await _launcher
                .LaunchAsync(pickConfig, true));

            // Takes the folder of the first FolderPickedMarker. The result is null when the
            // launcher returns null or no marker.
            return result?.OfType<FolderPickedMarker>().FirstOrDefault()?.Folder;
        }

        /// <summary>
        /// Ensures the user is authenticated against SharePoint before opening the
        /// file-manager picker or save windows. Acts as a gate — caller checks the returned
        /// status and aborts on cancel/failure.
        /// </summary>
        private SharePointPreAuthResult EnsureSharePointAuthentication(bool isBackgroundJob)
        {
            _log.Info("Ensuring SharePoint authentication before opening file manager");

            // The background-job flag is passed through unchanged to the pre-authentication
            // helper.
            return AsyncHelpers.RunSync(async () => await SharePointPreAuth
                .EnsureAuthenticatedAsync(_sharePointService, isBackgroundJob));
        }

        /// <summary>
        /// Returns the SharePoint input file of the export, preferring the second input.
        /// Used to seed the file manager's default destination so re-exports
        /// land next to their source.
        /// </summary>
        private static SharePointFileDescriptor SelectSharePointInput(ExporterOptions options)
        {
            // A null options object or missing InputFiles means there is no source to seed the
            // destination from.
            if (options == null || !options.InputFiles.HasValue)
                return null;

            var (source, secondary) = options.InputFiles.Value;
            // If the second input is a SharePoint descriptor, it wins. If it is a local file and
            // the first input is a SharePoint descriptor, the first input is used. If neither is,
            // the result is null.
            return secondary as SharePointFileDescriptor ?? source as SharePointFileDescriptor;
        }

        /// <summary>
        /// This matches the single-file check in Export.
        /// </summary>
        public bool SupportsMultiple => false;
        public bool IsIntegrationExporter => true;
        public string ActionLabel => _actionLabel;
        /// <summary>
        /// File paths are capped at 255 characters.
        /// </summary>
        public int FilePathMaxCharacterLimit => 255;
    }
}
