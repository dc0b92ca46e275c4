/*
 * Converts a DrawingML chartSpace element into a ChartSpec by matching child elements on their
 * local names rather than on typed SDK classes. Read walks the plotArea children, takes the first
 * recognised chart-type element that has at least one series, and assembles the spec from that
 * element plus the chart's title, legend, axes and formatting. ReadPlot and ReadSeries build the
 * series with their labels, trendlines and error bars. ReadNumbers, ReadCategories and Dense turn
 * cached point lists into index-ordered arrays. The Val, Bool, Int and Double helpers read the
 * "val" attribute of a named child and give null when it is absent or unparsable; no state is kept
 * between calls.
 */
using System.Runtime.CompilerServices;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;

namespace Lornetec.Docx.Layout.Drawing.Charts;

/// <summary>Converts the loaded DrawingML chart XML into the chart model consumed by charting and export.</summary>
internal static class ChartReader
{
    /// <summary>
    /// Upper bound on the point count Dense accepts. A cache whose count exceeds it yields no
    /// values and no categories.
    /// </summary>
    internal const int MaxCachePoints = 100_000;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static ChartSpec Read(OpenXmlElement chartSpace)
    {
        // When plotArea is missing, the loop runs over an empty sequence and the empty Unsupported
        // spec at the end is returned.
        var plotArea = chartSpace.ChildElements.FirstOrDefault(e => e.LocalName == "plotArea");
        foreach (var child in plotArea?.Elements() ?? [])
        {
            var type = child.LocalName;
            // Axis, layout and other non-chart children of plotArea also fall to Unsupported and
            // are skipped. The 3D line, pie, area and surface elements fold into their 2D kinds,
            // while bar3DChart keeps a kind of its own.
            ChartKind kind = type switch
            {
                "barChart" => ChartKind.Bar,
                "bar3DChart" => ChartKind.Bar3D,
                "lineChart" or "line3DChart" => ChartKind.Line,
                "pieChart" or "pie3DChart" => ChartKind.Pie,
                "doughnutChart" => ChartKind.Doughnut,
                "areaChart" or "area3DChart" => ChartKind.Area,
                "scatterChart" => ChartKind.Scatter,
                "radarChart" => ChartKind.Radar,
                "bubbleChart" => ChartKind.Bubble,
                "ofPieChart" => ChartKind.OfPie,
                "stockChart" => ChartKind.Stock,
                "surfaceChart" or "surface3DChart" => ChartKind.Surface,
                _ => ChartKind.Unsupported,
            };
            if (kind == ChartKind.Unsupported) continue;
            var plot = ReadPlot(child);
            // A chart-type element without ser children is passed over so that a later one can be
            // used. The first element with series is returned, and any chart-type elements after
            // it are never read.
            if (plot.Series.Count == 0) continue;
            // Horizontal only when a barDir child has val "bar"; a missing barDir or any other
            // value gives vertical.
            var barDirection = child.ChildElements.Any(e => e.LocalName == "barDir" && e.GetAttributes().Any(a => a.LocalName == "val" && a.Value == "bar")) ? BarDirection.Horizontal : BarDirection.Vertical;
            // Only an explicit "1" or "true" turns colour variation on; an absent element counts
            // as off.
            bool varyColors = Bool(child, "varyColors") == true;
            // A missing style element and a style ReadStyle rejects both give 0.
            var carrierStyle = chartSpace.ChildElements.FirstOrDefault(e => e.LocalName == "style") is { } styleElement ? ReadStyle(styleElement) : 0;
            var chartFormatting = OpenXmlChartFormattingParser.ReadRawChartFormatting(chartSpace);
            var seriesFormatting = OpenXmlChartFormattingParser.ReadSeriesFormatting(child);
            // Grouping "percentStacked" maps to Percent, "stacked" to Stacked, and anything else
            // or a missing grouping to Clustered. The series axis is read only for Bar3D. The
            // value axis is the first valAx or dateAx. Gap width and overlap are null unless they
            // parse as integers. plotVisOnly is true unless it is explicitly false, so an absent
            // element counts as true.
            return new ChartSpec(kind, ReadTitle(chartSpace.ChildElements.FirstOrDefault(e => e.LocalName == "title")), plot, ReadLegend(chartSpace.ChildElements.FirstOrDefault(e => e.LocalName == "legend")), ReadAxis(plotArea!.ChildElements.FirstOrDefault(e => e.LocalName == "catAx"), ChartAxisKind.Category), ReadAxis(plotArea!.ChildElements.FirstOrDefault(e => e.LocalName is "valAx" or "dateAx"), ChartAxisKind.Value), kind == ChartKind.Bar3D ? ReadAxis(plotArea!.ChildElements.FirstOrDefault(e => e.LocalName == "serAx"), ChartAxisKind.Series) : ChartAxis.Empty, barDirection, BarMode: child.ChildElements.FirstOrDefault(e => e.LocalName == "grouping") is { } gr && gr.GetAttributes().FirstOrDefault(a => a.LocalName == "val").Value == "percentStacked" ? ChartBarMode.Percent : child.ChildElements.FirstOrDefault(e => e.LocalName == "grouping") is { } g && g.GetAttributes().FirstOrDefault(a => a.LocalName == "val").Value is "stacked" ? ChartBarMode.Stacked : ChartBarMode.Clustered, plot.LabelFlags, child.ChildElements.FirstOrDefault(e => e.LocalName == "scatterStyle") is { } ss && ss.GetAttributes().FirstOrDefault(a => a.LocalName == "val").Value == "marker" ? ChartScatterStyle.Markers : ChartScatterStyle.Lines, varyColors, plot.Format, ReadManualLayout(chartSpace.ChildElements.FirstOrDefault(e => e.LocalName == "plotArea")?.ChildElements.FirstOrDefault(e => e.LocalName == "layout")), child.ChildElements.FirstOrDefault(e => e.LocalName == "gapWidth") is { } gw && gw.GetAttributes().FirstOrDefault(a => a.LocalName == "val").Value is { } gwv && int.TryParse(gwv, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out var gwvv) ? gwvv : null, child.ChildElements.FirstOrDefault(e => e.LocalName == "overlap") is { } o && o.GetAttributes().FirstOrDefault(a => a.LocalName == "val").Value is { } ov && int.TryParse(ov, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out var ovv) ? ovv : null, 0, Bool(plotArea!, "plotVisOnly") != false, OpenXmlChartFormattingParser.Parse(chartFormatting), OpenXmlChartFormattingParser.Parse(seriesFormatting), carrierStyle);
        }
        // Returned when no plotArea child is both a recognised chart type and holds a series: no
        // title, legend or series, and empty axes.
        return new ChartSpec(ChartKind.Unsupported, null, new ChartNumberPlot([], ChartLabelFlags.None, []), null, ChartAxis.Empty, ChartAxis.Empty);
    }

    /// <summary>
    /// Parses the element's text content as an integer. Values outside 0 to 48, or text that does
    /// not parse, give 0; for example "50" gives 0.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static int ReadStyle(OpenXmlElement chartSpace) => int.TryParse(chartSpace.InnerText, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out var value) && value is >= 0 and <= 48 ? value : 0;

    /// <summary>
    /// Plot-level dLbls flags are read first and passed down as the base for each series. Error
    /// bars and trendlines from all series are then flattened, in series order, onto the plot
    /// itself.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static ChartPlot ReadPlot(OpenXmlElement element)
    {
        var plotLabels = ReadLabelFlags(element.ChildElements.FirstOrDefault(e => e.LocalName == "dLbls"), ChartLabelFlags.None);
        var series = element.ChildElements.Where(e => e.LocalName == "ser")
            .Select(ser => ReadSeries(ser, plotLabels)).ToArray();
        return new ChartNumberPlot(series, plotLabels, series.SelectMany(s => s.ErrorBars).ToArray()) { Trendlines = series.SelectMany(s => s.Trendlines).ToArray() };
    }

    /// <summary>
    /// Builds one series. A missing tx gives an empty name. Values come from val, or from yVal when
    /// val is absent.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static ChartSeries ReadSeries(OpenXmlElement ser, ChartLabelFlags plotLabels)
    {
        var text = SeriesName(ser.ChildElements.FirstOrDefault(e => e.LocalName == "tx")) ?? string.Empty;
        var labels = ReadLabelFlags(ser.ChildElements.FirstOrDefault(e => e.LocalName == "dLbls"), plotLabels);
        // When neither val nor yVal exists, OpenXmlPackageException is thrown and propagates out
        // of Read. Only the values element of the returned tuple is used here.
        var (values, _, _) = ReadNumbers(ser.ChildElements.FirstOrDefault(e => e.LocalName == "val") ?? ser.ChildElements.FirstOrDefault(e => e.LocalName == "yVal") ?? throw new OpenXmlPackageException("Chart series values are absent."));
        var format = OpenXmlChartFormattingParser.ParseSeriesEffective(ser);
        var trendlines = ser.ChildElements.Where(e => e.LocalName == "trendline").Select(ReadTrendline).ToArray();
        ChartErrorBars? error = ReadErrorBars(ser, values);
        return new ChartSeries(text, ReadCategories(ser.ChildElements.FirstOrDefault(e => e.LocalName == "cat")), values, labels, format, trendlines, error);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static ChartTrendline ReadTrendline(OpenXmlElement trendline)
    {
        // Unknown or absent trendlineType values fall back to Linear.
        ChartTrendlineKind kind = Val(trendline, "trendlineType") switch { "exp" => ChartTrendlineKind.Exponential, "log" => ChartTrendlineKind.Logarithmic, "movingAvg" => ChartTrendlineKind.MovingAverage, "poly" => ChartTrendlineKind.Polynomial, "power" => ChartTrendlineKind.Power, _ => ChartTrendlineKind.Linear };
        ChartTrendlineCompositeStroke format = OpenXmlChartFormattingParser.ReadTrendlineFormatting(trendline);
        OpenXmlElement? labelElement = trendline.ChildElements.FirstOrDefault(e => e.LocalName == "trendlineLbl");
        double? opacity = OpenXmlChartFormattingParser.ReadLabelSolidFill(labelElement).Opacity;
        bool hasEquation = Bool(trendline, "dispEq") == true;
        bool hasRSquared = Bool(trendline, "dispRSqr") == true;
        // An explicit fill opacity on the label wins. Otherwise a default opacity is supplied only
        // when the equation or R² is displayed, and in every other case it stays null.
        opacity ??= hasEquation || hasRSquared
            ? ChartTrendline.DefaultFormat.Label.Opacity ?? ChartTrendline.DefaultLabelOpacity
            : null;
        // The default label's equation and R² flags are honoured only when there is no
        // trendlineLbl element at all. When the element is present, only dispEq and dispRSqr can
        // switch these on.
        ChartTrendlineLabel label = new(
            opacity,
            hasEquation || (labelElement is null && ChartTrendline.DefaultLabel.HasEquation),
            hasRSquared || (labelElement is null && ChartTrendline.DefaultLabel.HasRSquared));
        // When both format and label equal the defaults, the kind-only CreateStyled factory is
        // used. Otherwise order, period, forward and backward are read, each null when absent or
        // unparsable.
        return format == ChartTrendline.DefaultFormat && label == ChartTrendline.DefaultLabel
            ? ChartTrendline.CreateStyled(kind)
            : new ChartTrendline(kind, Int(trendline, "order"), Int(trendline, "period"), Double(trendline, "forward"), Double(trendline, "backward"), format, label);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static ChartErrorBars? ReadErrorBars(OpenXmlElement ser, IReadOnlyList<double?> values)
    {
        // Only the first errBars child of a series is read; without one the series has no error
        // bars.
        if (ser.ChildElements.FirstOrDefault(e => e.LocalName == "errBars") is not { } type) return null;
        // Any errDir other than "x", including a missing one, gives Y bars.
        ChartErrorBarType kind = Val(type, "errDir") == "x" ? ChartErrorBarType.X : ChartErrorBarType.Y;
        ChartErrorBarDirection dir = Val(type, "errBarType") switch { "plus" => ChartErrorBarDirection.Plus, "minus" => ChartErrorBarDirection.Minus, _ => ChartErrorBarDirection.Both };
        // An unrecognised or missing errValType falls back to FixedLength.
        ChartErrorBarKind errorKind = Val(type, "errValType") switch { "fixedVal" => ChartErrorBarKind.FixedLength, "percentage" => ChartErrorBarKind.Percentage, "cust" => ChartErrorBarKind.Custom, "stdDev" => ChartErrorBarKind.StandardDeviation, "stdErr" => ChartErrorBarKind.StandardError, _ => ChartErrorBarKind.FixedLength };
        // Population standard deviation, dividing by n. Example: values 2 and 4 give mean 3 and sd
        // 1. With no numeric values there are no points to attach bars to, so none are returned.
        var numeric = values.Where(v => v is not null).Select(v => v!.Value).ToArray(); if (numeric.Length == 0) return null; var mean = numeric.Average(); var sd = Math.Sqrt(numeric.Sum(v => Math.Pow(v - mean, 2)) / numeric.Length);
        // A noEndCap value of exactly "1" selects StandardError. Otherwise X bars get
        // StandardDeviation and Y bars get Mean.
        ChartErrorBarStatistics stats = StringComparer.Ordinal.Equals(Val(type, "noEndCap"), "1") ? ChartErrorBarStatistics.StandardError : kind == ChartErrorBarType.X ? ChartErrorBarStatistics.StandardDeviation : ChartErrorBarStatistics.Mean;
        // The stored val defaults to 0. The computed amount is the standard deviation for
        // StandardDeviation and sd/√n for StandardError, and null for the other kinds. Example:
        // values 2 and 4 give sd 1 and standard error 1/√2 ≈ 0.707. The minimum and maximum of the
        // numeric values are passed as well.
        return new ChartErrorBars(kind, dir, errorKind, Double(type, "val") ?? 0, errorKind == ChartErrorBarKind.StandardDeviation ? sd : errorKind == ChartErrorBarKind.StandardError ? sd / Math.Sqrt(numeric.Length) : null, null, numeric.Min(), numeric.Max(), stats);
    }

    /// <summary>
    /// Starts from the inherited flags and ORs in each show* child set to true, so a dLbls can add
    /// flags but never clear inherited ones. Example: plot showVal=1 and series showVal=0 leaves
    /// ShowValue true. A null dLbls returns the inherited flags unchanged. With duplicate children,
    /// Bool reads the first.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static ChartLabelFlags ReadLabelFlags(OpenXmlElement? dLbls, ChartLabelFlags inherited) => dLbls is null ? inherited : dLbls.ChildElements.Where(e => e.LocalName is "showLegendKey" or "showVal" or "showCatName" or "showSerName" or "showPercent" or "showBubbleSize" or "showLeaderLines").Aggregate(inherited, (flags, flag) => flags with { ShowLegendKey = flags.ShowLegendKey || (flag.LocalName == "showLegendKey" && Bool(dLbls, flag.LocalName) == true), ShowValue = flags.ShowValue || (flag.LocalName == "showVal" && Bool(dLbls, flag.LocalName) == true), ShowCategoryName = flags.ShowCategoryName || (flag.LocalName == "showCatName" && Bool(dLbls, flag.LocalName) == true), ShowSeriesName = flags.ShowSeriesName || (flag.LocalName == "showSerName" && Bool(dLbls, flag.LocalName) == true), ShowPercentage = flags.ShowPercentage || (flag.LocalName == "showPercent" && Bool(dLbls, flag.LocalName) == true), ShowBubbleSize = flags.ShowBubbleSize || (flag.LocalName == "showBubbleSize" && Bool(dLbls, flag.LocalName) == true), ShowLeaderLines = flags.ShowLeaderLines || (flag.LocalName == "showLeaderLines" && Bool(dLbls, flag.LocalName) == true) });

    /// <summary>
    /// A missing axis element gives ChartAxis.Empty. Absent or unknown tick label positions give
    /// NextTo, and absent or unknown tick marks give None. Min, max, units and crossesAt are null
    /// unless they parse as invariant-culture numbers. A gridlines element yields parsed formatting
    /// when the parser returns some, else plain Major or Minor; without the element the result is
    /// None. Unknown time units give Automatic. Only builtInUnit display units produce a unit word;
    /// any other dispUnits content gives null.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static ChartAxis ReadAxis(OpenXmlElement? axis, ChartAxisKind kind) => axis is null ? ChartAxis.Empty : new ChartAxis(kind, ReadTitle(axis.ChildElements.FirstOrDefault(e => e.LocalName == "title")), axis.ChildElements.FirstOrDefault(e => e.LocalName == "crosses") is { } cr && cr.GetAttributes().FirstOrDefault(a => a.LocalName == "val").Value == "autoZero", axis.ChildElements.FirstOrDefault(e => e.LocalName == "crossesAt") is { } crAt && double.TryParse(crAt.GetAttributes().FirstOrDefault(a => a.LocalName == "val").Value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var crAtV) ? crAtV : null, Bool(axis, "delete") == true, OpenXmlChartFormattingParser.ReadAxisFormatting(axis), axis.ChildElements.FirstOrDefault(e => e.LocalName == "tickLblPos") is { } tlp ? tlp.GetAttributes().FirstOrDefault(a => a.LocalName == "val").Value switch { "nextTo" => ChartTickLabelPosition.NextTo, "none" => ChartTickLabelPosition.None, "low" => ChartTickLabelPosition.Low, "high" => ChartTickLabelPosition.High, _ => ChartTickLabelPosition.NextTo } : ChartTickLabelPosition.NextTo, axis.ChildElements.FirstOrDefault(e => e.LocalName == "majorTickMark") is { } mk ? mk.GetAttributes().FirstOrDefault(a => a.LocalName == "val").Value switch { "none" => ChartTickMark.None, "in" => ChartTickMark.Inside, "out" => ChartTickMark.Outside, "cross" => ChartTickMark.Cross, _ => ChartTickMark.None } : ChartTickMark.None, axis.ChildElements.FirstOrDefault(e => e.LocalName == "minorTickMark") is { } mn ? mn.GetAttributes().FirstOrDefault(a => a.LocalName == "val").Value switch { "in" => ChartTickMark.Inside, "out" => ChartTickMark.Outside, "cross" => ChartTickMark.Cross, _ => ChartTickMark.None } : ChartTickMark.None, axis.ChildElements.FirstOrDefault(e => e.LocalName == "min") is { } mi && mi.GetAttributes().FirstOrDefault(a => a.LocalName == "val").Value is { } mv && double.TryParse(mv, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var miv) ? miv : null, axis.ChildElements.FirstOrDefault(e => e.LocalName == "max") is { } ma && ma.GetAttributes().FirstOrDefault(a => a.LocalName == "val").Value is { } xv && double.TryParse(xv, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var mxv) ? mxv : null, axis.ChildElements.FirstOrDefault(e => e.LocalName == "majorUnit") is { } mu && mu.GetAttributes().FirstOrDefault(a => a.LocalName == "val").Value is { } uv && double.TryParse(uv, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var uvv) ? uvv : null, axis.ChildElements.FirstOrDefault(e => e.LocalName == "minorUnit") is { } nu && nu.GetAttributes().FirstOrDefault(a => a.LocalName == "val").Value is { } nv && double.TryParse(nv, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var nvv) ? nvv : null, axis.ChildElements.FirstOrDefault(e => e.LocalName == "majorGridlines") is { } mg ? OpenXmlChartFormattingParser.ReadGridlineFormatting(mg) is { } gfMaj ? new ChartGridlineFormatting(gfMaj) : ChartGridlines.Major : ChartGridlines.None, axis.ChildElements.FirstOrDefault(e => e.LocalName == "minorGridlines") is { } mng ? OpenXmlChartFormattingParser.ReadGridlineFormatting(mng) is { } gfMin ? new ChartGridlineFormatting(gfMin) : ChartGridlines.Minor : ChartGridlines.None, axis.ChildElements.FirstOrDefault(e => e.LocalName == "baseTimeUnit") is { } btu ? btu.GetAttributes().FirstOrDefault(a => a.LocalName == "val").Value switch { "days" => ChartBaseTimeUnit.Days, "months" => ChartBaseTimeUnit.Months, "years" => ChartBaseTimeUnit.Years, _ => ChartBaseTimeUnit.Automatic } : ChartBaseTimeUnit.Automatic, axis.ChildElements.FirstOrDefault(e => e.LocalName == "majorTimeUnit") is { } mtu ? mtu.GetAttributes().FirstOrDefault(a => a.LocalName == "val").Value switch { "days" => ChartBaseTimeUnit.Days, "months" => ChartBaseTimeUnit.Months, "years" => ChartBaseTimeUnit.Years, _ => ChartBaseTimeUnit.Automatic } : ChartBaseTimeUnit.Automatic, axis.ChildElements.FirstOrDefault(e => e.LocalName == "minorTimeUnit") is { } ntu ? ntu.GetAttributes().FirstOrDefault(a => a.LocalName == "val").Value switch { "days" => ChartBaseTimeUnit.Days, "months" => ChartBaseTimeUnit.Months, "years" => ChartBaseTimeUnit.Years, _ => ChartBaseTimeUnit.Automatic } : ChartBaseTimeUnit.Automatic, axis.ChildElements.FirstOrDefault(e => e.LocalName == "dispUnits") is { } du ? du.ChildElements.FirstOrDefault(e => e.LocalName == "builtInUnit") is { } bu ? bu.GetAttributes().FirstOrDefault(a => a.LocalName == "val").Value switch { "hundreds" => "hundred", "thousands" => "thousand", "tenThousands" => "ten thousand", "hundredThousands" => "hundred thousand", "millions" => "million", "tenMillions" => "ten million", "hundredMillions" => "hundred million", "billions" => "billion", "trillions" => "trillion", _ => null } : null : null, null);

    /// <summary>
    /// A missing title gives null. A title with no rich text keeps its style and layout but has
    /// empty text.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static ChartTitle? ReadTitle(OpenXmlElement? title) => title is null ? null : new(OpenXmlChartFormattingParser.ReadRichText(title) ?? string.Empty, OpenXmlChartFormattingParser.ReadRichTextStyle(title), OpenXmlChartFormattingParser.Parse(OpenXmlChartFormattingParser.ReadTextFormatting(title)), null, Bool(title, "overlay") == true, ReadManualLayout(title.ChildElements.FirstOrDefault(e => e.LocalName == "layout")));

    /// <summary>
    /// A legend with no legendPos sits on the right. A legendPos whose value is not t, l, r or tr,
    /// "b" included, gives Bottom.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static ChartLegend? ReadLegend(OpenXmlElement? legend) => legend is null ? null : new(legend.ChildElements.FirstOrDefault(e => e.LocalName == "legendPos") is { } p ? p.GetAttributes().FirstOrDefault(a => a.LocalName == "val").Value switch { "t" => ChartLegendPosition.Top, "l" => ChartLegendPosition.Left, "r" => ChartLegendPosition.Right, "tr" => ChartLegendPosition.TopRight, _ => ChartLegendPosition.Bottom } : ChartLegendPosition.Right, Bool(legend, "overlay") == true, OpenXmlChartFormattingParser.Parse(OpenXmlChartFormattingParser.ReadTextFormatting(legend)), OpenXmlChartFormattingParser.ReadRichTextStyle(legend), ReadManualLayout(legend.ChildElements.FirstOrDefault(e => e.LocalName == "layout")));

    /// <summary>
    /// Returns null without a manualLayout child. Missing x, y, w or h default to 0, and only
    /// layoutTarget "inner" sets the inner flag.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static ChartManualLayout? ReadManualLayout(OpenXmlElement? layout) => layout?.ChildElements.FirstOrDefault(e => e.LocalName == "manualLayout") is { } m ? new(Double(m, "x") ?? 0, Double(m, "y") ?? 0, Double(m, "w") ?? 0, Double(m, "h") ?? 0, Val(m, "layoutTarget") == "inner") : null;

    /// <summary>
    /// The cache is taken directly under the source, or else under its numRef or strRef child.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static (IReadOnlyList<double?> Values, IReadOnlyList<string>? Categories, string? Code) ReadNumbers(OpenXmlElement source)
    {
        OpenXmlElement? cache = source.ChildElements.FirstOrDefault(e => e.LocalName is "multiLvlStrCache" or "strCache" or "multiLvlNumCache" or "numCache") ?? source.ChildElements.FirstOrDefault(e => e.LocalName is "numRef" or "strRef")?.ChildElements.FirstOrDefault(e => e.LocalName is "multiLvlStrCache" or "strCache" or "multiLvlNumCache" or "numCache");
        var points = CachePoints(cache).ToArray();
        // All or nothing: if any point fails to parse as a finite invariant-culture number, or
        // Dense rejects the cache, the values list is empty. Example: points "1.5" and "x" give no
        // values at all. The categories slot is always null, and the code is the cache's
        // formatCode text.
        return ((points.All(p => double.TryParse(p.Text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var v) && double.IsFinite(v)) ? Dense(cache, p => p.Text) : []).Select(t => (double?)double.Parse(t, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture)).ToList(), null, cache?.ChildElements.FirstOrDefault(e => e.LocalName == "formatCode")?.InnerText);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static IReadOnlyList<string>? ReadCategories(OpenXmlElement? source)
    {
        // A series without a cat element has null categories. A cat element whose cache Dense
        // rejects or finds empty also gives null rather than an empty array.
        if (source is null) return null;
        OpenXmlElement? cache = source.ChildElements.FirstOrDefault(e => e.LocalName is "multiLvlStrCache" or "strCache" or "multiLvlNumCache" or "numCache") ?? source.ChildElements.FirstOrDefault(e => e.LocalName is "numRef" or "strRef")?.ChildElements.FirstOrDefault(e => e.LocalName is "multiLvlStrCache" or "strCache" or "multiLvlNumCache" or "numCache");
        var categories = Dense(cache, p => p.Text);
        return categories.Length == 0 ? null : categories;
    }

    /// <summary>
    /// Returns the point texts ordered by index. Any failed check returns an empty array instead of
    /// a partial one.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static string[] Dense(OpenXmlElement? cache, Func<CachePoint, string> text)
    {
        if (cache is null) return [];
        var parsed = CachePoints(cache).ToArray(); var count = PointCount(cache, parsed);
        // The count must not exceed MaxCachePoints, the number of pt elements must equal it, and
        // the indices must be distinct and below it. Example: ptCount 3 with idx 2, 0, 1 yields
        // the texts for 0, 1, 2. ptCount 3 with only idx 0 and 2 is rejected.
        return count <= MaxCachePoints && parsed.Length == count && parsed.Select(p => p.Index).Distinct().Count() == count && parsed.All(p => p.Index < count) ? Enumerable.Range(0, count).Select(i => text(parsed.Single(p => p.Index == i))).ToArray() : [];
    }

    /// <summary>
    /// A positive ptCount is used as given. Otherwise the count is the highest index plus one, or 0
    /// with no points. Example: no ptCount and indices 0 and 4 give 5, which Dense then rejects
    /// because only two points exist.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static int PointCount(OpenXmlElement? cache, CachePoint[] points) => Int(cache, "ptCount") is { } c and > 0 ? c : points.Length == 0 ? 0 : points.Max(p => p.Index) + 1;

    /// <summary>
    /// A null cache yields nothing. An idx that does not parse becomes -1. A point's text
    /// concatenates all its v children. The query is deferred, so each enumeration rereads the XML.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static IEnumerable<CachePoint> CachePoints(OpenXmlElement? cache) => cache?.ChildElements.Where(e => e.LocalName == "pt").Select(e => new CachePoint(int.TryParse(e.GetAttributes().FirstOrDefault(a => a.LocalName == "idx").Value, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out var idx) ? idx : -1, string.Concat(e.Elements().Where(c => c.LocalName == "v").Select(c => c.InnerText)), cache.ChildElements.FirstOrDefault(c => c.LocalName == "formatCode")?.InnerText ?? "General")) ?? [];

    /// <summary>
    /// Same two-level lookup as the cache search in ReadNumbers, but for a single named cache.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static OpenXmlElement? FindCache(OpenXmlElement source, string localName) => source.ChildElements.FirstOrDefault(e => e.LocalName == localName) ?? source.ChildElements.FirstOrDefault(e => e.LocalName is "numRef" or "strRef")?.ChildElements.FirstOrDefault(e => e.LocalName == localName);

    /// <summary>
    /// Tries, in order, a literal v child, the first point of a string cache, and then the text of
    /// a rich element. Null results only when all three are missing.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static string? SeriesName(OpenXmlElement? tx) => tx?.ChildElements.FirstOrDefault(e => e.LocalName == "v")?.InnerText ?? (tx is null ? null : CachePoints(FindCache(tx, "strCache")).Select(p => p.Text).FirstOrDefault()) ?? (tx?.ChildElements.FirstOrDefault(e => e.LocalName == "rich") is { } r ? RichText(r) : null);

    /// <summary>
    /// Joins every descendant t element in document order. A rich element with no runs gives an
    /// empty string.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static string? RichText(OpenXmlElement rich) => string.Concat(rich.Descendants().Where(e => e.LocalName == "t").Select(e => e.InnerText));

    /// <summary>
    /// Null when the parent is null, the child is missing, or the child has no val attribute.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static string? Val(OpenXmlElement? parent, string localName) => parent?.ChildElements.FirstOrDefault(e => e.LocalName == localName)?.GetAttributes().FirstOrDefault(a => a.LocalName == "val").Value;
    /// <summary>
    /// Three-valued: "1" or "true" give true, any other present value gives false, and absence
    /// gives null. Callers compare with == true or != false to pick the default.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static bool? Bool(OpenXmlElement? parent, string localName) => Val(parent, localName) is { } v ? v is "1" or "true" : null;
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static int? Int(OpenXmlElement? parent, string localName) => Val(parent, localName) is { } v && int.TryParse(v, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out var i) ? i : null;
    /// <summary>
    /// Parsing uses the invariant culture, so "1.5" parses and "1,5" gives null.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static double? Double(OpenXmlElement? parent, string localName) => Val(parent, localName) is { } v && double.TryParse(v, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var d) ? d : null;

    /// <summary>
    /// Index is -1 when idx could not be parsed.
    /// </summary>
    private readonly record struct CachePoint(int Index, string Text, string FormatCode);
}
