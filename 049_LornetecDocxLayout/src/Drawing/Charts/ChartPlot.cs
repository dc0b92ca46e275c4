using DocumentFormat.OpenXml;

namespace Lornetec.Docx.Layout.Drawing.Charts;

/// <summary>Parsed plot group — flat kind shared across every general-plot chart shape. <see cref="Kind"/> is the
/// OOXML tag mapped to <see cref="ChartPlotKind"/>; grouped kinds carry <see cref="Series"/> plus per-kind extras
/// (<see cref="Horizontal"/> for bar, <see cref="ShowMarkers"/>/<see cref="ScatterLines"/> for line/scatter,
/// <see cref="FirstSliceAngle"/> for pie/doughnut).</summary>
internal sealed record ChartPlot(
    ChartPlotKind Kind,
    bool Horizontal,
    ChartGrouping Grouping,
    bool VaryColors,
    double GapWidth,
    double Overlap,
    double HoleSizePercent,
    double FirstSliceAngle,
    bool ShowMarkers,
    bool ScatterLines,
    IReadOnlyList<ChartSeries> Series,
    ChartLabelFlags Labels,
    IReadOnlyList<long> AxisIds)
{
    /// <summary>True for the 3D variants of the chart shape.</summary>
    public bool Is3D { get; init; }
}
