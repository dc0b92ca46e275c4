using System.Net;
using System.Net.Http;
using System.Text;
using System.Web.Http;

namespace Lornetec.HttpListener.Common
{
    /// <summary>
    /// FallbackController to Handle Unmatched Routes and Respond with 404
    /// </summary>
    public class FallbackController : ApiController
    {
        /// <summary>
        /// Handles Unmatched Routes and Returns 404 
        /// </summary>
        /// <returns>HttpResponseMessage with 404 Status</returns>
        [HttpDelete]
        [HttpGet]
        [HttpPatch]
        [HttpOptions]
        [HttpPost]
        [HttpPut]
        public HttpResponseMessage HandleUnmatchedRoute()
        {
            // The body is sent as UTF-8 plain text, so clients get a readable message instead of
            // the framework's default not-found content.
            return new HttpResponseMessage(HttpStatusCode.NotFound)
            {
                Content = new StringContent(
                    "The requested resource was not found.",
                    Encoding.UTF8,
                    "text/plain"
                )
            };
        }
    }
}
