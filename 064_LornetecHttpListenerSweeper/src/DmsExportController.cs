/*
 * Exposes POST metadata/v1/dms/export. It takes a DMS export request and rejects it unless its
 * exporter is one of the host's enabled upload targets. An accepted request is serialized to JSON
 * and handed to the base controller's ForwardRequest under the DMS_EXPORT operation name.
 */
using Microsoft.AspNetCore.Mvc;
using Lornetec.Sweeper.Types.Transport;

namespace Lornetec.HttpListener.Sweeper;

[Route("metadata/v1")]
[ApiController]
public class DmsExportController : SweeperControllerBase
{
    private static readonly log4net.ILog s_logger = log4net.LogManager.GetLogger(typeof(DmsExportController));
    private readonly IDmsUploadTargetsProvider _uploadTargets;

    public DmsExportController(SweeperQueryService queryService, IDmsUploadTargetsProvider uploadTargets)
        : base(queryService)
    {
        _uploadTargets = uploadTargets;
    }

    [HttpPost("dms/export")]
    public async Task<IActionResult> Export(
        [FromBody] ServiceDmsExportRequest request,
        CancellationToken cancellationToken)
    {
        // Uses request?. because the body may be null, and logging runs before the null check.
        s_logger.Info($"Received DMS export request (exporter: {request?.Exporter})");

        // The tracker is disposed when the method exits, so it covers every return path, including
        // early rejections.
        using var _ = SimpleHealthController.TrackOperation();

        if (request is null)
            return BadRequest("Request body is required");

        // Exporter names must match an enabled target exactly, compared case-sensitively and by
        // ordinal. With an empty provider, every request is rejected here.
        if (!_uploadTargets.GetEnabledTargets().Contains(request.Exporter, StringComparer.Ordinal))
        {
            s_logger.Warn($"Rejected DMS export for exporter '{request.Exporter}': not an enabled upload target on this host");
            return BadRequest(new { success = false, message = $"'{request.Exporter}' is not an enabled DMS upload target" });
        }

        return await ForwardRequest(
                "DMS_EXPORT",
                Newtonsoft.Json.JsonConvert.SerializeObject(request),
                retryOnTransportError: false,
                cancellationToken)
            .ConfigureAwait(false);
    }
}
