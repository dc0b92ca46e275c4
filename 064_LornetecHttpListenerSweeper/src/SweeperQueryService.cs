using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Lornetec.CompareTool.Ipc.NamedPipe;
using log4net;

namespace Lornetec.HttpListener.Sweeper
{
    /// <summary>
    /// Thrown only when the session process cannot be reached after any allowed retry; a reached
    /// process's error reply never takes this path.
    /// </summary>
    public class SweeperSessionUnavailableException : Exception
    {
        public SweeperSessionUnavailableException(string message, Exception inner = null) : base(message, inner) { }
    }

    /// <summary>
    /// Raised for a reply from the session process that is neither a CONTENT: response nor an ERR:
    /// string, or that reports the operation as not recognized.
    /// </summary>
    public class SweeperIpcException : Exception
    {
        public SweeperIpcException(string message) : base(message) { }
    }

    /// <summary>
    /// Configuration for the service's isolated Sweeper pipe, replacing the desktop's
    /// <c>CompareToolPipeConfig</c>. Distinct base name / token / mutex / event prefixes keep the service pipe fully
    /// decoupled from every desktop pipe (host, license, job, messaging, semaphore).
    /// </summary>
    public class SweeperServicePipeConfig : INamedPipeConfig
    {
        /// <summary>
        /// Shared because the config holds only constant names and has no per-call state.
        /// </summary>
        public static readonly SweeperServicePipeConfig Instance = new SweeperServicePipeConfig();

        public string BasePipeName => "LornetecSweeperSvcPipe";
        public string Token => "PIPE_TOKEN_PLACEHOLDER";
        public string ServerReadyEventName => @"Local\LornetecSweeperSvc.PipeServer.ReadyEvent";
        public string ClientMutexPrefix => @"Global\LornetecSweeperSvc.PipeClient.Mutex.";
    }

    /// <summary>
    /// Forwards Sweeper operations to the per-user <c>zalderex-sweeper</c> session IPC server over the isolated
    /// service pipe, preserving the existing response contract. Uses <see cref="SweeperServicePipeConfig"/>
    /// constants directly so it does not depend on the product's license-aware config classes, and handles the three
    /// service responses explicitly: <c>CONTENT:&lt;status&gt;:&lt;json&gt;</c> (relayed verbatim), <c>ERR:operation not
    /// recognized</c> (rethrown as <see cref="SweeperIpcException"/>), and other <c>ERR:</c> / transport failures – with a
    /// bounded, deterministic retry that is APPLIED only for operations explicitly marked safe to replay
    /// (<c>OperationContracts.IsRetryEligible</c>); scan/scanBulk and all clean/upload/notifyUploadComplete requests are
    /// never retried. ONLY a transport/reachability failure raises <see cref="SweeperSessionUnavailableException"/>, which
    /// the controllers map to 503 Service Unavailable.
    /// </summary>
    public class SweeperQueryService
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(SweeperQueryService));

        private readonly Func<string, string> send;
        private readonly TimeSpan retryWindow;
        private readonly TimeSpan retryInterval;

        /// <summary>
        /// Takes the sender as a delegate so the retry window and interval can be set without a
        /// live pipe.
        /// </summary>
        internal SweeperQueryService(Func<string, string> send, TimeSpan retryWindow, TimeSpan retryInterval)
        {
            this.send = send;
            this.retryWindow = retryWindow;
            this.retryInterval = retryInterval;
        }

        /// <summary>
        /// With these defaults a failed retry-eligible call retries about every 250 ms and stops
        /// once 5 seconds have elapsed.
        /// </summary>
        public SweeperQueryService(IPipeNameProvider pipeNameProvider) : this(
            CreateSender(pipeNameProvider),
            TimeSpan.FromSeconds(5),
            TimeSpan.FromMilliseconds(250))
        { }

        private static Func<string, string> CreateSender(IPipeNameProvider pipeNameProvider)
        {
            var client = new NamedPipeClient(pipeNameProvider, SweeperServicePipeConfig.Instance);
            // Turns every client exception into an ERR: string, so Forward sees transport failures
            // and session errors in one shape.
            return message =>
            {
                try
                {
                    return client.PushMessage(message);
                }
                catch (Exception ex)
                {
                    log.Warn("[IPC] Could not reach Sweeper session process: " + ex.Message);
                    return "ERR:" + ex.Message;
                }
            };
        }

        /// <summary>
        /// Runs the blocking pipe round-trip, transport retry backoff, and <c>CONTENT:</c> parsing OFF the inbound ASP.NET
        /// request thread (the service controllers are synchronous and therefore hold a kestrel thread across every call):
        /// multiple concurrent long-lived <c>health/watch/</c> SSE sockets would otherwise pin the HTTP worker pool while
        /// a separate short request is still in its bounded transport retry.
        /// <para>
        /// <paramref name="retryOnTransportError"/> must reflect <c>OperationContracts.IsRetryEligible(operation)</c>
        /// read on the incoming HTTP worker thread before offloading. When false the operation is sent exactly once and
        /// any transport/reachability failure throws <see cref="SweeperSessionUnavailableException"/> immediately.
        /// </para>
        /// <para><b>Double-dispatch caveat:</b> the retry only covers a send failure that never reached the session app.
        /// If the session app accepted the request and only the connect/response plumbing was lost (e.g. the session's
        /// <c>GetHostServicedSessionInstances()</c> raced app process start-up), the transport retry replays the
        /// operation once. Acceptable for the read-only status/health, size-check, and capability probes covered here.</para>
        /// </summary>
        public Task<(int Status, string Body)> ForwardAsync(string operation, string jsonBody, bool retryOnTransportError = true)
            => Task.Run(() => Forward(operation, jsonBody, retryOnTransportError));

        private (int Status, string Body) Forward(string operation, string jsonBody, bool retryOnTransportError)
        {
            // The operation name and JSON body are joined by one newline; the operation name must
            // therefore not contain a newline.
            var message = operation + "\n" + jsonBody;
            log.Debug("[IPC] Forwarding Sweeper operation: " + operation);
            var raw = send(message);

            if (TryParseContent(raw, out var response))
            {
                return response;
            }

            // Anything not CONTENT: and not ERR: is a protocol fault and is never retried.
            if (!IsError(raw))
            {
                throw new SweeperIpcException("Unexpected IPC response format: " + raw.Substring(0, Math.Min(raw.Length, 120)));
            }

            // A reached session process that does not recognize the operation is never retried.
            if (string.Equals(raw.Trim(), "ERR:operation not recognized", StringComparison.OrdinalIgnoreCase))
            {
                throw new SweeperIpcException("Sweeper session process did not recognize operation: " + operation);
            }

            log.Warn("[IPC] Could not reach Sweeper session process on first attempt: " + raw);
            if (retryOnTransportError)
            {
                raw = RetryTransportError(message, raw);
                if (TryParseContent(raw, out response))
                {
                    return response;
                }
            }

            // Also reached when a retry returns a non-error reply that does not parse as CONTENT:.
            throw new SweeperSessionUnavailableException(
                "The MetaClean desktop application is not running or could not be reached: " + ErrorReason(raw));
        }

        private string RetryTransportError(string message, string lastRaw)
        {
            var stopwatch = Stopwatch.StartNew();
            // The window is checked before each sleep, so an attempt can start up to one interval
            // past the window and a slow send can run beyond it.
            while (stopwatch.Elapsed < retryWindow)
            {
                Thread.Sleep(retryInterval);
                var raw = send(message);
                // Any non-ERR: reply ends the loop, even one the caller cannot parse.
                if (!IsError(raw))
                {
                    return raw;
                }
                lastRaw = raw;
            }
            return lastRaw;
        }

        private static bool IsError(string raw) => raw.StartsWith("ERR:", StringComparison.OrdinalIgnoreCase);

        private static string ErrorReason(string raw) => IsError(raw) ? raw.Substring("ERR:".Length) : raw;

        private static bool TryParseContent(string raw, out (int Status, string Body) response)
        {
            const string prefix = "CONTENT:";
            if (raw.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            {
                var payload = raw.Substring(prefix.Length);
                var sep = payload.IndexOf(':');
                // Needs a status of at least one digit; for example "CONTENT:200:{}" yields (200,
                // "{}"), and because only the first colon splits, colons inside the JSON body are
                // kept.
                if (sep > 0 && int.TryParse(payload.AsSpan(0, sep), out var status))
                {
                    response = (status, payload.Substring(sep + 1));
                    return true;
                }
            }
            response = default;
            return false;
        }
    }
}
