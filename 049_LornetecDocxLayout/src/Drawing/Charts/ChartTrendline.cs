using DocumentFormat.OpenXml;

namespace Lornetec.Docx.Layout.Drawing.Charts;

/// <summary>Parsed <c>c:trendline</c> rider: curve kind and parameters, plus the optional R² / equation text.</summary>
internal sealed record ChartTrendline(
    ChartTrendlineKind Kind,
    int Order, int Period,
    double Forward, double Backward, double? Intercept,
    bool DisplayRSquared, bool DisplayEquation,
    OpenXmlElement? ShapeProperties, ChartTrendlineLabel? Label);
