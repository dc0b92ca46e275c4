/*
 * Turns a colon-separated resource identifier into a NetDocuments file descriptor. Resolve splits
 * it into source, file name, id, optional version and optional hint sections, then blocks on
 * CreateDescriptorAsync. That method reads the version record from the API, lets a non-empty hint
 * override its VersionReal, and resolves the file name. Naming falls back from the supplied name,
 * to the version record's extension, to the document's own name and extension. Any failure in
 * Resolve is logged and rethrown.
 */
using System;
using System.Threading.Tasks;
using Lornetec.Dms.InputFile;
using Lornetec.Dms.NetDocuments.Api;
using Lornetec.Dms.NetDocuments.Models;
using Lornetec.Utilities.NetStandard.Enums;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;
using Lornetec.Utilities.NetStandard.Text;
using log4net;

#pragma warning disable IDE0130
namespace Lornetec.Dms.NetDocuments.Adapters
#pragma warning restore IDE0130
{
    public class NetDocsInputFileResolver : IInputResourceIdentifierResolver
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(NetDocsInputFileResolver));
        private readonly NetDocsApiV1Documents netDocsApi;
        private readonly INetDocsSession session;

        public NetDocsInputFileResolver(NetDocsApiV1Documents netDocsApi, INetDocsSession session)
        {
            this.netDocsApi = netDocsApi;
            this.session = session;
        }

        public FileSource Source => FileSource.NetDocuments;

        /// <summary>
        /// Checks only the prefix, so "NetDocumentsX:..." passes here, yet Resolve returns null for
        /// it because Resolve compares the whole first section. A null identifier throws
        /// NullReferenceException.
        /// </summary>
        public bool CanHandle(string resourceIdentifier)
        {
            return resourceIdentifier.StartsWith(FileSource.NetDocuments.ToString(), StringComparison.InvariantCultureIgnoreCase);
        }

        public IInputFile Resolve(string resourceIdentifier)
        {
            try
            {
                var dataSections = resourceIdentifier.Split(':');
#pragma warning disable IDE0057 // Use range operator

                var sourceType = dataSections[0];
                if (!sourceType.EqualIgnoringCase(FileSource.NetDocuments.ToString()))
                {
                    return null;
                }

                // offset skips the source section; at least source, file name and id are required,
                // so "NetDocuments:report.docx" is logged and rejected.
                var offset = 1;
                if (dataSections.Length < 2 + offset)
                {
                    logger.Warn($"Invalid NetDocs ResourceIdentifier: {LinkRedaction.ForLog(resourceIdentifier)}");
                    return null;
                }

                var dms = dataSections[offset + 0];
                var id = dataSections[offset + 1];
                if (id.IsNullOrEmpty())
                {
                    return null;
                }

                // A missing or non-numeric version section leaves version null, which
                // CreateDescriptorAsync treats as version 1.
                int? version = null;
                if (dataSections.Length > offset + 2 && int.TryParse(dataSections[offset + 2], out var parsedVersion))
                {
                    version = parsedVersion;
                }

                // Everything after the version is rejoined with colons, so a hint may itself
                // contain colons: "NetDocuments:report.docx:1234:3:abc:def" joins from index 4
                // with count 6 - 1 - 3 = 2, giving "abc:def". A trailing empty section yields an
                // empty string, which is normalized to null.
                var versionRealHint = dataSections.Length > offset + 3
                    ? string.Join(":", dataSections, offset + 3, dataSections.Length - offset - 3)
                    : null;
                if (string.IsNullOrEmpty(versionRealHint))
                {
                    versionRealHint = null;
                }

                // Blocks synchronously; GetAwaiter().GetResult() rethrows the original exception
                // rather than an AggregateException.
                return CreateDescriptorAsync(id, version, dms, versionRealHint).GetAwaiter().GetResult();
#pragma warning restore IDE0057 // Use range operator
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                throw;
            }
        }

        /// <summary>
        /// A null version record is tolerated: the descriptor is then built without a VersionReal
        /// unless a hint was given. The result is whatever AttachDmsLink returns for the descriptor
        /// and the session.
        /// </summary>
        public async Task<NetDocsFileDescriptor> CreateDescriptorAsync(string id, int? versionNumber, string rawFileName, string versionRealHint = null)
        {
            var version = versionNumber ?? 1;

            var versionInfo = await netDocsApi.GetVersionInfoAsync(id, version).ConfigureAwait(false);
            var effectiveVersionReal = string.IsNullOrEmpty(versionRealHint) ? versionInfo?.VersionReal : versionRealHint;

            var fileName = await ResolveFileNameAsync(id, version, rawFileName, versionInfo).ConfigureAwait(false);
            var descriptor = string.IsNullOrEmpty(effectiveVersionReal)
                ? NetDocsFileDescriptor.Build(fileName, id, version)
                : NetDocsFileDescriptor.Build(fileName, id, version, effectiveVersionReal);
            return NetDocsFileDescriptor.AttachDmsLink(descriptor, session);
        }

        // Resolution order: explicit filename → source version extension → document's main file.
        private async Task<FileName> ResolveFileNameAsync(string id, int version, string rawFileName, NetDocsDocumentVersion versionInfo)
        {
            // An explicit name always supplies the base name; only its extension may change, e.g.
            // "brief.doc" with a version extension of docx goes through WithExtension with docx.
            if (!string.IsNullOrEmpty(rawFileName))
            {
                var fileName = FileName.Parse(rawFileName);
                if (TryResolveVersionExtension(versionInfo, out var versionExt))
                {
                    fileName = fileName.WithExtension(versionExt);
                    logger.Info($"Using version-specific extension '{versionInfo!.Extension}' for {id} v{version} (was '{rawFileName}')");
                }
                return fileName;
            }

            logger.Info("empty filename; attempting to resolve from ND API");

            if (TryResolveVersionExtension(versionInfo, out var ext))
            {
                // Needs a second API call for the document's name; if that is unavailable the id
                // becomes the base name, e.g. id 1234 with pdf gives FileName.Create("1234", pdf).
                var documentInfo = await netDocsApi.GetDocumentInfoAsync(id).ConfigureAwait(false);
                var filename = FileName.Create(documentInfo?.StandardAttributes?.Name ?? id, ext);
                logger.Info($"resolved filename {filename} from version info");
                return filename;
            }

            return await ResolveFileNameFromMainFile(id).ConfigureAwait(false);
        }

        // When the version record carries a recognized extension, it takes precedence over the
        // extension of the supplied or main file name.
        private static bool TryResolveVersionExtension(NetDocsDocumentVersion versionInfo, out FileExtension extension)
        {
            extension = default;
            if (versionInfo == null || string.IsNullOrEmpty(versionInfo.Extension))
            {
                return false;
            }

            // A null record or empty extension reports false; otherwise EnumUtils.TryParseDefined
            // decides, and false sends the caller to the next fallback.
            return EnumUtils.TryParseDefined(versionInfo.Extension, true, out extension);
        }

        private async Task<FileName> ResolveFileNameFromMainFile(string id)
        {
            var documentInfo = await netDocsApi.GetDocumentInfoAsync(id).ConfigureAwait(false);
            var filename = documentInfo?.StandardAttributes?.Name;
            var extension = documentInfo?.StandardAttributes?.Extension;

            // Unlike the version-extension path, nothing falls back to the id here: a missing name
            // or extension is an error.
            if (filename == null || extension == null)
            {
                throw new InputFileException("Could not retrieve document attributes from NetDocuments");
            }

            return FileName.Parse($"{filename}.{extension}");
        }
    }
}
