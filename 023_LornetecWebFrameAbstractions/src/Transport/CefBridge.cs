using log4net;

namespace Lornetec.WebFrame.Abstractions.Transport;

/// <summary>
/// NET Bridge implementation for cefsharp.
/// The implementation needs to name the method 'Send'.
/// </summary>
public class CefBridge
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(CefBridge));
    private readonly TransportHost _transportHost;

    /// <summary>
    /// Every message received from the page is forwarded to this host.
    /// </summary>
    public CefBridge(TransportHost transportHost)
    {
        _transportHost = transportHost;
    }

    /// <summary>
    /// Receiver callback for message coming from the JavaScript side
    /// </summary>
    /// <param name="json">The raw JSON string</param>
    public void Send(string json)
    {
        // The full raw payload is logged at debug level.
        Log.Debug("CefBridge.Send received: " + json);
        _transportHost.HandleMessage(json);
    }
}
