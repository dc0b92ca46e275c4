/*
 * Exports one local file to SharePoint through the file manager's save dialog. Export authorizes
 * first, and a cancelled or failed authorization ends the export before any window opens. It then
 * picks a starting folder: the last used location, or the parent folder of the SharePoint file the
 * export came from when that can be resolved. Finally it launches the save dialog, limited to the
 * source file's extension. Cancellation, failure and success are each reported through
 * ExporterResult, and any exception becomes a logged failure result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Dms.InputFile;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Files;
using log4net;
using ElraVan.WebHost;
using ElraVan.WebHost.FileManager;

namespace Lornetec.Dms.SharePoint.Adapters
{
    public class SharePointOutputExporter : IOutputExporter
    {
        /// <summary>
        /// One static logger, named after this class, is shared by all instances.
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private readonly IFileManagerWindowLauncher _launcher;
        private readonly IFileManagerFileProvider _spfileProvider;
        private readonly IFileManagerConfigProvider _configProvider;
        private readonly ISharePointService _sharePointService;
        private readonly string _actionLabelOverride;

        public SharePointOutputExporter(IFileManagerWindowLauncher launcher,
            IFileManagerFileProvider spFileProvider, 
            IFileManagerConfigProvider configProvider,
            ISharePointService sharePointService)
        {
            // Every dependency is required, and a null one fails at construction rather than later
            // during an export.
            _launcher = launcher ?? throw new ArgumentNullException(nameof(launcher));
            _spfileProvider = spFileProvider ?? throw new ArgumentNullException(nameof(spFileProvider));
            _configProvider = configProvider ?? throw new ArgumentNullException(nameof(configProvider));
            _sharePointService = sharePointService ?? throw new ArgumentNullException(nameof(sharePointService));
        }

        public string Label => Culture.Export.Exporter_SharePoint_Label;

        public string RibbonLabel => Culture.Export.Exporter_SharePoint_RibbonLabel;

        public ExporterId Id => ExporterId.SharePoint;

        /// <summary>
        /// A new list is built on each access, so callers that change it do not affect later reads.
        /// </summary>
        public IList<string> SupportedExtensions => new List<string>
        {
            "pdf", "docx", "xlsx", "pptx"
        };

        public ExporterResult Export(ExportTarget[] files, ExporterOptions options = null)
        {
            Assert.That(files.Length == 1, Culture.Messages.Error_SingleFileExporter);
            if (files.Length == 0)
                return new ExporterResult(false, "No files to export.");

            var file = files.First();

            try
            {
                _log.Info("Ensuring SharePoint authentication before opening file manager");
                // Ensure authentication before opening file manager    
                var isBackgroundJob = options?.IsBackgroundJob ?? false;
                // The Authorize task is blocked on synchronously. Its result is tested by type:
                // SharePointCancelled and SharePointFailure stop the export, and any other result
                // continues.
                var result = _sharePointService.Authorize(isBackgroundJob).ConfigureAwait(false).GetAwaiter().GetResult();
                if (result is SharePointCancelled)
                {
                    _log.Info("User cancelled SharePoint authentication");
                    // A null success flag marks a cancellation, which is reported apart from both
                    // success and failure.
                    return new ExporterResult(null, "Authentication cancelled");
                }

                if (result is SharePointFailure failureResponse)
                {
                    _log.Warn("SharePoint authentication failed: " + failureResponse.ErrorMessage);
                    return new ExporterResult(false, "SharePoint authentication failed: " + failureResponse.ErrorMessage);
                }

                _log.Info("SharePoint authentication successful, proceeding to open file manager");

                // The last used location is the fallback if no source file is found, it cannot be
                // mapped, or its parent lookup does not return a SuccessResult.
                var location = _spfileProvider.GetLastLocation();
                var matchingFile = GetMatchingSharepointFile(options);
                if (options != null && matchingFile!= null)
                {
                    var locator = _spfileProvider.MapInputFileToLocator(matchingFile);
                    if (locator != null)
                    {
                        var parentResult = _spfileProvider.GetParentLocator(locator).ConfigureAwait(false).GetAwaiter().GetResult();
                        if (parentResult is SuccessResult success)
                        {
                            // The value is cast through object, so a value that is not an
                            // IItemLocator throws InvalidCastException, which the catch below
                            // turns into a failed result.
                            location = (IItemLocator)(object)success.Value;
                        }
                    }
                }

                var fileManagerConfig = new FileManagerConfig(showLeadLogo: true)
                {
                    DefaultProviderId = "sharepoint",
                    DefaultLocation = location,
                    Providers = new List<IProviderDetails>
                    {
                        new ProviderDetails("sharepoint",
                            "SharePoint",
                            "")
                    },
                    Mode = EFileManagerMode.saveFile,
                    AcceptedExtensions = new List<string> { file.Source.Extension.ToString().ToLowerInvariant() },
                    SaveFileSuggestedName = file.ExportName.WithoutExt,
                    SaveFileLocalPath = file.Source.ToString(),
                    HideMinorVersionsByDefault = _configProvider.HideMinorVersionsByDefault
                };

                // A null result from the launcher is treated as the user closing the save dialog.
                // Any non-null result counts as a completed save.
                var fileSaveResult = AsyncHelpers.RunSync(async () => await _launcher.LaunchAsync(fileManagerConfig, true));
                if (fileSaveResult == null)
                {
                    _log.Info("User cancelled SharePoint file save");
                    return new ExporterResult(null, "Export cancelled");
                }
                fileSaveResult.Cast<SharePointFileDescriptor>();
                // Success is reported for any non-null result from the launcher.
                return new ExporterResult(true, Culture.Messages.Exporter_Save_Successful);
            }
            catch (Exception ex)
            {
                _log.Error("Error during SharePoint export: " + ex.Message, ex);
                return new ExporterResult(false, Culture.Messages.Exporter_Save_Failed);
            }
        }

        /// <summary>
        /// Deconstructs InputFiles as a pair and prefers the second element when it is a
        /// SharePointFileDescriptor. For example, the pair (local, spFile) yields spFile, (spFile,
        /// local) yields spFile, and null options yield null.
        /// </summary>
        private SharePointFileDescriptor GetMatchingSharepointFile(ExporterOptions options)
        {
            switch (options?.InputFiles)
            {
                case (_, SharePointFileDescriptor from):
                    return from;

                case (SharePointFileDescriptor from, _):
                    return from;
                default:
                    return null;
            }
        }

        /// <summary>
        /// False here matches Export, which takes the first file of the array.
        /// </summary>
        public bool SupportsMultiple => false;

        public bool IsIntegrationExporter => true;

        public string ActionLabel => _actionLabelOverride;

        public int FilePathMaxCharacterLimit => 255;
    }
}
