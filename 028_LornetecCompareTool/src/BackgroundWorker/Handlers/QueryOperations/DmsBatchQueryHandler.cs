/*
 * Answers a batch DMS-detection query by running the per-path work for every entry in
 * query.FilePaths on thread-pool tasks. Each path is first classified by
 * DmsUtils.GetDmsInfoUsingResolvers. For DMS hits it is then enriched with document id, version
 * and file names, taken from the resolved IDmsInputFile or, if resolution throws, parsed from the
 * path. Task.WhenAll gathers the per-path objects in input order and serializes them under a
 * single "results" key.
 */
using Lornetec.CompareTool.InputFile;
using Lornetec.Dms;
using Lornetec.Dms.InputFile;
using Lornetec.Dms.Imanage;
using Lornetec.Dms.Imanage.Config;
using static Lornetec.CompareTool.BackgroundWorker.Core.IpcMessage;
using Lornetec.CompareTool.Ipc.NamedPipe;
using System;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace Lornetec.CompareTool.BackgroundWorker.Handlers.QueryOperations
{
    /// <summary>
    /// Handles batch DMS detection queries from CompareTool
    /// </summary>
    public class DmsBatchQueryHandler
    {
        /// <summary>
        /// The three services are handed to DmsUtils for detection; only the resolver is used
        /// directly afterwards, for the detail lookup.
        /// </summary>
        private readonly IInputResourceIdentifierResolverService _resourceResolverService;
        private readonly IImanageService _imanageService;
        private readonly IImanageEndpointProvider _endpointProvider;

        public DmsBatchQueryHandler(IInputResourceIdentifierResolverService resourceResolverService, IImanageService imanageService, IImanageEndpointProvider endpointProvider)
        {
            _resourceResolverService = resourceResolverService;
            _imanageService = imanageService;
            _endpointProvider = endpointProvider;
        }

        public async Task<IpcMessageResponse> Handle(IsDmsBatchQuery query)
        {
            // Process files in parallel using the resource resolver service
            var tasks = query.FilePaths.Select(filePath => ProcessFilePathAsync(filePath));
            // WhenAll keeps input order, so results[i] belongs to FilePaths[i]; if any task
            // throws, the await rethrows and no response is built.
            var results = await Task.WhenAll(tasks);
            
            // The anonymous property names are serialized as written, giving a "results" array of
            // objects with camelCase keys.
            var responseJson = JsonSerializer.Serialize(new
            {
                results = results
            });

            return new IpcMessageResponse.ContentResponse(responseJson);
        }

        private object ProcessFilePath(string filePath)
        {
            // normalizedPath may be null, in which case the raw filePath stands in for the lookup
            // and the result key.
            var (isDms, dmsType, normalizedPath) =
                FileProcessing.DmsUtils.GetDmsInfoUsingResolvers(filePath, _resourceResolverService, _imanageService, _endpointProvider);

            string? documentId = null;
            string? version = null;
            string? fileName = null;
            string? originalFileName = null;

            // Extract detailed info for DMS files
            if (isDms && dmsType != null)
            {
                // Any exception from resolving or reading the descriptor is swallowed here and
                // replaced by path parsing.
                try
                {
                    var resourcePath = normalizedPath ?? filePath;
                    // A resolved object that is not an IDmsInputFile leaves all four detail fields
                    // null, with no parsing fallback.
                    if (_resourceResolverService.Resolve(resourcePath) is IDmsInputFile dmsInputFile)
                    {
                        documentId = dmsInputFile.DocumentId;
                        version = dmsInputFile.Version;
                        fileName = dmsInputFile.DisplayFileName.ToString();
                        originalFileName = dmsInputFile.OriginalFileName.ToString();
                    }
                }
                catch
                {
                    // The fallback parses normalizedPath, not the raw path; a null result leaves
                    // the detail fields unset.
                    if (FileProcessing.DmsUtils.ParseUnresolvedImanage(dmsType, normalizedPath) is { } parts)
                    {
                        documentId = parts.DocumentId;
                        version = parts.Version;
                        originalFileName = parts.OriginalFileName;
                        fileName = parts.DisplayFileName;
                    }
                }
            }

            // normalizedPath is sent alongside resultKey so the client can tell when the key fell
            // back to the raw path.
            var responseObj = new
            {
                resultKey = normalizedPath ?? filePath,
                isDms,
                dmsType,
                documentId,
                version,
                fileName,
                originalFileName,
                normalizedPath
            };

            return responseObj;
        }

        private Task<object> ProcessFilePathAsync(string filePath)
        {
            // Task.Run moves the synchronous lookup onto the thread pool; nothing here limits how
            // many paths run at once.
            return Task.Run(() => ProcessFilePath(filePath));
        }
    }
}
