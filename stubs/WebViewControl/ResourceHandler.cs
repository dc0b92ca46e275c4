// Stand-in for WebViewControl.ResourceHandler (the WebViewControl-Avalonia package is not served):
// one resource request that a BeforeResourceLoad hook answers, cancels or leaves to the browser.
using System.Text;

namespace WebViewControl;

public class ResourceHandler
{
    public ResourceHandler(string url)
    {
        Url = url;
    }

    public string Url { get; }

    /// <summary>True once the request was answered or cancelled.</summary>
    public bool Handled { get; private set; }

    public bool IsCanceled { get; private set; }

    public Stream Response { get; private set; }

    /// <summary>File extension (with its dot) the response's MIME type is taken from.</summary>
    public string ResponseExtension { get; private set; }

    public void RespondWith(Stream stream, string extension)
    {
        Response = stream;
        ResponseExtension = extension;
        Handled = true;
    }

    public void RespondWithText(string text)
    {
        RespondWith(new MemoryStream(Encoding.UTF8.GetBytes(text)), ".html");
    }

    private readonly Dictionary<string, string> _headers = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>Sets a response header; an existing one is replaced only when <paramref name="overwrite"/> is true.</summary>
    public void SetHeaderByName(string name, string value, bool overwrite)
    {
        if (overwrite || !_headers.ContainsKey(name))
        {
            _headers[name] = value;
        }
    }

    public void Cancel()
    {
        IsCanceled = true;
        Handled = true;
    }
}
