/*
 * Handles the convert-to-pdf POST. The request is counted as an in-flight operation with the
 * health controller for its whole duration, and a missing body is rejected. The request is then
 * re-serialised to JSON and handed to the base class's ForwardRequest under the CONVERT_TO_PDF
 * command, with retries on transport errors turned off.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Lornetec.Sweeper.Types.Transport;
using log4net;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;

namespace Lornetec.HttpListener.Sweeper
{
    [ApiController]
    [Route("metadata/v1")]
    public class ConversionController : SweeperControllerBase
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ConversionController));

        public ConversionController(SweeperQueryService queryService) : base(queryService) { }

        [HttpPost("convert-to-pdf")]
        public async Task<IActionResult> ConvertToPdf([FromBody] MetadataConvertToPdfRequest request, CancellationToken cancellationToken)
        {
            Log.Info("Received convert-to-pdf request");
            // The using declaration releases the tracked operation when the method exits, which is
            // after the awaited forward has finished.
            using var _ = SimpleHealthController.TrackOperation();

            if (request == null) return BadRequest("Request body is required");

            string bodyJson = JsonConvert.SerializeObject(request);
            // Because retryOnTransportError is false, a transport failure is not resent for this
            // command.
            return await ForwardRequest("CONVERT_TO_PDF", bodyJson, retryOnTransportError: false, cancellationToken);
        }
    }
}
