using Lornetec.Html.Compare;
using Lornetec.Json;

using Microsoft.AspNetCore.Mvc;

using System;
using System.Text.Json.Serialization;
using System.Threading;
using log4net;

using Lornetec.CompareTool.Ipc.NamedPipe;
using Newtonsoft.Json;

namespace Lornetec.HttpListener.CompareTool.Controllers
{
    /// <summary>
    /// Names are kept exactly as declared, so the JSON keys stay "HeadContent" and "BodyContent"
    /// under both serializers. Newtonsoft rejects a body that lacks either key, because both are
    /// marked Required.Always.
    /// </summary>
    [JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.DefaultNamingStrategy))]
    public record HtmlCopyData(
        [property: JsonPropertyName("HeadContent")][property: JsonProperty(Required = Required.Always)] string HeadContent,
        [property: JsonPropertyName("BodyContent")][property: JsonProperty(Required = Required.Always)] string BodyContent);

    /// <summary>
    /// The camel-case strategy means Newtonsoft writes these properties as "name", "message" and
    /// "stack". A client that parses errors depends on those key names.
    /// </summary>
    [JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
    public record ApiError(ApiErrorCode Name, string Message, string? Stack = null);

    /// <summary>
    /// The key is pinned to "Version" so a serializer's default camel-casing can't turn it into
    /// "version".
    /// </summary>
    public record VersionResponse([property: JsonPropertyName("Version")] int Version);

    [Route("html")]
    [ApiController]
    public class HtmlCompareController : ControllerBase
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(HtmlCompareController));

        /// <summary>
        /// Each controller instance builds its own pipe client from the injected name provider.
        /// Nothing is shared between requests here.
        /// </summary>
        private readonly NamedPipeClient _namedPipeClient;

        public HtmlCompareController(IPipeNameProvider pipeNameProvider)
        {
            _namedPipeClient = new NamedPipeClient(pipeNameProvider, NamedPipeServerConstants.Instance);
        }

        [HttpGet("version")]
        public IActionResult Version()
        {
            // The version is reported only while the app's pipe accepts a connection. A client can
            // therefore use this endpoint as a check that the app is running.
            if (!_namedPipeClient.CanConnect())
            {
                return ApiErrorNoResponse();
            }

            // This is a fixed number that this service reports. It is not read from the app.
            return Ok(new VersionResponse(3));
        }

        /// <summary>
        /// Accept a HTML compare request that runs Lornetec's run-instant compare command.
        /// </summary>
        /// <param name="data">HTML compare request data to be sent to Lornetec.</param>
        /// <param name="cancellationToken">A token to cancel the asynchronous request.</param>
        /// <returns>Status of the HTML compare request.</returns>
        [HttpPost("compare")]
        public IActionResult Compare([FromBody] HtmlCompareData data, CancellationToken cancellationToken)
        {
            _log.Info("Received HTML Compare Request");

            try
            {
                // Compare is the only route that relays the app's reply as JSON. The other HTML
                // routes return it as text/html.
                return SendRPC("compare", data, "application/json");
            }
            catch (Exception ex)
            {
                return ApiErrorFromException(ex);
            }
        }

        /// <summary>
        /// Accept a HTML compare selection request that runs Lornetec's compare selection command.
        /// </summary>
        /// <see cref="SendRPC{TData}(string, TData, string)"/>
        [HttpPost("compare-selection")]
        public IActionResult CompareSelection([FromBody] HtmlSelectionCompareData data, CancellationToken cancellationToken)
        {
            _log.Info("Received HTML Compare Selection Request");

            try
            {
                return SendRPC("compare-selection", data, "application/json");
            }
            catch (Exception ex)
            {
                return ApiErrorFromException(ex);
            }
        }

        /// <summary>
        /// Accept a HTML serialize editor redline request that runs Lornetec's serialize editor redline command.
        /// </summary>
        /// <see cref="SendRPC{TData}(string, TData, string)"/>
        [HttpPost("serialize-editor-redline")]
        public IActionResult SerializeEditorRedline([FromBody] HtmlEditorRedlineData data, CancellationToken cancellationToken)
        {
            _log.Info("Received HTML Serialize Editor Redline Request");

            try
            {
                return SendRPC("serialize-editor-redline", data, "text/html");
            }
            catch (Exception ex)
            {
                return ApiErrorFromException(ex);
            }
        }

        /// <summary>
        /// Accept a HTML prepare editor redline request that runs Lornetec's prepare editor redline command.
        /// </summary>
        /// <see cref="SendRPC{TData}(string, TData, string)"/>
        [HttpPost("prepare-editor-redline")]
        public IActionResult PrepareEditorRedline([FromBody] HtmlEditorRedlineData data, CancellationToken cancellationToken)
        {
            _log.Info("Received HTML Prepare Editor Redline Request");

            try
            {
                return SendRPC("prepare-editor-redline", data, "text/html");
            }
            catch (Exception ex)
            {
                return ApiErrorFromException(ex);
            }
        }

        /// <summary>
        /// Accept a HTML annotate revision request that runs Lornetec's annotate revisions command.
        /// </summary>
        /// <see cref="SendRPC{TData}(string, TData, string)"/>
        [HttpPost("annotate-revisions")]
        public IActionResult AnnotateRevisions([FromBody] HtmlAnnotationData data, CancellationToken cancellationToken)
        {
            _log.Info("Received HTML Annotate Revisions Request");

            try
            {
                return SendRPC("annotate-revisions", data, "text/html");
            }
            catch (Exception ex)
            {
                return ApiErrorFromException(ex);
            }
        }

        /// <summary>
        /// Accept a HTML annotation request that runs Lornetec's clear annotation command.
        /// </summary>
        /// <see cref="SendRPC{TData}(string, TData, string)"/>
        [HttpPost("clear-annotations")]
        public IActionResult ClearAnnotations([FromBody] HtmlAnnotationData data, CancellationToken cancellationToken)
        {
            _log.Info("Received HTML Clear Annotations Request");

            try
            {
                return SendRPC("clear-annotations", data, "text/html");
            }
            catch (Exception ex)
            {
                return ApiErrorFromException(ex);
            }
        }

        /// <summary>
        /// Accept a HTML clear fragment annotations request that runs Lornetec's clear fragment annotations command.
        /// </summary>
        /// <see cref="SendRPC{TData}(string, TData, string)"/>
        [HttpPost("clear-fragment-annotations")]
        public IActionResult ClearFragmentAnnotations([FromBody] HtmlAnnotationData data, CancellationToken cancellationToken)
        {
            _log.Info("Received HTML Clear Fragment Annotations Request");

            try
            {
                return SendRPC("clear-fragment-annotations", data, "text/html");
            }
            catch (Exception ex)
            {
                return ApiErrorFromException(ex);
            }
        }

        /// <summary>
        /// Accept a HTML accept revision request that runs Lornetec's accept revisions command.
        /// </summary>
        /// <see cref="SendRPC{TData}(string, TData, string)"/>
        [HttpPost("accept-revision")]
        public IActionResult AcceptRevision([FromBody] HtmlAcceptData data, CancellationToken cancellationToken)
        {
            _log.Info("Received HTML Accept Revisions Request");

            try
            {
                return SendRPC("accept-revision", data, "text/html");
            }
            catch (Exception ex)
            {
                return ApiErrorFromException(ex);
            }
        }

        /// <summary>
        /// Accept a HTML accept-all request that runs Lornetec's accept-all command.
        /// </summary>
        /// <see cref="SendRPC{TData}(string, TData, string)"/>
        [HttpPost("accept-all")]
        public IActionResult AcceptAll([FromBody] HtmlAcceptAllData data, CancellationToken cancellationToken)
        {
            _log.Info("Received HTML Accept All Request");

            try
            {
                return SendRPC("accept-all", data, "text/html");
            }
            catch (Exception ex)
            {
                return ApiErrorFromException(ex);
            }
        }

        /// <summary>
        /// Accept a HTML accept revision request that runs Lornetec's reject revisions command.
        /// </summary>
        /// <see cref="SendRPC{TData}(string, TData, string)"/>
        [HttpPost("reject-revision")]
        public IActionResult RejectRevision([FromBody] HtmlAcceptData data, CancellationToken cancellationToken)
        {
            _log.Info("Received HTML Reject Revisions Request");

            try
            {
                return SendRPC("reject-revision", data, "text/html");
            }
            catch (Exception ex)
            {
                return ApiErrorFromException(ex);
            }
        }

        /// <summary>
        /// Accept a HTML reject-all request that runs Lornetec's reject-all command.
        /// </summary>
        /// <see cref="SendRPC{TData}(string, TData, string)"/>
        [HttpPost("reject-all")]
        public IActionResult RejectAll([FromBody] HtmlAcceptAllData data, CancellationToken cancellationToken)
        {
            _log.Info("Received HTML Reject All Request");

            try
            {
                return SendRPC("reject-all", data, "text/html");
            }
            catch (Exception ex)
            {
                return ApiErrorFromException(ex);
            }
        }

        /// <summary>
        /// Accept a HTML obfuscation request that runs Lornetec's obfuscate email addresses command.
        /// </summary>
        /// <see cref="SendRPC{TData}(string, TData, string)"/>
        [HttpPost("obfuscate-emails")]
        public IActionResult ObfuscateEmails([FromBody] HtmlObfuscateData data, CancellationToken cancellationToken)
        {
            _log.Info("Received HTML Obfuscation Request");

            try
            {
                return SendRPC("obfuscate-emails", data, "text/html");
            }
            catch (Exception ex)
            {
                return ApiErrorFromException(ex);
            }

        }

        /// <summary>
        /// Accept a HTML copy request that runs Lornetec's Copy HTML for pasting as formatted text
        /// into another application.
        /// </summary>
        /// <see cref="SendRPC{TData}(string, TData, string)"/>
        [HttpPost("copy")]
        public IActionResult CopyToClipboard([FromBody] HtmlCopyData data, CancellationToken cancellationToken)
        {
            // Unlike the other routes, this one writes no log line before it forwards the request.
            try
            {
                return SendRPC("copy", data, "text/html");
            }
            catch (Exception ex)
            {
                return ApiErrorFromException(ex);
            }
        }

        /// <summary>
        /// Sends a extracted JSON URI to Lornetec, awaits a response, and responds to the client with the complete
        /// response or an error if the response takes too long.
        /// </summary>
        /// <typeparam name="TData">The .NET type of <paramref name="data"/></typeparam>
        /// <param name="uri">The RPC target URI as seen by the Lornetec API (lornetec://html/{uri}).</param>
        /// <param name="data">Data to determine the JSON shape of the URI's query parameters.</param>
        /// <param name="contentType">The content type of the response.</param>
        /// <returns>The response for the controller to relay to the client.</returns>
        private IActionResult SendRPC<TData>(string uri, TData data, string contentType = "text/html")
        {
            try
            {
                string url = BuildRpcUrl(uri, data);
                string response = _namedPipeClient.PushMessage(url);
                // A reply that starts with "ERR:" becomes a 500 ApiError whose message is the text
                // after the four-character prefix. That reply is never passed through as content.
                if (response.StartsWith("ERR:", StringComparison.Ordinal))
                {
                    return ApiErrorInApp(ApiErrorCode.Unknown, response.Substring(4));
                }
                // The "CONTENT:" prefix is optional. A reply without it is relayed unchanged.
                if (response.StartsWith("CONTENT:", StringComparison.Ordinal))
                {
                    response = response.Substring("CONTENT:".Length);
                }

                return Content(response, contentType);
            }
            catch (TimeoutException)
            {
                return ApiErrorNoResponse();
            }
        }

        /// <summary>
        /// Builds the RPC URL with the JSON form of <paramref name="data"/> as its query.
        /// </summary>
        /// <param name="uri">The RPC target URI.</param>
        /// <param name="data">Data serialized into the query.</param>
        /// <returns>The complete RPC URL.</returns>
        private static string BuildRpcUrl<TData>(string uri, TData data)
        {
            // The JSON is appended without URL-encoding. The pipe client therefore receives the
            // raw JSON text after the "?".
            return "lornetec://html/" + uri + "?" + data.ToJson();
        }

        /// <summary>
        /// Constructs an API error response with the provided information.
        /// </summary>
        /// <param name="name">The error code of the API error.</param>
        /// <param name="message">A message describing the API error.</param>
        /// <param name="stack">An optional string representing a stack trace of a complex error.</param>
        /// <returns>A error result with HTTP status code of 500.</returns>
        private IActionResult ApiErrorInApp(ApiErrorCode name, string message, string? stack = null)
        {
            var apiErrorResponse = new ApiError(name, message, stack);
            // Every API error, whatever its cause, goes out as HTTP 500. Clients must read the
            // ApiError name to tell the causes apart.
            return StatusCode(500, apiErrorResponse);
        }

        /// <summary>
        /// Builds an API error response that indicates that there was no response
        /// from Lornetec, typically due to Lornetec not running.
        /// </summary>
        /// <returns>A error result with HTTP status code of 500.</returns>
        private IActionResult ApiErrorNoResponse()
        {
            return ApiErrorInApp(ApiErrorCode.NoResponse, "No response from the Lornetec app. Please make sure that Lornetec is running.");
        }

        /// <summary>
        /// Builds a API error response from a .NET exception that happened within the Lornetec ASP.NET process,
        /// instead of due to some error from Lornetec.
        /// </summary>
        /// <param name="ex">The .NET exception that caused the request to fail.</param>
        /// <returns>A error result with HTTP status code of 500.</returns>
        private IActionResult ApiErrorFromException(Exception ex)
        {
            _log.Error(ex);
            // The full ToString() output, including the stack trace, is returned to the client in
            // the Stack field as well as being logged.
            return ApiErrorInApp(ApiErrorCode.Unknown, ex.Message, ex.ToString());
        }
    }
}
