/*
 * Finds the title and description text on the drawing shapes of each worksheet, and either reports
 * it or rewrites it as the policy decides. Scan and Clean share one query over the worksheet
 * drawing parts. Each shape's two fields become entries named after the shape, and Clean reports
 * each entry together with the action it applied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml.Drawing.Spreadsheet;
using DocumentFormat.OpenXml.Packaging;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Sweeper.Engine.Cleaners.Xlsx {
  internal sealed class AlternativeText : IStep {
    public void Scan(SpreadsheetDocument doc, FileScanBuilder report) {
      foreach (NonVisualDrawingProperties nvProps in GetNonVisualProperties(doc)) {
        ReportShape(nvProps, report);
      }
    }

    public void Clean(
        IPolicy policy,
        SpreadsheetDocument doc,
        FileCleaningBuilder report,
        XlsxCleaningContext ctx) {
      foreach (NonVisualDrawingProperties nvProps in
               GetNonVisualProperties(doc).ToList()) {
        CleanShape(policy, nvProps, report);
      }
    }

    private static IEnumerable<NonVisualDrawingProperties> GetNonVisualProperties(
        SpreadsheetDocument doc) {
      // A missing workbook part, or a sheet with no drawing part or drawing, gives an empty
      // sequence, so both passes simply do nothing.
      return doc.WorkbookPart?.WorksheetParts
          .SelectMany(static ws => ws.DrawingsPart?.WorksheetDrawing?
                           .Descendants<NonVisualDrawingProperties>()
                       ?? Enumerable.Empty<NonVisualDrawingProperties>())
          ?? Enumerable.Empty<NonVisualDrawingProperties>();
    }

    private static void ReportShape(
        NonVisualDrawingProperties nvProps, FileScanBuilder report) {
      string name = nvProps.Name?.Value ?? string.Empty;
      string? title = nvProps.Title?.Value;
      string? desc = nvProps.Description?.Value;

      if (!string.IsNullOrEmpty(title)) {
        // A shape named "Picture 1" with title "Logo" gives the entry "Picture 1:title" with value
        // "Logo"; an unnamed shape gives ":title".
        report.Add(new MetadataEntry.AlternativeText(name + ":title", title));
      }
      if (!string.IsNullOrEmpty(desc)) {
        report.Add(new MetadataEntry.AlternativeText(name + ":description", desc));
      }
    }

    private static void CleanShape(
        IPolicy policy, NonVisualDrawingProperties nvProps,
        FileCleaningBuilder report) {
      string name = nvProps.Name?.Value ?? string.Empty;

      CleanField(policy, report, name + ":title",
          nvProps.Title?.Value, v => nvProps.Title = v);
      CleanField(policy, report, name + ":description",
          nvProps.Description?.Value, v => nvProps.Description = v);
    }

    private static void CleanField(
        IPolicy policy, FileCleaningBuilder report,
        string entryName, string? currentValue,
        Action<string?> setter) {
      // Absent or empty fields are skipped, so they are never sent to the policy and never
      // reported.
      if (string.IsNullOrEmpty(currentValue)) {
        return;
      }

      // The entry holds the original value and is used both for the policy lookup and for the
      // report, so the report shows what was found rather than the replacement.
      MetadataEntry.AlternativeText entry = new(entryName, currentValue);
      CleaningAction action = policy.GetAction(report.Path, entry);

      switch (action) {
        case CleaningAction.Remove:
          setter(null);
          break;

        case CleaningAction.Preserve:
          break;

        case CleaningAction.StringReplace replace:
          setter(replace.Value);
          break;

        default:
          throw new InvalidOperationException(
              "Unexpected action for alternative text: " + action.GetType().Name);
      }

      // This is reached only for the three handled actions, because the default case throws before
      // anything is reported.
      report.Add(entry, action);
    }
  }
}
