using DocumentFormat.OpenXml;

namespace Lornetec.Docx.Layout.Drawing.Charts;

/// <summary>
/// Shared "Data Labels" / "Data Label" presentation flags used both at series level
/// (<see cref="ChartSeries.Labels"/> — the series <c>&lt;c:dLbls&gt;</c> block) and at the
/// individual-point level (<see cref="ChartPointLabel.Flags"/> — a <c>&lt;c:dLbl&gt;</c>
/// override), which carries the same child elements. <see cref="TextProperties"/> keeps the
/// raw <c>&lt;c:txPr&gt;</c> subtree.
/// </summary>
internal sealed record ChartLabelFlags(
    bool ShowValue, bool ShowCategory, bool ShowSeriesName, bool ShowPercent,
    string? Separator, string? Position, string? FormatCode, bool FormatSourceLinked,
    OpenXmlElement? TextProperties)
{
	/// <summary>No label flags: labels hidden (e.g. a <c>dLbls</c> which is just a deletion marker).</summary>
	public static ChartLabelFlags None { get; } = new(
	    ShowValue: false, ShowCategory: false, ShowSeriesName: false, ShowPercent: false,
	    Separator: ", ", Position: null, FormatCode: null, FormatSourceLinked: true,
	    TextProperties: null);

	/// <summary><c>true</c> if any natural-label flag is set — i.e. these flags render a label.</summary>
	public bool Any => ShowValue || ShowCategory || ShowSeriesName || ShowPercent;
}

/// <summary>
/// One data label override for a single data point, keyed by the point's <c>&lt;c:idx&gt;</c>.
/// <see cref="Deleted"/> marks a <c>&lt;c:delete val="1"/&gt;</c> child (the label is not visible);
/// <see cref="RichText"/> and <see cref="Flags"/> carry the label's own text and presentation.
/// </summary>
internal sealed record ChartPointLabel(
    int Index, bool Deleted, string? RichText, ChartLabelFlags Flags);

/// <summary>
/// One data series: a <c>c:ser</c> inside the chart's plot-area block. Carries the cached
/// category labels, the cached numeric values (a <c>null</c> entry is a gap: a point without a
/// value or with an unparsable one), the per-value format codes (<see cref="ValueFormats"/>),
/// the series' shared format code (<see cref="ValueFormatCode"/>) and its <see cref="Name"/>.
///
/// <see cref="ShapeProperties"/> is the series-level fill subtree verbatim;
/// <see cref="PointShapeProperties"/> maps each point-level <c>c:dPt</c>'s <c>c:idx</c> to its
/// verbatim fill subtree; <see cref="Labels"/> and <see cref="PointLabels"/> come from the series
/// <c>c:dLbls</c> block — series-level presentation flags plus the per-point overrides keyed by
/// <c>c:idx</c>. Each is <c>null</c> when that series' branch is absent. The marker, error bars
/// and trendlines ride alongside.
/// </summary>
internal sealed record ChartSeries(
    int Index, int Order, string? Name,
    System.Collections.Generic.IReadOnlyList<string?> Categories,
    System.Collections.Generic.IReadOnlyList<double?> Values,
    System.Collections.Generic.IReadOnlyList<string?> ValueFormats,
    string? ValueFormatCode,
    System.Collections.Generic.IReadOnlyList<double?> XValues = default!,
    OpenXmlElement? ShapeProperties = null,
    System.Collections.Generic.IReadOnlyDictionary<int, OpenXmlElement>? PointShapeProperties = null,
    ChartLabelFlags? Labels = null,
    System.Collections.Generic.IReadOnlyList<ChartPointLabel>? PointLabels = null,
    string? MarkerSymbol = null, double? MarkerSize = null, OpenXmlElement? MarkerShapeProperties = null)
{
	/// <summary>
	/// Error bars are an init-only property rather than a constructor parameter, so they must be
	/// set in an object initializer; left unset they stay null. As a record member they still count
	/// in equality and are carried over by a with-expression, but they are not part of Deconstruct.
	/// </summary>
	public ChartErrorBars? ErrorBars { get; init; }

	/// <summary>
	/// Trendlines are likewise set only through an object initializer. The default! initializer
	/// leaves the list null when a caller omits it, despite the non-nullable type, so readers
	/// cannot assume an empty list unless every construction site supplies one. Like ErrorBars, the
	/// list takes part in record equality by reference, not by contents, and a with-expression
	/// copies that reference.
	/// </summary>
	public System.Collections.Generic.IReadOnlyList<ChartTrendline> Trendlines { get; init; } = default!;
}
