/*
 * Answers GET ping with 200 and {"host_type":"desktop"}, so a caller can tell this host from the
 * middleware's "service" reply.
 */
using System.Net;
using System.Net.Http;
using System.Web.Http;
using Autofac;
using Lornetec.CompareTool.Ipc.NamedPipe;
using Lornetec.HttpListener.Common;

namespace Lornetec.HttpListener.CompareTool.Controllers
{
    [RoutePrefix("ping")]
    public class PingController : ApiController
    {
        [Route("")] 
        [HttpGet]
        public IHttpActionResult Get()
        {
            return Ok(new { host_type = "desktop" });
        }
    }
}
