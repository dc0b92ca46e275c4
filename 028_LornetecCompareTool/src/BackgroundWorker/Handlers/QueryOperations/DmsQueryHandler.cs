/*
 * Answers a single DMS-detection query with a JSON object of PascalCase fields. Blank paths, and
 * paths containing a comma followed by "http", return the all-null shape without touching any
 * service. Other paths are classified through DmsUtils, then resolved to an IDmsInputFile for
 * document id, version and names. In that case the descriptor's ResourcePath replaces the
 * normalized path as NormalizedPath. If resolution throws, the details are parsed from the
 * normalized path instead. The outcome is logged at debug level with redacted paths and at info
 * level without any path.
 */
using Lornetec.CompareTool.InputFile;
using Lornetec.Dms;
using Lornetec.Dms.InputFile;
using Lornetec.Dms.Imanage;
using Lornetec.Dms.Imanage.Config;
using static Lornetec.CompareTool.BackgroundWorker.Core.IpcMessage;
using Lornetec.CompareTool.Ipc.NamedPipe;
using Lornetec.Utilities.NetStandard.Text;
using log4net;
using System;
using System.Text.Json;

namespace Lornetec.CompareTool.BackgroundWorker.Handlers.QueryOperations
{
    /// <summary>
    /// Handles DMS detection queries from CompareTool
    /// </summary>
    public class DmsQueryHandler
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(DmsQueryHandler));
        /// <summary>
        /// The three services are passed to DmsUtils for detection; only the resolver is used
        /// directly afterwards.
        /// </summary>
        private readonly IInputResourceIdentifierResolverService _resourceResolverService;
        private readonly IImanageService _imanageService;
        private readonly IImanageEndpointProvider _endpointProvider;

        public DmsQueryHandler(IInputResourceIdentifierResolverService resourceResolverService, IImanageService imanageService, IImanageEndpointProvider endpointProvider)
        {
            _resourceResolverService = resourceResolverService;
            _imanageService = imanageService;
            _endpointProvider = endpointProvider;
        }

        public IpcMessageResponse Handle(IsDmsQuery query)
        {
            // Null, empty or whitespace-only paths get the empty response before any resolver
            // call.
            if (string.IsNullOrWhiteSpace(query.FilePath))
                return CreateEmptyResponse();

            if (query.FilePath.Contains(", http", StringComparison.Ordinal)
                || query.FilePath.Contains(",http", StringComparison.Ordinal))
            {
                return CreateEmptyResponse();
            }

            var (isDms, dmsType, normalizedPath) =
                FileProcessing.DmsUtils.GetDmsInfoUsingResolvers(query.FilePath, _resourceResolverService, _imanageService, _endpointProvider);

            string? documentId = null;
            string? version = null;
            string? fileName = null;
            string? originalFileName = null;

            // resultKey starts as the normalized path (possibly null) and is replaced by the
            // resolved descriptor's ResourcePath on success.
            var resultKey = normalizedPath;

            // Extract detailed info for DMS files
            if (isDms && dmsType != null)
            {
                // Any exception from resolving or reading the descriptor is swallowed and handled
                // by parsing instead.
                try
                {
                    var resourcePath = resultKey ?? query.FilePath;
                    if (_resourceResolverService.Resolve(resourcePath) is IDmsInputFile dmsInputFile)
                    {
                        documentId = dmsInputFile.DocumentId;
                        version = dmsInputFile.Version;
                        fileName = dmsInputFile.DisplayFileName.ToString();
                        originalFileName = dmsInputFile.OriginalFileName.ToString();
                        resultKey = dmsInputFile.ResourcePath;
                    }
                }
                catch
                {
                    // Parsing uses resultKey, which still holds the normalized path here; a null
                    // parse result leaves the fields as they were.
                    if (FileProcessing.DmsUtils.ParseUnresolvedImanage(dmsType, resultKey) is { } parts)
                    {
                        originalFileName = parts.OriginalFileName;
                        fileName = parts.DisplayFileName;
                        documentId = parts.DocumentId;
                        version = parts.Version;
                    }
                }
            }

            // Build JSON response
            var jsonResponse = new
            {
                IsDms = isDms,
                DmsType = dmsType,
                DocumentId = documentId,
                Version = version,
                FileName = fileName,
                OriginalFileName = originalFileName,
                NormalizedPath = resultKey
            };

            // Paths pass through LinkRedaction.ForLog before logging; the info line below carries
            // no path at all.
            Log.Debug(
                $"IsDmsQuery for '{LinkRedaction.ForLog(query.FilePath)}': IsDms={isDms}, DmsType={dmsType ?? "(null)"}, NormalizedPath={(resultKey == null ? "(null)" : LinkRedaction.ForLog(resultKey))}");
            Log.Info($"IsDmsQuery result: IsDms={isDms}, DmsType={dmsType ?? "(null)"}");

            var responseJson = JsonSerializer.Serialize(jsonResponse);

            return new IpcMessageResponse.ContentResponse(responseJson);
        }

        /// <summary>
        /// Returns the same seven keys as Handle with IsDms false and every other key null. The
        /// (string?) casts give the anonymous members a type, so they serialize as JSON nulls.
        /// </summary>
        private static IpcMessageResponse.ContentResponse CreateEmptyResponse()
        {
            var emptyResponse = new
            {
                IsDms = false,
                DmsType = (string?)null,
                DocumentId = (string?)null,
                Version = (string?)null,
                FileName = (string?)null,
                OriginalFileName = (string?)null,
                NormalizedPath = (string?)null
            };
            return new IpcMessageResponse.ContentResponse(JsonSerializer.Serialize(emptyResponse));
        }
    }
}
