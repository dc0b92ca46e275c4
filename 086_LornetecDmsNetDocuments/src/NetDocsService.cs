/*
 * Lets the application pick, download, save, import and attach NetDocuments documents through the
 * process-wide COM wrapper singleton, and resolves version labels through the REST documents API.
 * Each method that calls into the COM wrapper first runs Initialize, which checks that the client
 * is installed and then initializes and logs in the shared session. Descriptors are built either
 * from COM document info or from a parsed Echo path, then passed through AttachDmsLink with the
 * session. Version-label lookups are best-effort in some paths and hard failures in others.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Lornetec.Dms.NetDocuments.Adapters;
using Lornetec.Dms.NetDocuments.Api;
using Lornetec.Dms.NetDocuments.Models;
using Lornetec.Dms.NetDocuments.NdItems;
using Lornetec.Utilities.NetStandard.Extensions;
using log4net;
using NetDocuments.Client.COM.Interfaces;
using NetDocuments.Client.COM.Models;
using FilePath = Lornetec.Utilities.NetStandard.Files.FilePath;

namespace Lornetec.Dms.NetDocuments
{
    public class NetDocsService
    {
        private readonly INetDocsSession m_Session;
        private readonly NetDocsApiV1Documents m_NetDocsApiV1Documents;
        private static readonly ILog Logger = LogManager.GetLogger(typeof(NetDocsService));
        /// <summary>
        /// Holds the same NetDocsComWrapper.Instance that NetDocsSession uses, so dialogs and login
        /// act on one shared COM client.
        /// </summary>
        private readonly NetDocsComWrapper m_NetDocsComWrapper;

        public NetDocsService(INetDocsSession session, NetDocsApiV1Documents netDocsApiV1Documents)
        {
            m_NetDocsComWrapper = NetDocsComWrapper.Instance;
            m_Session = session;
            m_NetDocsApiV1Documents = netDocsApiV1Documents;
        }

        /// <summary>
        /// Because this is an iterator, nothing runs, not even Initialize or the dialog, until the
        /// caller starts enumerating; enumerating twice shows the dialog twice.
        /// </summary>
        public IEnumerable<NetDocsFileDescriptor> OpenDocument(IReadOnlyCollection<string> acceptedExtensions = null)
        {
            Initialize();
            // A null or empty acceptedExtensions falls back to the supported list, joined with
            // commas; for example ["docx","pdf"] becomes "docx,pdf". The foreground window is
            // passed as the dialog's parent.
            var selectResult = m_NetDocsComWrapper.DocumentOpenDialogMethodsExecutor.SendSelectRequest(
                null, null,
                string.Join(",", acceptedExtensions is { Count: > 0 } ? acceptedExtensions : FileExtensions.SupportedDocumentExtensions),
                true,
                (int)GetForegroundWindow(),
                false);
            
            // A null or empty selection yields an empty sequence rather than an error.
            if (selectResult is null || selectResult.Count == 0)
            {
                yield break;
            }
            
            foreach (IDocumentInfo item in selectResult)
            {
                // NdDocumentInfo.Version is the version *number*, not the
                // human-readable label. Resolve the label via the DataServices
                // endpoint. Falls back to null on any failure, leaving the
                // caller free to fall back to the number.
                string versionLabel = null;
                try
                {
                    // Blocks on the async call; GetAwaiter().GetResult() rethrows the original
                    // exception rather than an AggregateException, and the catch below handles it.
                    versionLabel = m_NetDocsApiV1Documents
                        .GetVersionLabelAsync(item.Identifier, item.Version)
                        .GetAwaiter().GetResult();
                }
                catch (Exception ex)
                {
                    // Label resolution is best-effort: on failure the label stays
                    // null so the numeric version is used instead.
                    Logger.Warn($"Failed to fetch version label for {item.Identifier} v{item.Version}", ex);
                }

                // An empty label is treated like a missing one, so the descriptor overload without
                // a label is used.
                yield return NetDocsFileDescriptor.AttachDmsLink(
                    string.IsNullOrEmpty(versionLabel)
                        ? NetDocsFileDescriptor.FromDocumentInfo(item)
                        : NetDocsFileDescriptor.FromDocumentInfo(item, versionLabel),
                    m_Session);
            }
        }
        
        internal IDownloadEventArg Download(string id, int? version, string localFolderPath)
        {
            Initialize();
            return m_NetDocsComWrapper.ExtensibilityService6MethodsExecutor.DownloadDocument(
                localFolderPath,
                id,
                version);
        }

        /// <summary>
        /// The extension is taken from filePath without its dot. The filter is the first supported
        /// entry that contains it, ignoring case, or else one is built; for "report.xyz" with no
        /// match this gives "XYZ Files (*.xyz)|xyz".
        /// </summary>
        public string SaveAs(string filePath, string filename, string initialFilePath = null, string cabinetId = null,
            IProfileAttributesCollection profileAttributes = null, Action onSubmitted = null)
        {
            Initialize();
            var extension = Path.GetExtension(filePath).TrimStart('.');
            var supportedFilter =
                FileExtensions.SupportedDocumentExtensionsWithExplanation.FirstOrDefault(s =>
                    s.ContainsIgnoringCase(extension)) ?? $"{extension.ToUpperInvariant()} Files (*.{extension})|{extension}";
            
            // Profile attributes are sent only when a cabinet is given. The save itself does not
            // check in (checkin: false); check-in is a separate step below.
            var docId = m_NetDocsComWrapper.DocumentSaveDialogMethodsExecutor.SendSaveAsRequest(
                filePath,
                supportedFilter,
                extension,
                initialFilePath,
                cabinetId,
                string.IsNullOrEmpty(cabinetId) ? null : profileAttributes,
                filename,
                checkin: false,
                makeOfficial: true,
                descr: string.Empty,
                parentWindowHandle: GetForegroundWindow().ToInt32(),
                useCustomSaveTargetSelectedLogic: false,
                showBrowseLocal: false,
                raiseEvent: true,
                onSubmitted: onSubmitted);

            // Check-in runs only when the session asks for it and the dialog returned an id. Its
            // result is only logged, so a failed check-in does not fail the save or change the
            // returned id.
            if (m_Session.CheckIn && !string.IsNullOrEmpty(docId))
            {
                m_NetDocsComWrapper.ExtensibilityService6MethodsExecutor.SendCheckIn(docId, true, true, true);
                var checkInResult = m_NetDocsComWrapper.ExtensibilityService6MethodsExecutor.CheckCheckIn2Result();
                Logger.Debug($"Check In: {checkInResult?.Result}");
            }

            return docId;
        }

        public ContainerSelectionResult PickBulkContainer()
        {
            Initialize();
            var containerSelectionResult =
                m_NetDocsComWrapper.ContainerSelectionDialogMethodsExecutor.SelectContainer(parentWindowHandle: GetForegroundWindow().ToInt32());

            // A cancel, or a result missing either the cabinet id or the container id, collapses
            // to ContainerSelectionResult.Cancel, so callers test a single value.
            return containerSelectionResult.Cancelled ||
                   string.IsNullOrEmpty(containerSelectionResult.CabinetId) ||
                   string.IsNullOrEmpty(containerSelectionResult.ContainerId)
                ? ContainerSelectionResult.Cancel
                : containerSelectionResult;
        }

        /// <summary>
        /// Imports every item of <paramref name="items"/> into the given container.
        /// </summary>
        public IReadOnlyList<NetDocsImportOutcome> ImportToContainer(IReadOnlyList<NetDocsImportItem> items,
            string cabinetId, string containerId,
            IProfileAttributesCollection profileAttributes = null,
            Action onSubmitted = null)
        {
            Initialize();
            // Every item is imported as the official version. The per-item outcomes come straight
            // from the executor.
            return m_NetDocsComWrapper.ExtensibilityService6MethodsExecutor.Import(
                items, cabinetId, containerId, makeOfficial: true, profileAttributes, onSubmitted);
        }
        
        /// <summary>
        /// Calls Initialize inside the try block, so its InputFileException passes through
        /// unchanged, and a COMException from it also leads to the Echo fallback. An exception
        /// thrown inside a catch block, such as from the fallback, leaves this method without being
        /// caught by the other clauses.
        /// </summary>
        public NetDocsFileDescriptor GetDocumentFromLocalPath(FilePath localPath)
        {
            try
            {
                Initialize();
                // Only the COM lookup gets the full path; the descriptor and the fallback get the
                // original localPath.
                var path = Path.GetFullPath(localPath);
                NdDocumentInfo document = m_NetDocsComWrapper.EchoingDataServiceMethodsExecutor.GetDocumentInfo(path);
                if (document is null)
                {
                    // A null comError makes the fallback log "no document info" instead of a COM
                    // failure.
                    return TryEchoPathFallback(localPath, comError: null);
                }

                return NetDocsFileDescriptor.AttachDmsLink(
                    NetDocsFileDescriptor.FromDocumentInfo(document, localPath),
                    m_Session);
            }
            catch (COMException ex)
            {
                // The COM object may throw instead of returning no document info;
                // resolve from the path either way.
                return TryEchoPathFallback(localPath, ex);
            }
            catch (InputFile.InputFileException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // Any other failure is wrapped, so callers see only InputFileException from this
                // method.
                throw new InputFile.InputFileException($"failed to resolve path {localPath}", ex);
            }
        }

        /// <summary>
        /// Returns the human-readable version label for the supplied descriptor.
        /// If the descriptor was already populated with a label, it's used directly.
        /// Otherwise the DataServices endpoint is queried for the label of the
        /// version number. Falls back to the display version.
        /// </summary>
        public string GetDisplayVersion(NetDocsFileDescriptor descriptor)
        {
            // Order: an existing label, then an API lookup by version number, then DisplayVersion.
            // For example, with no label, number 3 and an API result of "", DisplayVersion is
            // returned. No exception leaves this method from the lookup.
            if (!string.IsNullOrEmpty(descriptor.VersionReal))
            {
                return descriptor.VersionReal;
            }

            int? versionNumber = descriptor.VersionNumber;
            if (!versionNumber.HasValue)
            {
                return descriptor.DisplayVersion;
            }

            try
            {
                var label = m_NetDocsApiV1Documents
                    .GetVersionLabelAsync(descriptor.DocumentId, versionNumber.Value)
                    .GetAwaiter().GetResult();
                return string.IsNullOrEmpty(label) ? descriptor.DisplayVersion : label;
            }
            catch (Exception ex)
            {
                Logger.Warn($"Failed to fetch version label for {descriptor.DocumentId} v{versionNumber.Value}", ex);
                return descriptor.DisplayVersion;
            }
        }

        /// <summary>
        /// Attempts to resolve a NetDocuments document descriptor from an Echo path
        /// when the COM lookup failed or returned no document info.
        /// </summary>
        internal NetDocsFileDescriptor TryEchoPathFallback(FilePath localPath, COMException comError)
        {
            // Used when COM gave no usable answer. Every failure path throws InputFileException
            // with comError, which may be null, as the inner exception, unlike the best-effort
            // label lookup in OpenDocument.
            if (comError is not null)
            {
                Logger.Info($"NetDocuments COM call failed for {localPath}; trying Echo path fallback", comError);
            }
            else
            {
                Logger.Info($"NetDocuments returned no document info for {localPath}; trying Echo path fallback");
            }

            if (!NetDocsEchoPathParser.TryParse(localPath, out NetDocsEchoPathInfo info))
            {
                Logger.Warn($"Echo path did not match expected pattern for {localPath}; surfacing error");
                throw new InputFile.InputFileException(
                    "NetDocuments could not read this file. Check that NetDocuments Echo is running and up to date, then try again.",
                    comError);
            }

            string versionLabel = info.VersionLabel;
            // A path without a version resolves to the live document with no number or label, and
            // no API call is made.
            if (versionLabel is null)
            {
                // No version specified -- accept the live document without a version pin.
                Logger.Info($"Resolved {localPath} via Echo path fallback (id={info.DocumentId}, version=unspecified)");
                return CreateUnversionedDescriptor(info);
            }

            // Look up the version number for that label so the caller can use it.
            List<NetDocsDocumentVersion> versions = null;
            try
            {
                versions = m_NetDocsApiV1Documents
                    .GetDocumentVersionListAsync(info.DocumentId)
                    .GetAwaiter().GetResult();
            }
            catch (InputFile.InputFileException)
            {
                // An InputFileException from the API is rethrown unchanged. Other errors are
                // logged and leave versions null, which becomes the "version list unavailable"
                // exception below.
                throw;
            }
            catch (Exception ex)
            {
                Logger.Warn($"Failed to fetch version list for {info.DocumentId}", ex);
            }
            if (versions is null)
            {
                Logger.Warn($"Echo path fallback could not resolve label {versionLabel} of {info.DocumentId} (version list unavailable)");
                throw new InputFile.InputFileException(
                    $"NetDocuments could not identify version {versionLabel} of this document. " +
                    "Check your connection to NetDocuments and try again.", comError);
            }
            // The label found in the path must match an entry in the version list; the descriptor
            // then carries that entry's number and VersionReal.
            var resolved = NetDocsDocumentVersion.FindByLabel(versions, versionLabel);
            if (resolved is null)
            {
                Logger.Warn($"Echo path fallback could not resolve label {versionLabel} of {info.DocumentId} (version list has no match)");
                throw new InputFile.InputFileException($"Version {versionLabel} of this document was not found in NetDocuments.", comError);
            }

            Logger.Info($"Resolved {localPath} via Echo path fallback (id={info.DocumentId}, label={versionLabel}, version={resolved.Number.ToString(CultureInfo.InvariantCulture)})");
            return NetDocsFileDescriptor.AttachDmsLink(
                NetDocsFileDescriptor.FromEchoPath(info.FileName, info.DocumentId, resolved.Number, null, resolved.VersionReal),
                m_Session);
        }

        /// <summary>
        /// Parses an Echo path without consulting the NetDocs service. Returns the
        /// version-less descriptor for paths that match the echo pattern. Returns
        /// null for paths that don't match the NetDocuments echo pattern.
        /// </summary>
        public NetDocsFileDescriptor DescribeEchoPathWithoutVersion(FilePath localPath)
        {
            // Does not call Initialize or the version API, so it works when the client is not
            // running; the only session use is AttachDmsLink.
            if (!NetDocsEchoPathParser.TryParse(localPath, out NetDocsEchoPathInfo info))
            {
                return null;
            }

            return CreateUnversionedDescriptor(info);
        }

        private NetDocsFileDescriptor CreateUnversionedDescriptor(NetDocsEchoPathInfo info)
        {
            return NetDocsFileDescriptor.AttachDmsLink(
                NetDocsFileDescriptor.FromEchoPath(info.FileName, info.DocumentId, null, null, null),
                m_Session);
        }

        /// <summary>
        /// Reads the registry through NetDocumentsHelper, probing both the 32-bit and the 64-bit
        /// HKCR views.
        /// </summary>
        public static bool IsNetDocInstalled() => NetDocumentsHelper.IsNetDocInstalled;

        /// <summary>
        /// The install check comes first, so a missing client gives a clear InputFileException
        /// before any COM call. Login initializes on its own if needed, so the Initialize call here
        /// only repeats a guarded, idempotent step.
        /// </summary>
        private void Initialize()
        {
            if (!IsNetDocInstalled())
            {
                const string appMissing = "NetDocuments application not found.";
                Logger.Error(appMissing);
                throw new InputFile.InputFileException(appMissing);
            }

            m_Session.Initialize();
            m_Session.Login();
        }
        
        public void SaveAsAttachment(string filePath, string filename, bool raiseEvent = false)
        {
            Initialize();
            var supportedFilter = string.Join(",", FileExtensions.SupportedDocumentExtensions);
            // The selection is converted to descriptors before counting, so the attachment target
            // is that descriptor's DocumentId.
            var files = m_NetDocsComWrapper.DocumentOpenDialogMethodsExecutor.SendSelectRequest(
                null, "Select", supportedFilter, false, (int)GetForegroundWindow(), false).ToNetDocsFileDescriptors().ToArray();
            // Zero or several selected documents make this method return silently, without an
            // upload or an error.
            if (files.Length != 1)
            {
                return;
            }

            var documentId = files[0].DocumentId;
            // The file's extension serves as both the attachment type and the extension, and the
            // description is fixed.
            var attachmentInfo = new SaveAttachmentInfo()
            {
                AttachmentType = filePath.GetExtension(),
                Description = "Lornetec comparison result",
                DocumentId = documentId,
                Extension = filePath.GetExtension(),
                Name = filename
            };
            
            m_NetDocsComWrapper.SaveAttachmentDialogMethodsExecutor.SendUploadAttachment(attachmentInfo, filePath, raiseEvent);
        }

        /// <summary>
        /// Variant of <see cref="SaveAsAttachment"/> that saves the output as an
        /// attachment on a document the caller has already identified, without
        /// showing a document picker.
        /// </summary>
        public void SaveAsAttachmentFor(string targetDocumentId, string filePath, string filename, bool raiseEvent = false)
        {
            // No picker is shown and targetDocumentId is not checked here; the upload call gets it
            // as given.
            Initialize();
            var attachmentInfo = new SaveAttachmentInfo()
            {
                AttachmentType = filePath.GetExtension(),
                Description = "Lornetec comparison result",
                DocumentId = targetDocumentId,
                Extension = filePath.GetExtension(),
                Name = filename
            };

            m_NetDocsComWrapper.SaveAttachmentDialogMethodsExecutor.SendUploadAttachment(attachmentInfo, filePath, raiseEvent);
        }

        /// <summary>
        /// Supplies the parent window handle for the COM dialogs and the login request.
        /// </summary>
        [DllImport("user32.dll", SetLastError = false)]
        static extern IntPtr GetForegroundWindow();

    }
}
