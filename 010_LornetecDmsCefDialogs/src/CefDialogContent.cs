namespace Lornetec.Dms.CefDialogs;

/// <summary>
/// Origin is only scheme, host and port; path and query are dropped, so every page under one
/// authority shares an origin.
/// </summary>
public abstract record CefDialogContent(Uri Origin)
{
    /// <summary>
    /// URL that the dialog initially navigates to.
    /// </summary>
    internal abstract string InitialAddress { get; }

    /// <summary>
    /// Create dialog content backed by a remote URL.
    /// </summary>
    /// <param name="url">The URL of the page to navigate to.</param>
    public static CefDialogNavigation Navigate(Uri url) => new(url);

    /// <summary>
    /// Create dialog content backed by a static, in-memory HTML document.
    /// </summary>
    /// <param name="html">
    /// The HTML to display.
    /// </param>
    /// <param name="fakeUrl">
    /// A URL under which the content is loaded.
    /// </param>
    /// <param name="resources">
    /// If provided, a collection of resources that the content is allowed to reference.
    /// </param>
    /// <remarks>
    /// <para>
    /// The resulting document has an <i>opaque origin</i> with fixed URL
    /// <c>about:blank</c>. Any attempts in the HTML content to resolve a
    /// <i>relative reference</i> will be resolved as though the document were
    /// navigating from that URL, not the fake URL passed here.
    /// </para>
    /// </remarks>
    public static CefDialogHtml LoadHtml(
        string html,
        Uri fakeUrl,
        IReadOnlyList<CefDialogResource>? resources = null
    ) => new(html, fakeUrl, resources ?? []);
}
