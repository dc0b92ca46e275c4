using System.Reflection;
using log4net;

namespace Lornetec.FrontendBundle.Transport
{
    /// <summary>
    /// CefSharp-specific transport bridge that routes messages to TransportHost.
    /// This adapter receives messages from the browser and forwards them to the
    /// TransportHost.
    ///
    /// IMPORTANT: This class does NOT execute JavaScript directly - it only
    /// routes incoming messages to TransportHost which handles all outbound
    /// communication through the injected execute script callback.
    /// </summary>
    public class CefBridge
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod()?.DeclaringType);

        private readonly TransportHost _transportHost;

        /// <summary>
        /// Every message received from the browser is passed unchanged to this host.
        /// </summary>
        public CefBridge(TransportHost transportHost)
        {
            _transportHost = transportHost;
        }

        /// <summary>
        /// Parsing and error handling happen in TransportHost.HandleMessage, so malformed JSON is
        /// logged there and does not reach the browser callback.
        /// </summary>
        public void Send(string json)
        {
            _transportHost.HandleMessage(json);
        }
    }
}
