/*
 * Answers any request that reaches it through the six listed verbs with status 404 and the UTF-8
 * plain-text body "The requested resource was not found."
 */
using System.Net;
using System.Net.Http;
using System.Text;
using System.Web.Http;

namespace Lornetec.HttpListener.HttpListener;

public class FallbackController : ApiController
{
  [HttpGet] [HttpPut] [HttpPost] [HttpOptions] [HttpPatch] [HttpDelete]
  public HttpResponseMessage HandleUnmatchedRoute() => new(HttpStatusCode.NotFound)
  {
    Content = new StringContent(
      content: "The requested resource was not found.",
      encoding: Encoding.UTF8,
      mediaType: "text/plain")
  };
}
