/*
 * Six plot kinds numbered 0 to 5, from bar through doughnut.
 */
namespace Lornetec.Docx.Layout.Drawing.Charts;

internal enum ChartPlotKind
{
    Bar = 0,
    Line = 1,
    Area = 2,
    Scatter = 3,
    Pie = 4,
    Doughnut = 5,
}
