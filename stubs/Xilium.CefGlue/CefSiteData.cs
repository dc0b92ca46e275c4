// Stand-in for Xilium.CefGlue (the CEF package is not served): the task, focus, DevTools and cookie
// types the code calls. No CEF UI thread, DevTools agent or cookie store exists behind them, so
// every request reports that CEF refused it.
namespace Xilium.CefGlue;

public enum CefThreadId
{
    UI = 0,
}

public abstract class CefTask : CefBaseObject
{
    protected abstract void Execute();
}

public sealed class CefTaskRunner : CefBaseObject
{
    public static CefTaskRunner GetForThread(CefThreadId threadId) => new();

    /// <summary>There is no CEF thread to run on: the task is not queued.</summary>
    public bool PostTask(CefTask task) => false;
}

public sealed class CefRegistration : CefBaseObject
{
}

public enum CefFocusSource
{
    Navigation = 0,
    System = 1,
}

public abstract class CefFocusHandler : CefBaseObject
{
    protected virtual bool OnSetFocus(CefBrowser browser, CefFocusSource source) => false;
}

public abstract class CefDevToolsMessageObserver : CefBaseObject
{
    protected virtual bool OnDevToolsMessage(CefBrowser browser, nint message, int messageSize) => false;

    protected virtual void OnDevToolsMethodResult(CefBrowser browser, int messageId, bool success, nint result, int resultSize) { }

    protected virtual void OnDevToolsEvent(CefBrowser browser, string method, nint parameters, int parametersSize) { }

    protected virtual void OnDevToolsAgentAttached(CefBrowser browser) { }

    protected virtual void OnDevToolsAgentDetached(CefBrowser browser) { }
}

public sealed class CefCookie
{
    public string Name { get; set; }

    public string Value { get; set; }

    public string Domain { get; set; }

    public string Path { get; set; }
}

public abstract class CefCookieVisitor : CefBaseObject
{
    protected abstract bool Visit(CefCookie cookie, int count, int total, out bool delete);
}

public sealed class CefCookieManager : CefBaseObject
{
    public static CefCookieManager GetGlobal(CefCompletionCallback callback) => new();

    /// <summary>There is no cookie store: the visit is refused.</summary>
    public bool VisitAllCookies(CefCookieVisitor visitor) => false;
}

public abstract class CefCompletionCallback : CefBaseObject
{
    protected abstract void OnComplete();
}
