/*
 * Finds every chart part attached to a worksheet's drawings part and reports each one with a label
 * taken from its plot type. On cleaning, it asks the policy what to do with each chart. Scan and
 * Clean both use EnumerateCharts, so they see the same charts in the same order. Removal first
 * strips the drawing elements that point at the chart through its relationship id, and only then
 * deletes the part. The id lookup needs the part to still be related to the drawings part.
 */
using System;
using System.Linq;
using DocumentFormat.OpenXml.Drawing.Charts;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;

namespace Lornetec.Sweeper.Engine.Cleaners.Xlsx;

internal sealed class Charts : IStep
{
    public void Scan(SpreadsheetDocument doc, FileScanBuilder report)
    {
        foreach (var info in EnumerateCharts(doc))
            report.Add(new MetadataEntry.Chart(info.TypeLabel));
    }

    public void Clean(IPolicy policy, SpreadsheetDocument doc, FileCleaningBuilder report, XlsxCleaningContext ctx)
    {
        // ToList collects every chart up front because deleting chart parts while lazily walking
        // DrawingsPart.ChartParts would change the collection being enumerated.
        foreach (var info in EnumerateCharts(doc).ToList())
        {
            var entry = new MetadataEntry.Chart(info.TypeLabel);
            var action = policy.GetAction(report.Path, entry);
            switch (action)
            {
                case CleaningAction.Preserve:
                    break;
                // StringReplace is handled exactly like Remove here: the chart's anchor and the
                // chart part both go away.
                case CleaningAction.Remove:
                case CleaningAction.StringReplace:
                    RemoveChartReference(info);
                    XmlHelpers.TryDeletePart(info.DrawingsPart, info.ChartPart);
                    break;
                default:
                    // Any action other than these three throws, so no unhandled case can keep a
                    // chart without notice.
                    throw new InvalidOperationException($"Unexpected action for charts: {action.GetType().Name}");
            }
            // The entry is reported only after the removal above has run; if an exception is
            // thrown, this chart is not reported.
            report.Add(entry, action);
        }
    }

    // Enumerates all chart parts that are referenced from a worksheet drawing.
    private static System.Collections.Generic.IEnumerable<ChartInfo> EnumerateCharts(SpreadsheetDocument doc)
    {
        // A document without a WorkbookPart yields no charts.
        foreach (var worksheetPart in doc.WorkbookPart?.WorksheetParts ?? System.Array.Empty<WorksheetPart>())
        {
            var drawingsPart = worksheetPart.DrawingsPart;
            // A worksheet without a drawings part cannot hold charts, so it is skipped.
            if (drawingsPart is null) continue;
            foreach (var chartPart in drawingsPart.ChartParts)
            {
                var label = GetChartTypeLabel(chartPart);
                yield return new ChartInfo(drawingsPart, chartPart, label);
            }
        }
    }

    // Determines a human-readable chart type from the chart part's content.
    private static string GetChartTypeLabel(ChartPart part)
    {
        var space = part.ChartSpace;
        // A missing ChartSpace gets the same generic "chart" label as an unrecognised plot type at
        // the end.
        if (space is null) return "chart";
        // The checks run in this fixed order and the first match wins. A combo chart holding both
        // a BarChart and a LineChart is labelled "bar-chart".
        if (space.Descendants<BarChart>().Any()) return "bar-chart";
        if (space.Descendants<LineChart>().Any()) return "line-chart";
        if (space.Descendants<PieChart>().Any()) return "pie-chart";
        if (space.Descendants<AreaChart>().Any()) return "area-chart";
        if (space.Descendants<ScatterChart>().Any()) return "scatter-chart";
        if (space.Descendants<BubbleChart>().Any()) return "bubble-chart";
        if (space.Descendants<DoughnutChart>().Any()) return "doughnut-chart";
        if (space.Descendants<RadarChart>().Any()) return "radar-chart";
        if (space.Descendants<SurfaceChart>().Any()) return "surface-chart";
        if (space.Descendants<StockChart>().Any()) return "stock-chart";
        if (space.Descendants<OfPieChart>().Any()) return "of-pie-chart";
        return "chart";
    }

    // Removes every ChartReference element referencing the chart part from its
    // containing worksheet drawing, together with the drawing element that
    // holds it.
    private static void RemoveChartReference(ChartInfo info)
    {
        var drawing = info.DrawingsPart.WorksheetDrawing;
        if (drawing is null) return;

        string? relationshipId;
        try
        {
            // This is the relationship id that ChartReference elements carry. If the lookup throws
            // InvalidOperationException, the drawing is left untouched.
            relationshipId = info.DrawingsPart.GetIdOfPart(info.ChartPart);
        }
        catch (System.InvalidOperationException)
        {
            return;
        }

        // With no id to match against, nothing is removed.
        if (string.IsNullOrEmpty(relationshipId)) return;

        // ToList takes a snapshot before removing anything, since removing elements during
        // Descendants enumeration would break it. Every reference to this chart is handled, not
        // just the first.
        foreach (var chartReference in drawing.Descendants<ChartReference>().Where(r => r.Id?.Value == relationshipId).ToList())
        {
            // Fallback when no anchor or drawing ancestor is found: only the reference element
            // itself is removed.
            if (!TryRemoveEnclosingAnchor(chartReference))
                chartReference.Remove();
        }
    }

    // Walks up the tree from the chart reference. If the chart sits inside a
    // TwoCellAnchor, OneCellAnchor or AbsoluteAnchor, that anchor is removed.
    // Otherwise the element directly below the worksheet drawing is removed.
    // Returns false if neither was found.
    private static bool TryRemoveEnclosingAnchor(DocumentFormat.OpenXml.OpenXmlElement element)
    {
        // Each pass checks the parent of current. For ChartReference → GraphicData → Graphic →
        // GraphicFrame → TwoCellAnchor, the loop climbs until current is the GraphicFrame, then
        // removes the whole TwoCellAnchor with its position data.
        for (var current = element; current.Parent is not null; current = current.Parent)
        {
            switch (current.Parent)
            {
                case DocumentFormat.OpenXml.Drawing.Spreadsheet.TwoCellAnchor
                     or DocumentFormat.OpenXml.Drawing.Spreadsheet.OneCellAnchor
                     or DocumentFormat.OpenXml.Drawing.Spreadsheet.AbsoluteAnchor:
                    current.Parent.Remove();
                    return true;
                case DocumentFormat.OpenXml.Drawing.Spreadsheet.WorksheetDrawing:
                    // Without an anchor, the drawing's direct child on the path up is removed, so
                    // the drawing itself stays.
                    current.Remove();
                    return true;
            }
        }

        // This is reached only when the walk hits a root that is neither an anchor nor a
        // WorksheetDrawing, for example a detached element.
        return false;
    }

    /// <summary>
    /// Groups a chart part with the drawings part that owns its relationship and its precomputed
    /// label, so Clean can remove it without searching again.
    /// </summary>
    private sealed record ChartInfo(DrawingsPart DrawingsPart, ChartPart ChartPart, string TypeLabel);
}
