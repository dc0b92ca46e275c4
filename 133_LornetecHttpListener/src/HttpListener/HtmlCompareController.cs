using System;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Web.Http;
using System.Web.Http.Results;
using Lornetec.CompareTool.Ipc.NamedPipe;
using Lornetec.HttpListener.Outlook;
using Lornetec.Html.Compare;
using Lornetec.Utilities.NetStandard.Extensions;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Lornetec.HttpListener.HttpListener;

[RoutePrefix("html")]
public class HtmlCompareController : ApiController
{
  private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
  /// <summary>
  /// Created per controller instance from the injected name provider; shared by Version and every
  /// pipe-backed action.
  /// </summary>
  private readonly NamedPipeClient _namedPipeClient;

  public HtmlCompareController(IPipeNameProvider pipeNameProvider)
  {
    _namedPipeClient = new NamedPipeClient(pipeNameProvider);
  }

  [HttpGet]
  [Route("version")]
  public IHttpActionResult Version()
  {
    // A failed connection probe yields the NoResponse error instead of the version, so a 200 here
    // means the pipe was reachable when the check ran.
    if (!_namedPipeClient.CanConnect()) { return NoResponseError(); }
    return Json(new { version = 1 });
  }

  [HttpPost]
  [Route("compare")]
  public IHttpActionResult Compare([FromBody] HtmlCompareData data, CancellationToken cancellationToken)
  {
    Log.Info("Received HTML Compare Request");

    try
    {
      // Exceptions other than timeouts escape BuildResponseMessage and become a 500 with stack
      // here; each action below follows the same pattern.
      return BuildResponseMessage("compare", data);
    }
    catch (Exception e) { return Error(e); }
  }

  [HttpPost]
  [Route("annotate-revisions")]
  public IHttpActionResult AnnotateRevisions([FromBody] HtmlAnnotationData data, CancellationToken cancellationToken)
  {
    Log.Info("Received HTML Annotate Revisions Request");

    try
    {
      return BuildResponseMessage("annotate-revisions", data);
    }
    catch (Exception e) { return Error(e); }
  }

  [HttpPost]
  [Route("clear-annotations")]
  public IHttpActionResult ClearAnnotations([FromBody] HtmlAnnotationData data, CancellationToken cancellationToken)
  {
    Log.Info("Received HTML Clear Annotations Request");

    try
    {
      return BuildResponseMessage("clear-annotations", data);
    }
    catch (Exception e) { return Error(e); }
  }

  [HttpPost]
  [Route("accept-revision")]
  public IHttpActionResult AcceptRevision([FromBody] HtmlAcceptData data, CancellationToken cancellationToken)
  {
    Log.Info("Received HTML Accept Revisions Request");

    try
    {
      return BuildResponseMessage("accept-revision", data);
    }
    catch (Exception e) { return Error(e); }
  }

  [HttpPost]
  [Route("accept-all")]
  public IHttpActionResult AcceptAll([FromBody] HtmlAcceptAllData data, CancellationToken cancellationToken)
  {
    Log.Info("Received HTML Accept All Request");

    try
    {
      return BuildResponseMessage("accept-all", data);
    }
    catch (Exception e) { return Error(e); }
  }

  [HttpPost]
  [Route("reject-revision")]
  public IHttpActionResult RejectRevision([FromBody] HtmlAcceptData data, CancellationToken cancellationToken)
  {
    Log.Info("Received HTML Reject Revisions Request");

    try
    {
      return BuildResponseMessage("reject-revision", data);
    }
    catch (Exception e) { return Error(e); }
  }

  [HttpPost]
  [Route("reject-all")]
  public IHttpActionResult RejectAll([FromBody] HtmlAcceptAllData data, CancellationToken cancellationToken)
  {
    Log.Info("Received HTML Reject All Request");

    try
    {
      return BuildResponseMessage("reject-all", data);
    }
    catch (Exception e) { return Error(e); }
  }

  [HttpPost]
  [Route("obfuscate-emails")]
  public IHttpActionResult ObfuscateEmails([FromBody] HtmlObfuscateData data, CancellationToken cancellationToken)
  {
    Log.Info("Received HTML Obfuscation Request");

    try
    {
      return BuildResponseMessage("obfuscate-emails", data);
    }
    catch (Exception e) { return Error(e); }
  }

  [HttpPost]
  [Route("copy")]
  public IHttpActionResult CopyToClipboard([FromBody] HtmlCopyData data, CancellationToken cancellationToken)
  {
    try
    {
      // This action does not use the named pipe; a null body or a writer failure lands in the
      // catch and becomes a 500.
      OutlookClipboardWriter.WriteToClipBoard(data.HeadContent, data.BodyContent);
      return Ok();
    }
    catch (Exception e) { return Error(e); }
  }

  /// <summary>
  /// Generic so each action's request type passes unchanged into BuildUrl; TimeoutException maps to
  /// NoResponse, while other exceptions propagate to the calling action.
  /// </summary>
  private ResponseMessageResult BuildResponseMessage<T>(string endpoint, T data)
  {
    try
    {
      var query = BuildUrl(endpoint, data);
      var response = _namedPipeClient.PushMessage(query);

      // The ordinal comparison makes the prefix check exact and culture-independent. Substring(4)
      // drops exactly the four prefix characters, so a reply of "ERR:bad input" becomes the
      // message "bad input".
      if (response.StartsWith("ERR:", StringComparison.Ordinal))
      {
        return Error(
          errorCode: ApiErrorCode.Unknown,
          message: response.Substring(4),
          stack: null);
      }

      // Success response
      return ResponseMessage(new HttpResponseMessage(HttpStatusCode.OK)
      {
        Content = new StringContent(response, Encoding.UTF8, "text/html")
      });
    }
    catch (TimeoutException)
    {
      return NoResponseError();
    }
  }

  private static string BuildUrl<T>(string verb, T data) => $"lornetec://html/{verb}?{data.ToJson()}";

  /// <summary>
  /// Every failure path in this controller ends here with status 500 whatever the error code, and
  /// the ApiError is serialized as application/json.
  /// </summary>
  private ResponseMessageResult Error(ApiErrorCode errorCode, string message, string stack = null)
  {
    var apiError = new ApiError(errorCode, message, stack);
    return ResponseMessage(new HttpResponseMessage(HttpStatusCode.InternalServerError)
    {
      Content = new StringContent(apiError.ToJson(), Encoding.UTF8, "application/json")
    });
  }

  /// <summary>
  /// Stack is null because there is no local exception to report.
  /// </summary>
  private ResponseMessageResult NoResponseError() =>
    Error(
      errorCode: ApiErrorCode.NoResponse,
      message: "No response from the Lornetec app. Please make sure that Lornetec is running.",
      stack: null);

  /// <summary>
  /// Logs the full exception, then sends both its message and its ToString() text as the stack.
  /// </summary>
  private ResponseMessageResult Error(Exception e)
  {
    Log.Error(e);
    return Error(
      errorCode: ApiErrorCode.Unknown,
      message: e.Message,
      stack: e.ToString());
  }
}

/// <summary>
/// Body of the copy action; both parts are handed as they are to OutlookClipboardWriter.
/// </summary>
public record HtmlCopyData(string HeadContent, string BodyContent);

/// <summary>
/// The attribute makes Newtonsoft.Json emit the names name, message and stack in camelCase; Stack
/// defaults to null, as in the timeout and ERR: replies.
/// </summary>
[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public record ApiError(ApiErrorCode Name, string Message, string Stack = null);
