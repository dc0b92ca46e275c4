using System;
using log4net;

namespace Lornetec.WebFrame.Transport
{
    /// <summary>
    /// Object exposed to JavaScript via CefSharp binding.
    /// This provides the bridge between JavaScript and C#.
    /// </summary>
    public class CefBridge
    {
        /// <summary>
        /// Instances are bound into the browser so page script can call Send with a JSON message.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(CefBridge));
        private readonly TransportHost transportHost;

        public CefBridge(TransportHost transportHost)
        {
            this.transportHost = transportHost;
        }

        /// <summary>
        /// Called from JavaScript to send messages to C#.
        /// </summary>
        public void Send(string json)
        {
            // The whole raw message is logged at debug level, so large payloads appear in full.
            log.Debug("CefBridge.Send received: " + json);
            // Parsing and dispatch run on whatever thread CefSharp uses for the bound call.
            transportHost.HandleMessage(json);
        }
    }
}
