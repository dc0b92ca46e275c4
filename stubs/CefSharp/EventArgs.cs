// Stand-in for the CefSharp browser event arguments the parts read (the CefSharp packages are not
// served).
namespace CefSharp;

/// <summary>
/// Unlike CefSharp's class, this one has no CanReload.
/// </summary>
public class LoadingStateChangedEventArgs : EventArgs
{
    public LoadingStateChangedEventArgs(IBrowser browser, bool canGoBack, bool canGoForward, bool isLoading)
    {
        Browser = browser;
        CanGoBack = canGoBack;
        CanGoForward = canGoForward;
        IsLoading = isLoading;
    }

    public IBrowser Browser { get; }

    public bool CanGoBack { get; }

    public bool CanGoForward { get; }

    public bool IsLoading { get; }
}

public class ConsoleMessageEventArgs : EventArgs
{
    public ConsoleMessageEventArgs(IBrowser browser, LogSeverity level, string message, string source, int line)
    {
        Browser = browser;
        Level = level;
        Message = message;
        Source = source;
        Line = line;
    }

    public IBrowser Browser { get; }

    public LogSeverity Level { get; }

    public string Message { get; }

    public string Source { get; }

    public int Line { get; }
}

public class StatusMessageEventArgs : EventArgs
{
    public StatusMessageEventArgs(IBrowser browser, string value)
    {
        Browser = browser;
        Value = value;
    }

    public IBrowser Browser { get; }

    public string Value { get; }
}

public class LoadErrorEventArgs : EventArgs
{
    public LoadErrorEventArgs(IBrowser browser, IFrame frame, CefErrorCode errorCode, string errorText, string failedUrl)
    {
        Browser = browser;
        Frame = frame;
        ErrorCode = errorCode;
        ErrorText = errorText;
        FailedUrl = failedUrl;
    }

    public IBrowser Browser { get; }

    public IFrame Frame { get; }

    public CefErrorCode ErrorCode { get; }

    public string ErrorText { get; }

    public string FailedUrl { get; }
}

public class FrameLoadStartEventArgs : EventArgs
{
    public FrameLoadStartEventArgs(IBrowser browser, IFrame frame)
    {
        Browser = browser;
        Frame = frame;
        Url = frame.Url;
    }

    public IBrowser Browser { get; }

    public IFrame Frame { get; }

    public string Url { get; }
}

/// <summary>What page script sent with CefSharp.PostMessage(message).</summary>
public class JavascriptMessageReceivedEventArgs : EventArgs
{
    public JavascriptMessageReceivedEventArgs(IBrowser browser, IFrame frame, object message)
    {
        Browser = browser;
        Frame = frame;
        Message = message;
    }

    public IBrowser Browser { get; }

    public IFrame Frame { get; }

    /// <summary>
    /// Only the raw message is kept; CefSharp's class also offers ConvertMessageTo&lt;T&gt; to
    /// convert it.
    /// </summary>
    public object Message { get; }
}

public class AddressChangedEventArgs : EventArgs
{
    public AddressChangedEventArgs(IBrowser browser, string address)
    {
        Browser = browser;
        Address = address;
    }

    public IBrowser Browser { get; }

    public string Address { get; }
}
