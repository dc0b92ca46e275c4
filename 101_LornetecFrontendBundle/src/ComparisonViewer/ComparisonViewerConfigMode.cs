/*
 * Declares the two layout choices, Inline and SideBySide, for the comparison viewer.
 */
namespace Lornetec.FrontendBundle.ComparisonViewer
{
    public enum ComparisonViewerConfigMode
    {
        Inline,
        SideBySide,
    }
}
