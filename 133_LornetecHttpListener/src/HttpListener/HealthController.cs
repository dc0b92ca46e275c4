/*
 * Serves GET /health by checking whether the named pipe can be connected to and reporting that
 * alongside the executing assembly's version. The controller builds its own pipe client from the
 * injected name provider. A reachable pipe gives 200 "healthy", an unreachable one 503
 * "unhealthy", and any exception 500 "error".
 */
using System;
using System.Web.Http;
using Lornetec.CompareTool.Ipc.NamedPipe;


namespace Lornetec.HttpListener.HttpListener
{
    [RoutePrefix("health")]
    public class HealthController : ApiController
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private readonly NamedPipeClient _namedPipeClient;

        public HealthController(IPipeNameProvider pipeNameProvider)
        {
            // Web API creates a controller per request, so each health check gets a fresh pipe
            // client.
            _namedPipeClient = new NamedPipeClient(pipeNameProvider);
        }

        [Route("")]
        [HttpGet]
        public IHttpActionResult GetHealthStatus()
        {
            Log.Debug("Health check requested");

            try
            {
                var serviceVersion = GetServiceVersion();
                // This one probe sets both the status text and the HTTP code, so the two always
                // agree.
                var canConnect = _namedPipeClient.CanConnect();
                var result = new
                {
                    status = canConnect ? "healthy" : "unhealthy",
                    serviceVersion = serviceVersion,
                };

                Log.Debug($"Health check result: {result.status}");

                var statusCode = canConnect ? System.Net.HttpStatusCode.OK : System.Net.HttpStatusCode.ServiceUnavailable;

                return Content(statusCode, result);
            }
            catch (Exception ex)
            {
                Log.Error("Error during health check", ex);
                // GetServiceVersion catches its own exceptions, so building this fallback body
                // cannot throw again.
                var errorResult = new
                {
                    status = "error",
                    serviceVersion = GetServiceVersion()
                };

                return Content(System.Net.HttpStatusCode.InternalServerError, errorResult);
            }
        }

        private static string GetServiceVersion()
        {
            try
            {
                var version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
                return version?.ToString() ?? "unknown";
            }
            catch
            {
                return "unknown";
            }
        }
    }
}
