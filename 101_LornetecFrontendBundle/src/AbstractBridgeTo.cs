/*
 * Sends scripts from the host into the frontend page through the supplied executeScript action,
 * holding function calls in a FIFO queue until SetReady is called. Mount and Unmount bypass the
 * queue and run their script at once. Awaitable requests run in a loop: SubmitRequestAndWaitAsync
 * asks the request manager for an id, the manager calls back SubmitRequest to send it, and
 * OnRequestCompleted later hands the page's result back to finish the waiting task.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Lornetec.FrontendBundle
{
    public abstract class AbstractBridgeTo
    {
        protected static readonly ILog Log;
        protected readonly Action<string> _executeScript;
        protected readonly Queue<string> _messageQueue;
        protected readonly AsyncRequestManager _requestManager;
        protected bool _isReady;

        protected void ExecuteJavascriptFunctionAsync(string functionName, params object[] arguments)
        {
            // Each argument is converted by BundleUtils.Stringify and the results are joined with
            // commas, so a call with two arguments becomes name(a,b) with each part in Stringify's
            // form.
            string args = String.Join(",", arguments.Select(x => BundleUtils.Stringify(x)));

            string script = functionName + "(" + args + ")";

            SubmitToQueue(script);
        }

        void SubmitToQueue(string script)
        {
            // Running directly only when the queue is empty keeps scripts in submission order. A
            // script that arrives before SetReady, or while older ones still wait, goes to the
            // back of the queue.
            if (_isReady && _messageQueue.Count == 0) // execute it if we're ready and have emptied the queue
            {
                Log.Info("Executing submitted script");
                _executeScript(script);
            }
            else // otherwise queue it to be ran when we are
            {
                Log.Info("Enqueuing script");
                _messageQueue.Enqueue(script);
            }
        }

        protected void ProcessQueue()
        {
            if (_messageQueue.Count == 0)
            {
                Log.Info("No scripts queued");
                return;
            }

            Log.Info("Processing script queue");

            while (_messageQueue.Count > 0)
            {
                var script = _messageQueue.Dequeue();

                _executeScript(script);
            }

            Log.Info("Script queue processed");
        }

        /// <summary>
        /// The flag is never cleared, and flushing here sends everything queued before readiness in
        /// the order it arrived.
        /// </summary>
        public void SetReady()
        {
            Log.Info("Ready to execute scripts");
            _isReady = true;

            ProcessQueue();
        }

        protected AbstractBridgeTo(Action<string> executeScript)
        {
            _messageQueue = new Queue<string>();

            _executeScript = executeScript;

            _requestManager = new AsyncRequestManager(SubmitRequest);
        }

        public void Unmount()
        {
            Log.Info("Unmounting");
            _executeScript("window.toBundle.unmount()");
        }

        public void Mount(object config)
        {
            Log.Info("Mounting");

            // The config is serialized with camelCase property names and inserted directly as the
            // argument of the mount call.
            var settings = new JsonSerializerSettings
            {
                Formatting = Formatting.Indented,
                ContractResolver = new CamelCasePropertyNamesContractResolver()
            };

            var configSerialized = JsonConvert.SerializeObject(config, settings);
            _executeScript($"window.toBundle.mount({configSerialized})");
        }

        public void SubmitRequest(string requestId, string value)
        {
            // Only the log line is shortened: a 500-character value is logged as its first 200
            // characters plus "...", while the full value is still sent.
            var longValue = value.Length > 200 ? value.Substring(0, 200) + "..." : value;
            Log.Info($"Executing request {requestId} {longValue}");
            ExecuteJavascriptFunctionAsync("window.toBundle.submitRequest", requestId, value);
        }

        public void OnRequestCompleted(string requestId, List<object> result)
        {
            Log.Info($"Request {requestId} completed with {result}");
            _requestManager.OnRequestCompleted(requestId, result);
        }

        public async Task<List<object>> SubmitRequestAndWaitAsync(string value)
        {
            var longValue = value.Length > 200 ? value.Substring(0, 200) + "..." : value;
            Log.Info($"Requesting {longValue}");
            return await _requestManager.SubmitRequestAndWaitAsync(value);
        }

        static AbstractBridgeTo()
        {
            Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        }
    }
}
