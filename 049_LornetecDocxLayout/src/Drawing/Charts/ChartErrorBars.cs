using DocumentFormat.OpenXml;

namespace Lornetec.Docx.Layout.Drawing.Charts;

/// <summary>Series half of <c>c:errBars</c> — the line geometry.</summary>
internal sealed record ChartErrorBars(
    IReadOnlyList<double> Plus, IReadOnlyList<double> Minus,
    bool EndCap, OpenXmlElement? ShapeProperties);
