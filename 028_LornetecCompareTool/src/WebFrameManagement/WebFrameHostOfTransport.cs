using Lornetec.WPF;

namespace Lornetec.WebFrame
{
    /// <summary>
    /// Host for the bundled app that speaks <typeparamref name="TTransport"/>. The app is named after
    /// the transport type without its "Transport" suffix, so <c>LogViewerTransport</c> hosts the
    /// <c>LogViewer</c> app.
    /// </summary>
    public class WebFrameHost<TTransport> : WebFrameHost
        where TTransport : class
    {
        private const string TransportSuffix = "Transport";

        public WebFrameHost(
            bool useLocalDevServer = false,
            SafeCommand toggleDevtoolsCommand = null,
            bool useAsyncCefBridge = true,
            KeyHandler handleKey = null)
            : base(AppName, useLocalDevServer, toggleDevtoolsCommand, useAsyncCefBridge, handleKey)
        {
        }

        /// <summary>
        /// The bundled app name derived from <typeparamref name="TTransport"/>.
        /// </summary>
        public static string AppName
        {
            get
            {
                var name = typeof(TTransport).Name;
                return name.EndsWith(TransportSuffix) && name.Length > TransportSuffix.Length
                    ? name.Substring(0, name.Length - TransportSuffix.Length)
                    : name;
            }
        }
    }
}
