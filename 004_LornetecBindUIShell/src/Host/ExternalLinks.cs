using System.Diagnostics.CodeAnalysis;
using Lornetec.Bind.Engine;

namespace Lornetec.Bind.UI.Shell.Host;

/// <summary>
///     Opens an outside link in the user's own browser.
///     <para>
///         A popup is taken over here rather than opened in a window of CEF's own.
///     </para>
/// </summary>
public sealed class ExternalLinks
{
    private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(ExternalLinks));

    private readonly Action<Uri> _launch;

    public ExternalLinks(Action<Uri> launch)
    {
        _launch = launch;
    }

    /// <summary>Whether a url names an outside destination. Allow-listed by scheme, never blocklisted.</summary>
    public static bool IsExternal(string url, [NotNullWhen(true)] out Uri? uri)
    {
        uri = null;
        // http and https need a host; mailto is taken as is, and every other scheme fails.
        return Uri.TryCreate(url, UriKind.Absolute, out var target) &&
               target.Scheme switch
               {
                   var s when (s == Uri.UriSchemeHttps || s == Uri.UriSchemeHttp) => target.Host.Length > 0,
                   var s when s == Uri.UriSchemeMailto => true,
                   _ => false
               } &&
               (uri = target) != null;
    }

    /// <summary>Opens an outside link in the user's own browser; anything else refuses loudly.</summary>
    public void Open(string url)
    {
        if (!IsExternal(url, out var uri))
        {
            // A direct open refuses with an error the caller sees; a popup is dropped with only a
            // log line.
            throw new BindQueryException("notExternal", null);
        }

        _launch(uri);
    }

    /// <summary>
    ///     A page's popup, taken over on the shell: opened in the user's own browser when it is an outside
    ///     link of an allow-listed scheme, and dropped otherwise.
    /// </summary>
    public void OpenPopup(string url)
    {
        if (IsExternal(url, out var uri))
        {
            _launch(uri);
            return;
        }

        // Scheme only, never the URI the page asked with.
        Log.Warn($"Refused a popup that isn't http, https or mailto ({(Uri.TryCreate(url, UriKind.Absolute, out var target) ? target.Scheme : "relative")}).");
    }
}
