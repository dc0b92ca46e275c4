/*
 * Six trendline models numbered 0 to 5, from linear through moving average.
 */
namespace Lornetec.Docx.Layout.Drawing.Charts;

internal enum ChartTrendlineKind
{
    Linear = 0,
    Exponential = 1,
    Logarithmic = 2,
    Polynomial = 3,
    Power = 4,
    MovingAverage = 5,
}
