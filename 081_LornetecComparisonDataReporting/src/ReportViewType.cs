/*
 * Chooses Inline or SideBySide, though ReportTable gives both views the same columns.
 */
namespace Lornetec.ComparisonData.Reporting
{
    public enum ReportViewType
    {
        Inline,
        SideBySide,
    }
}
