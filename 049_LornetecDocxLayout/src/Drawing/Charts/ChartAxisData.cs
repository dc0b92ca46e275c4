using DocumentFormat.OpenXml; // OpenXmlElement for the shape/text payloads.

using System.Collections.Generic;

namespace Lornetec.Docx.Layout.Drawing.Charts;

/// <summary>
/// One <c>c:catAx</c> / <c>c:valAx</c>: the fully resolved surface of an axis: scaling
/// (<c>min</c>/<c>max</c>, <c>logBase</c>), units (<c>majorUnit</c>), orientation
/// (<c>orientation</c> reversed or forward), value format (<c>numFmt</c> with the
/// <c>sourceLinked</c> switch), tick-label position (<c>tickLblPos</c>), gridlines
/// (<c>majorGridlines</c>), axis line and tick-label text formatting (<c>spPr</c> + <c>txPr</c>),
/// title (<c>title</c>, manual layout inside), and visibility (<c>delete</c>); plus the
/// cross-axis reference (<c>crossAx</c>/<c>crosses</c>) and the tick-label skip stride
/// (<c>tickLblSkip</c>) that category axes carry. Scaling and number-format strings are
/// carried raw here.
/// </summary>
internal sealed record ChartAxis(
    long Id, ChartAxisKind Kind, string? Position, bool Deleted, bool Reversed,
    double? Min, double? Max, double? MajorUnit, double? LogBase,
    string? FormatCode, bool FormatSourceLinked, string? TickLabelPosition,
    OpenXmlElement? MajorGridlines, OpenXmlElement? ShapeProperties, OpenXmlElement? TextProperties,
    ChartTitle? Title, long CrossAxisId, string? Crosses, double? CrossesAt, bool CrossBetweenTicks,
    int? TickLabelSkip);

/// <summary>
/// A DrawingML chart title: the cached run text, the rich <c>c:tx/c:rich</c> for
/// styled-run emission, the title's own <c>txPr</c> (defaults for every run),
/// the overlay flag, and manual title position when present.
/// </summary>
internal sealed record ChartTitle(
    string Text, OpenXmlElement? Rich, OpenXmlElement? TextProperties, bool Overlay,
    ChartManualLayout? Layout);

/// <summary>
/// The chart legend (<c>c:legend</c>): dock position
/// (<c>r</c>/<c>l</c>/<c>t</c>/<c>b</c>/<c>tr</c>), whether it overlays the plot area
/// (<c>overlay</c>), its text properties (entry font), its manual layout (the stored
/// layout fraction), and the deleted entries (<c>legendEntry</c><c>/delete</c>).
/// </summary>
internal sealed record ChartLegend(
    string Position, bool Overlay, OpenXmlElement? TextProperties,
    ChartManualLayout? Layout, IReadOnlySet<int> DeletedEntries);
