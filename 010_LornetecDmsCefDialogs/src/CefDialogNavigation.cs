/*
 * Opens a remote URL, with Origin keeping only its scheme and authority.
 */
namespace Lornetec.Dms.CefDialogs;

public sealed record CefDialogNavigation(Uri Url) : CefDialogContent(new Uri(Url.GetLeftPart(
    UriPartial.Authority)))
{
    internal override string InitialAddress => Url.AbsoluteUri;
}
