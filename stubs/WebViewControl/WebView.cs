// Stand-in for WebViewControl.WebView (the WebViewControl-Avalonia package is not served).
// The control exists in the visual tree, takes its address, registered script objects and resource
// hooks, and records the script the code runs; it draws no page. The members under "Page side"
// belong to the stand-in only: they do what a loaded page would, so the C# side of a bridge runs.
using System.Reflection;
using Avalonia.Controls;
using Xilium.CefGlue.Common;

namespace WebViewControl;

public delegate void BeforeResourceLoadDelegate(ResourceHandler resourceHandler);

public delegate void JavascriptContextCreatedDelegate(string frameName);

public delegate void BeforeNavigateEventHandler(Request request);

public delegate void NavigatedEventHandler(string url, string frameName);

public delegate void LoadFailedEventHandler(string url, int errorCode, string frameName);

public delegate void ResourceLoadFailedEventHandler(string resourceUrl);

public delegate void UnhandledAsyncExceptionEventHandler(UnhandledAsyncExceptionEventArgs eventArgs);

public partial class WebView : Control, IDisposable
{
    private readonly Dictionary<string, object> _javascriptObjects = new();
    private readonly List<string> _executedScripts = new();
    private string _address;

    public event BeforeResourceLoadDelegate BeforeResourceLoad;
    public event JavascriptContextCreatedDelegate JavascriptContextCreated;
    public event BeforeNavigateEventHandler BeforeNavigate;
    public event NavigatedEventHandler Navigated;
    public event LoadFailedEventHandler LoadFailed;
    public event ResourceLoadFailedEventHandler ResourceLoadFailed;
    public event UnhandledAsyncExceptionEventHandler UnhandledAsyncException;

    /// <summary>The browser wrapper that takes the CEF handlers; it never gets a Chromium browser.</summary>
    internal BaseCefBrowser UnderlyingBrowser { get; } = new();

    public bool DisableBuiltinContextMenus { get; set; }

    /// <summary>No page is ever rendered, so the browser never reports itself initialised.</summary>
    public bool IsBrowserInitialized => UnderlyingBrowser.IsBrowserInitialized;

    public string Address
    {
        get => _address;
        set => _address = value;
    }

    public void ExecuteScript(string script)
    {
        lock (_executedScripts)
        {
            _executedScripts.Add(script);
        }
    }

    /// <summary>Binds <paramref name="objectToBind"/> as window.<paramref name="name"/>; a name is bound once.</summary>
    public void RegisterJavascriptObject(string name, object objectToBind)
    {
        lock (_javascriptObjects)
        {
            if (_javascriptObjects.ContainsKey(name))
            {
                throw new ArgumentException($"An object with the name '{name}' is already registered", nameof(name));
            }
            _javascriptObjects.Add(name, objectToBind);
        }
    }

    public void Reload() { }

    public void ShowDeveloperTools() { }

    /// <summary>Releases the browser: the script objects bound into it are let go.</summary>
    public void Dispose()
    {
        lock (_javascriptObjects)
        {
            _javascriptObjects.Clear();
        }
    }

    // ---- Page side (stand-in only) ----

    /// <summary>Every script the code has run in the view, oldest first.</summary>
    public IReadOnlyList<string> ExecutedScripts
    {
        get
        {
            lock (_executedScripts)
            {
                return _executedScripts.ToArray();
            }
        }
    }

    /// <summary>
    /// What page script does when it calls window.<paramref name="objectName"/>.<paramref name="methodName"/>(args):
    /// the method is found by name ignoring case (page code calls send, C# declares Send).
    /// </summary>
    public object InvokeJavascriptObject(string objectName, string methodName, params object[] args)
    {
        object target;
        lock (_javascriptObjects)
        {
            if (!_javascriptObjects.TryGetValue(objectName, out target))
            {
                throw new InvalidOperationException($"window.{objectName} is not registered");
            }
        }
        var method = target.GetType()
            .GetMethods(BindingFlags.Public | BindingFlags.Instance)
            .FirstOrDefault(m => string.Equals(m.Name, methodName, StringComparison.OrdinalIgnoreCase)
                                 && m.GetParameters().Length == args.Length)
            ?? throw new MissingMethodException(target.GetType().Name, methodName);
        return method.Invoke(target, args);
    }

    /// <summary>
    /// What the browser does when the main frame navigates (a link, a redirect): BeforeNavigate may
    /// cancel it; otherwise the address changes and Navigated is raised. True when it navigated.
    /// </summary>
    public bool Navigate(string url)
    {
        var request = new Request(url);
        BeforeNavigate?.Invoke(request);
        if (request.Canceled)
        {
            return false;
        }
        _address = url;
        Navigated?.Invoke(url, "");
        return true;
    }

    /// <summary>Raises what the browser raises when a frame's JavaScript context is made; "" is the main frame.</summary>
    public void RaiseJavascriptContextCreated(string frameName = "") => JavascriptContextCreated?.Invoke(frameName);

    /// <summary>Requests <paramref name="url"/> as the page would and returns the hook's answer.</summary>
    public ResourceHandler LoadResource(string url)
    {
        var handler = new ResourceHandler(url);
        BeforeResourceLoad?.Invoke(handler);
        return handler;
    }
}

public class UnhandledAsyncExceptionEventArgs : EventArgs
{
    public UnhandledAsyncExceptionEventArgs(Exception exception, string frameName)
    {
        Exception = exception;
        FrameName = frameName;
    }

    public Exception Exception { get; }

    public string FrameName { get; }

    public bool Handled { get; set; }
}
