using DocumentFormat.OpenXml;

namespace Lornetec.Docx.Layout.Drawing.Charts;

/// <summary>Manual label position / formatting for a trendline.</summary>
internal sealed record ChartTrendlineLabel(
    double? OffsetX, double? OffsetY, bool EdgeX, bool EdgeY,
    string? FormatCode, string? RichText, OpenXmlElement? TextProperties);
