using DocumentFormat.OpenXml;

namespace Lornetec.Docx.Layout.Drawing.Charts;

/// <summary><c>c:manualLayout</c>: a manual layout rectangle, fractions in [0,1].
/// <c>Inner</c> selects <c>layoutTarget="inner"</c>, otherwise <c>outer</c>.</summary>
internal sealed record ChartManualLayout(double? X, double? Y, double? W, double? H, bool Inner);

/// <summary>A basic chart: the plot-area kind (via its group children), up to two axes, a
/// legend, a manual plot layout, and the formatting carried into the part list.</summary>
internal sealed record ChartSpec(
    ChartTitle? Title,
    bool AutoTitleDeleted,
    IReadOnlyList<ChartPlot> Plots,
    IReadOnlyList<ChartAxis> Axes,
    ChartLegend? Legend,
    ChartManualLayout? PlotLayout,
    OpenXmlElement? PlotAreaShapeProperties,
    OpenXmlElement? ChartAreaShapeProperties,
    OpenXmlElement? TextProperties,
    int Style)
{
    /// <summary>How blank cells are plotted (<c>c:dispBlanksAs</c>); Word's default is <c>gap</c>.</summary>
    public string DisplayBlanksAs { get; init; } = "gap";

    /// <summary>The chart's data table (<c>c:dTable</c>), when the plot area declares one.</summary>
    public ChartDataTable? DataTable { get; init; }
}

/// <summary>A chart's data table (<c>c:dTable</c>): its border and legend-key flags plus the
/// shape and text properties it is drawn with.</summary>
internal sealed record ChartDataTable(
    bool HorizontalBorders, bool VerticalBorders, bool Outline, bool Keys,
    OpenXmlElement? ShapeProperties, OpenXmlElement? TextProperties);
