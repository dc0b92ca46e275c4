// Stand-in for WebViewControl.Request (the WebViewControl-Avalonia package is not served): a
// navigation the BeforeNavigate handlers may cancel before it goes out.
namespace WebViewControl;

public class Request
{
    public Request(string url)
    {
        Url = url;
    }

    public string Url { get; }

    public bool Canceled { get; private set; }

    public void Cancel()
    {
        Canceled = true;
    }
}
