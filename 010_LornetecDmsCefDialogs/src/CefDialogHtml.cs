/*
 * In-memory HTML loaded at about:blank, with Origin built from only the fake URL's scheme and
 * authority.
 */
namespace Lornetec.Dms.CefDialogs;

public sealed record CefDialogHtml(
    string Html,
    Uri FakeUrl,
    IReadOnlyList<CefDialogResource> Resources
) : CefDialogContent(new Uri(FakeUrl.GetLeftPart(UriPartial.Authority)))
{
    internal override string InitialAddress => "about:blank";
}
