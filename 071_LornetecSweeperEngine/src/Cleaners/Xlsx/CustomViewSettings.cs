/*
 * Finds custom view definitions in two places and reports one CustomViews entry for each element
 * found. The first place is the workbook part's customViews, customWorkbookViews and
 * customWorkbookView elements; the second is each worksheet's CustomSheetViews. Clean asks the
 * policy about each element: Preserve keeps it, Remove or StringReplace deletes it, and any other
 * action throws. Workbook-level edits go through an XDocument loaded from the workbook part, while
 * sheet-level edits go through the typed Worksheet DOM. Each side is therefore saved separately,
 * and only when something changed.
 */
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

using X = DocumentFormat.OpenXml.Spreadsheet;

namespace Lornetec.Sweeper.Engine.Cleaners.Xlsx;

internal sealed class CustomViewSettings : IStep
{
    public void Scan(SpreadsheetDocument doc, FileScanBuilder report)
    {
        // Nested matches each count, so a customWorkbookViews holding two customWorkbookView
        // elements yields three entries.
        foreach(var (_, _, _) in CustomViewsTraversal(doc))
        {
            report.Add(new MetadataEntry.CustomViews());
        }

        foreach (var (_, csv) in CustomSheetViewsTraversal(doc))
        {
            foreach (var _ in csv.Elements<X.CustomSheetView>())
            {
                report.Add(new MetadataEntry.CustomViews());
            }
        }
    }

    public void Clean(IPolicy policy, SpreadsheetDocument doc, FileCleaningBuilder report,
        XlsxCleaningContext ctx)
    {        
        var customViewsElements = CustomViewsTraversal(doc).ToList();
        if (customViewsElements.Count > 0)
        {
            // All tuples share the same part and XDocument, so the first one supplies what is
            // saved afterwards.
            var (part, d, _) = customViewsElements[0];

            var anyRemoved = false;
            foreach (var (_, _, e) in customViewsElements)
            {
                var key = new MetadataEntry.CustomViews();
                var action = policy.GetAction(report.Path, key);

                if (action is not CleaningAction.Preserve)
                {
                    // ReSharper disable once ConvertIfStatementToSwitchStatement
                    if (action is CleaningAction.Remove or CleaningAction.StringReplace)
                    {
                        // Descendants yields parents before children, so a child may already be
                        // detached along with its parent; removing it then only detaches it from
                        // that parent.
                        e.Remove();
                        anyRemoved = true;
                    }
                    else
                    {
                        throw new System.InvalidOperationException(
                            $"Unexpected action for custom views: {action.GetType().Name}");
                    }
                }

                report.Add(key, action);
            }

            if (anyRemoved)
            {
                // The typed Workbook is cleaned and saved first, and then XmlHelpers.Save writes
                // the edited XDocument to the same part.
                CleanEmptyWorkbookViews(doc.WorkbookPart);
                XmlHelpers.Save(part, d);
            }
        }
        
        
        // This is a set, so a worksheet holding several CustomSheetViews containers is saved only
        // once.
        var worksheetsToSave = new HashSet<WorksheetPart>();
        // The traversal is materialised before the loop, because removing a CustomSheetViews
        // container would disturb the Descendants walk that yields it.
        foreach (var (wsPart, csv) in CustomSheetViewsTraversal(doc).ToList())
        {
            var anyRemoved = false;

            foreach (var csvRemove in csv.Elements<X.CustomSheetView>().ToList())
            {
                var key = new MetadataEntry.CustomViews();
                var action = policy.GetAction(report.Path, key);

                if (action is not CleaningAction.Preserve)
                {
                    // ReSharper disable once ConvertIfStatementToSwitchStatement
                    if (action is CleaningAction.Remove or CleaningAction.StringReplace)
                    {
                        csvRemove.Remove();
                        anyRemoved = true;
                    }
                    else
                    {
                        throw new System.InvalidOperationException(
                            $"Unexpected action for custom views: {action.GetType().Name}");
                    }
                }

                report.Add(key, action);
            }

            // An empty container is dropped even when nothing was removed in this pass, for
            // example one that held no views to begin with.
            if (!csv.HasChildren)
            {
                csv.Remove();
                anyRemoved = true;
            }

            if (anyRemoved)
            {
                worksheetsToSave.Add(wsPart);
            }
        }

        foreach (var ws in worksheetsToSave)
        {
            ws.Worksheet.AssertNotNull().Save();
        }
    }

    private static IEnumerable<(OpenXmlPart part, XDocument d, XElement e)> CustomViewsTraversal(SpreadsheetDocument doc)
    {
        if (doc.WorkbookPart == null)
        {
            yield break;
        }

        // The method yields nothing when there is no workbook part or when the loaded document has
        // no root.
        var d = XmlHelpers.Load(doc.WorkbookPart);

        if (d?.Root == null)
        {
            yield break;
        }

        var removableElements = d.Root.Descendants()
            .Where(e => e.Name.LocalName
                is "customViews"
                or "customWorkbookViews"
                or "customWorkbookView")
            .ToList();

        foreach (var e in removableElements)
        {
            yield return (doc.WorkbookPart, d, e);
        }
    }
    
    private static IEnumerable<(WorksheetPart wsPart, X.CustomSheetViews csv)> CustomSheetViewsTraversal(SpreadsheetDocument doc)
    {
        if (doc.WorkbookPart == null)
        {
            yield break;
        }

        foreach (var wsPart in doc.WorkbookPart.WorksheetParts)
        {
            // A worksheet part without a loaded Worksheet contributes nothing instead of throwing.
            foreach (var csv in wsPart.Worksheet?.Descendants<X.CustomSheetViews>() ?? [])
            {
                yield return (wsPart, csv);
            } 
        }
    }

    /// <summary>
    /// Only the first CustomWorkbookViews child of the workbook is removed, and the workbook is
    /// saved right away. Without a workbook or such an element, nothing happens.
    /// </summary>
    private static void CleanEmptyWorkbookViews(WorkbookPart? workbookPart)
    {
        if (workbookPart?.Workbook == null)
        {
            return;
        }

        var cwbv = workbookPart.Workbook.Elements<X.CustomWorkbookViews>().FirstOrDefault();
        if (cwbv == null)
        {
            return;
        }
        
        cwbv.Remove();
        workbookPart.Workbook.Save();
    }
}
