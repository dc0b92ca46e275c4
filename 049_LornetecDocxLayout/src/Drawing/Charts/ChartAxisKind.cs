/*
 * Four axis kinds numbered 0 to 3: category, value, date and series.
 */
namespace Lornetec.Docx.Layout.Drawing.Charts;

internal enum ChartAxisKind
{
    Category = 0,
    Value = 1,
    Date = 2,
    Series = 3,
}
