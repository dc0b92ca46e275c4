/*
 * Serves two read-only endpoints under metadata/v1 that tell the add-in what this server can do
 * and how it should behave. The capabilities endpoint builds sorted extension lists from the
 * engine's supported formats, adds the enabled DMS upload targets and fixed feature flags, and
 * returns them with version strings. The settings endpoint loads the stored add-in settings and
 * adds two read-only flags from the settings store, the internal domains from the domain rules
 * store and the mailbox size limits for the current session. Both endpoints only read the injected
 * stores and providers, so repeated calls with the same underlying state give the same answer.
 */
using System;
using System.Linq;
using Lornetec.Sweeper.Types.Storage;
using Lornetec.Sweeper.Types.Transport;
using Lornetec.Sweeper.Engine;
using Lornetec.Utilities.NetStandard.Files;
using log4net;
using Microsoft.AspNetCore.Mvc;

namespace Lornetec.HttpListener.Sweeper
{
    [ApiController]
    [Route("metadata/v1")]
    public class CapabilitiesController : ControllerBase
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(CapabilitiesController));
        /// <summary>
        /// Reported to clients as maxFileSizeBytes; 52428800 is 50 × 1024 × 1024, i.e. 50 MiB.
        /// </summary>
        internal const int MaxFileSizeBytes = 52428800;

        private readonly AddInSettingsStore _addInSettingsStore;
        private readonly DomainRulesStore _domainRulesStore;
        private readonly HostAppInfo _hostAppInfo;
        private readonly MailboxSizeLimitStore _mailboxSizeLimitStore;
        private readonly ISweeperSessionKey _sessionKey;
        private readonly IDmsUploadTargetsProvider _dmsUploadTargets;
        /// <summary>
        /// A single shared array that is returned as defaultTransformIds on every capabilities
        /// call, in the order written here.
        /// </summary>
        private static readonly string[] DefaultTransformIds = { "remove", "preserve", "string-replace", "flatten" };

        /// <summary>
        /// Stores each dependency as given so that both actions can read them later.
        /// </summary>
        public CapabilitiesController(AddInSettingsStore addInSettingsStore, DomainRulesStore domainRulesStore, HostAppInfo hostAppInfo, MailboxSizeLimitStore mailboxSizeLimitStore, ISweeperSessionKey sessionKey, IDmsUploadTargetsProvider dmsUploadTargets)
        {
            _addInSettingsStore = addInSettingsStore;
            _domainRulesStore = domainRulesStore;
            _hostAppInfo = hostAppInfo;
            _mailboxSizeLimitStore = mailboxSizeLimitStore;
            _sessionKey = sessionKey;
            _dmsUploadTargets = dmsUploadTargets;
        }

        [HttpGet("capabilities")]
        public IActionResult GetCapabilities()
        {
            Log.Info("Capabilities requested");

            // Each extension is lower-cased and has any leading dot removed, so ".DOCX" becomes
            // "docx". The ordinal sort keeps the output order stable whatever order
            // SupportedFormats.All uses.
            var preTrackExts = Lornetec.Sweeper.Engine.SupportedFormats.All
                .Select(ext => ext.ToString().ToLowerInvariant().TrimStart('.'))
                .Select(s => s)
                .OrderBy(s => s, System.StringComparer.Ordinal)
                .ToArray();

            // This is the subset of formats that pass the Word, Excel or PowerPoint checks. It is
            // normalised and sorted the same way as the full list, so clients can compare the two
            // directly.
            var subDetectionExts = Lornetec.Sweeper.Engine.SupportedFormats.All
                .Where(ext => FileTypeExtensions.IsWordDocument(ext) || FileTypeExtensions.IsExcelWorkbook(ext) || FileTypeExtensions.IsPowerPointPresentation(ext))
                .Select(ext => ext.ToString().ToLowerInvariant().TrimStart('.'))
                .Select(s => s)
                .OrderBy(s => s, System.StringComparer.Ordinal)
                .ToArray();

            // The enabled targets are passed through unchanged and serialised under the
            // dmsUploadTargets key.
            var dmsUploadTargets = _dmsUploadTargets.GetEnabledTargets();

            // The anonymous object is serialised with its property names as JSON keys. Every
            // feature flag is the constant true, so this response does not depend on settings.
            return Ok(new
            {
                apiVersion = "1.0.0",
                serverVersion = _hostAppInfo.Version,
                channel = _hostAppInfo.Channel,
                supportedFormats = preTrackExts,
                trackedChangesDetection = subDetectionExts,
                maxFileSizeBytes = MaxFileSizeBytes,
                dmsUploadTargets,
                features = new
                {
                    preConversionTracking = true,
                    googleDocsImport = true,
                    cleaningSummary = true,
                    sendBlockingThreshold = true,
                    mailboxSizeLimits = true,
                    newOutlookMode = true,
                    emailRecipientDomainChecking = true,
                    markdownTransform = true,
                },
                defaultTransformIds = DefaultTransformIds,
                protocolVersion = "1.14"
            });
        }

        [HttpGet("addin-settings")]
        public IActionResult GetAddInSettings()
        {
            Log.Info("Add-in settings requested");

            AddInSettings s = _addInSettingsStore.Load();
            string? sessionKey = _sessionKey.Current();
            // When there is no current session key, the mailbox store is not queried and the list
            // is empty. Otherwise each entry is reduced to a mailbox name and a
            // maxMessageSizeBytes value.
            var mailboxSizeLimits = (sessionKey == null
                    ? Array.Empty<MailboxSizeLimitEntry>()
                    : _mailboxSizeLimitStore.ForSession(sessionKey))
                .Select(e => new { mailbox = e.Mailbox, maxMessageSizeBytes = e.MaxMessageSizeBytes })
                .ToArray();
            // The two store flags are reported to clients as newOutlookModeManaged and
            // emailRecipientCheckingManaged.
            return Ok(AddInSettingsResponse(s, _addInSettingsStore.IsNewOutlookModeReadOnly, _addInSettingsStore.IsEmailRecipientCheckingReadOnly, _domainRulesStore.InternalDomains(), mailboxSizeLimits));
        }

        /// <summary>
        /// Builds the settings wire shape in one place. Mailbox limits come in already projected,
        /// and the new Outlook mode is converted through NewOutlookModeWire.ToWire instead of being
        /// serialised raw.
        /// </summary>
        internal static object AddInSettingsResponse(AddInSettings settings,
            bool newOutlookModeManaged, bool emailRecipientCheckingManaged,
            System.Collections.Generic.IReadOnlyList<string> internalDomains,
            object[] mailboxSizeLimits) => new
        {
            noRecipientsProfileId = settings.NoRecipientsProfileId,
            sendGate = new
            {
                notFinishedCleaning = settings.SendGate.NotFinishedCleaning,
                unsupportedFile = settings.SendGate.UnsupportedFile,
                trackedChangesDetected = settings.SendGate.TrackedChangesDetected,
                protectedFile = settings.SendGate.ProtectedFile,
            },
            attachmentSummaryFormat = settings.AttachmentSummaryFormat,
            allowProfileOverride = settings.AllowProfileOverride,
            mailboxSizeLimits = mailboxSizeLimits,
            newOutlookMode = Lornetec.Sweeper.Types.Settings.NewOutlookModeWire.ToWire(settings.NewOutlookMode),
            newOutlookModeManaged = newOutlookModeManaged,
            emailRecipientChecking = settings.EmailRecipientChecking,
            emailRecipientCheckingManaged = emailRecipientCheckingManaged,
            internalEmailDomains = internalDomains,
        };

    }
}
