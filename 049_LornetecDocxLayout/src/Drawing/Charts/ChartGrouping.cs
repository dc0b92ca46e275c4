/*
 * Four series groupings numbered 0 to 3, from standard through percent-stacked.
 */
namespace Lornetec.Docx.Layout.Drawing.Charts;

internal enum ChartGrouping
{
    Standard = 0,
    Clustered = 1,
    Stacked = 2,
    PercentStacked = 3,
}
