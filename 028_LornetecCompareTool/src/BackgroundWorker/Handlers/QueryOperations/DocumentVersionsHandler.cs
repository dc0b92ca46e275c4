/*
 * Returns the version list for a document as JSON of the form {"versions": [...]}. A path that
 * does not resolve to an IDmsInputFile is treated as a local file. That yields one "Current"
 * entry, or none if the file is missing. For DMS documents, versions come from
 * InputFileVersionsService inside DmsSignInScope.RunAllowingSignIn. They are mapped to
 * DocumentVersionDto with provider-specific metadata, re-sorted with DottedVersionComparer, and
 * the first entry is flagged as latest. Any exception is logged and answered with an empty
 * versions array, the same shape as "no versions".
 */
using Lornetec.CompareTool.InputFile;
using Lornetec.Dms;
using Lornetec.Dms.InputFile;
using Lornetec.Dms.NetDocuments.Adapters;
using Lornetec.Dms.SharePoint.Adapters;
using Lornetec.Dms.Imanage.Adapters;
using static Lornetec.CompareTool.BackgroundWorker.Core.IpcMessage;
using Lornetec.CompareTool.Ipc.NamedPipe;
using Lornetec.Utilities.NetStandard.Text;
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace Lornetec.CompareTool.BackgroundWorker.Handlers.QueryOperations
{
    /// <summary>
    /// Handles GetDocumentVersionsQuery to retrieve all available versions of a document
    /// </summary>
    public class DocumentVersionsHandler
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(DocumentVersionsHandler));
        /// <summary>
        /// The resolver decides DMS versus local file; the versions service lists DMS versions
        /// only.
        /// </summary>
        private readonly IInputResourceIdentifierResolverService _resourceResolverService;
        private readonly InputFileVersionsService _inputFileVersionsService;

        public DocumentVersionsHandler(IInputResourceIdentifierResolverService resourceResolverService, InputFileVersionsService inputFileVersionsService)
        {
            _resourceResolverService = resourceResolverService;
            _inputFileVersionsService = inputFileVersionsService;
        }

        public async Task<IpcMessageResponse> Handle(GetDocumentVersionsQuery query)
        {
            try
            {
                Log.Debug($"Document versions query for path: {LinkRedaction.ForLog(query.DocumentPath)}");

                // First check if this is a DMS document by resolving the path
                var inputFile = _resourceResolverService.Resolve(query.DocumentPath);
                
                // The negated pattern also catches a null resolution result, sending it down the
                // local-file branch.
                if (inputFile is not IDmsInputFile dmsInputFile)
                {
                    Log.Debug($"File is not a DMS file, returning basic file info: {LinkRedaction.ForLog(query.DocumentPath)}");
                    // For non-DMS files, return basic versions list
                    var basicVersions = await GetBasicFileVersions(query.DocumentPath);
                    
                    var basicResponse = new
                    {
                        versions = basicVersions
                    };
                    
                    return new IpcMessageResponse.ContentResponse(JsonSerializer.Serialize(basicResponse));
                }

                Log.Debug($"Getting DMS versions for {dmsInputFile.GetType().Name}: {dmsInputFile.ResourcePath}");

                // ToList runs inside the lambda, so the whole enumeration happens within the
                // sign-in scope. ConfigureAwait(false) lets the rest continue off the caller's
                // context.
                var versions =
                    await DmsSignInScope.RunAllowingSignIn(() => _inputFileVersionsService.GetVersionsDescending(dmsInputFile).ToList())
                        .ConfigureAwait(false);

                // An empty DMS version list yields an empty array rather than falling back to
                // local-file info.
                if (!versions.Any())
                {
                    Log.Info($"No versions available for document: {LinkRedaction.ForLog(query.DocumentPath)}");
                    
                    var emptyResponse = new
                    {
                        versions = Array.Empty<DocumentVersionDto>()
                    };
                    
                    return new IpcMessageResponse.ContentResponse(JsonSerializer.Serialize(emptyResponse));
                }

                // Convert to DTO and determine latest version
                var versionDtos = versions.Select(v => ConvertToVersionDto(v, false)).ToArray();
                // Sorting orders the Version strings, including "Unknown" placeholders, with
                // DottedVersionComparer. The entry at index 0 is whatever that comparer ranks
                // highest, not whatever the service returned first.
                var sortedVersions = versionDtos
                    .OrderByDescending(v => v.Version, new DottedVersionComparer())
                    .ToArray();

                // Mark the first one as latest (since we know it's the descending order)
                if (sortedVersions.Length > 0)
                {
                    // Exactly one entry is flagged: the top of the comparer's descending order.
                    sortedVersions[0].IsLatest = true;
                }

                var responseData = new
                {
                    versions = sortedVersions
                };

                Log.Info($"Found {sortedVersions.Length} versions for document: {LinkRedaction.ForLog(query.DocumentPath)}");

                return new IpcMessageResponse.ContentResponse(JsonSerializer.Serialize(responseData));
            }
            catch (Exception ex)
            {
                // The exception is logged with the redacted path; the caller sees an ordinary
                // empty list.
                Log.Error($"Failed to get document versions for {LinkRedaction.ForLog(query.DocumentPath)}", ex);
                
                var errorResponse = new
                {
                    versions = Array.Empty<DocumentVersionDto>()
                };
                
                return new IpcMessageResponse.ContentResponse(JsonSerializer.Serialize(errorResponse));
            }
        }

        /// <summary>
        /// Maps one DMS descriptor to a DTO; isCurrent becomes IsLatest. LastModified and Size are
        /// never filled for DMS versions. A null Version becomes the string "Unknown".
        /// </summary>
        private static DocumentVersionDto ConvertToVersionDto(IDmsInputFile inputFile, bool isCurrent)
        {
            var dto = new DocumentVersionDto
            {
                Version = inputFile.Version ?? "Unknown",
                Name = inputFile.DisplayFileName.ToString(),
                Path = inputFile.ResourcePath,
                IsLatest = isCurrent
            };

            var extension = inputFile.GetExtension();
            // The DMS extension is lowercased, while the local-file branch uses FileInfo.Extension
            // as is, so casing can differ between the two branches.
            dto.FileExtension = extension.ToString().ToLowerInvariant();

            var metadata = new Dictionary<string, object>();
            
            // Add DMS-specific metadata based on the input file type
            switch (inputFile)
            {
                case ImanageFileDescriptor imanageFile:
                    // DocumentId is stored even when null, unlike Version, which is added only
                    // when non-empty.
                    metadata["DocumentId"] = imanageFile.DocumentId;
                    if (!string.IsNullOrEmpty(imanageFile.Version))
                        metadata["Version"] = imanageFile.Version;
                    break;
                    
                case SharePointFileDescriptor sharePointFile:
                    // Only FileVersionId is recorded for this type, and only when non-empty.
                    if (!string.IsNullOrEmpty(sharePointFile.FileVersionId))
                        metadata["FileVersionId"] = sharePointFile.FileVersionId;
                    break;
                case NetDocsFileDescriptor netDocsFile:
                    metadata["DocumentId"] = netDocsFile.DocumentId;
                    if (!string.IsNullOrEmpty(netDocsFile.Version))
                        metadata["Version"] = netDocsFile.Version;
                    // Both Version and VersionReal are kept when present, so the client sees both
                    // values.
                    if (!string.IsNullOrEmpty(netDocsFile.VersionReal))
                        metadata["VersionReal"] = netDocsFile.VersionReal;
                    break;
            }

            // Metadata stays unassigned when no keys were added, rather than holding an empty
            // dictionary.
            if (metadata.Count > 0)
                dto.Metadata = metadata;

            return dto;
        }

        /// <summary>
        /// Does only synchronous file-system work, wrapped in completed tasks so the caller can
        /// await it like the DMS branch.
        /// </summary>
        private static Task<DocumentVersionDto[]> GetBasicFileVersions(string filePath)
        {
            try
            {
                // File.Exists is false for missing or inaccessible paths, giving an empty list
                // instead of an error.
                if (!File.Exists(filePath))
                    return Task.FromResult(Array.Empty<DocumentVersionDto>());

                var fileInfo = new FileInfo(filePath);
                
                // For regular files, just return one "version" which is the current file
                var currentVersion = new DocumentVersionDto
                {
                    Version = "Current",
                    Name = fileInfo.Name,
                    Path = fileInfo.FullName,
                    LastModified = fileInfo.LastWriteTime,
                    Size = fileInfo.Length,
                    IsLatest = true,
                    FileExtension = fileInfo.Extension
                };

                return Task.FromResult(new[] { currentVersion });
            }
            catch
            {
                // Errors from FileInfo are swallowed into an empty list, matching the missing-file
                // result.
                return Task.FromResult(Array.Empty<DocumentVersionDto>());
            }
        }
    }
}
