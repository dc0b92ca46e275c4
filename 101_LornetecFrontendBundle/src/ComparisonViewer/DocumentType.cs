/*
 * Declares three document kinds, Document, Workbook and Slides, for the comparison viewer.
 */
namespace Lornetec.FrontendBundle.ComparisonViewer
{
    public enum DocumentType
    {
        Document,
        Workbook,
        Slides,
    }
}
