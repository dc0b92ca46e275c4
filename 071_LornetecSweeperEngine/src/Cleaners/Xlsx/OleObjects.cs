/*
 * Finds every embedded OLE object element in each worksheet, labels it with its sheet name and
 * ProgId, and either lists it in a scan report or, in Clean, applies the policy's action to it.
 * Remove and StringReplace are handled the same way. The embedded part linked by the element's
 * relationship id is deleted first, then the element and its emptied containers are taken out of
 * the worksheet.
 */
namespace Lornetec.Sweeper.Engine.Cleaners.Xlsx;

using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

/// <summary>
/// Removes embedded OLE objects from worksheets.
/// 
/// <para>
/// The embedded part referenced by each `&lt;oleObject&gt;` element is deleted,
/// then the element itself and any containers left empty by its removal.
/// </para>
/// </summary>
internal sealed class OleObjects : IStep
{
    /// <summary>
    /// Keeps the owning worksheet part so the embedded part can be deleted through that worksheet's
    /// relationships.
    /// </summary>
    private sealed record OleObjectInfo(WorksheetPart Part, OleObject OleObject, string Label);

    public void Scan(SpreadsheetDocument doc, FileScanBuilder report)
    {
        foreach (OleObjectInfo obj in GetOleObjects(doc))
        {
            report.Add(new MetadataEntry.OleObject(obj.Label));
        }
    }

    public void Clean(IPolicy policy, SpreadsheetDocument doc, FileCleaningBuilder report, XlsxCleaningContext ctx)
    {
        // The list is materialized before any removal so that detaching elements does not disturb
        // the lazy descendant walk.
        foreach (OleObjectInfo obj in GetOleObjects(doc).ToList())
        {
            var entry = new MetadataEntry.OleObject(obj.Label);
            CleaningAction action = policy.GetAction(report.Path, entry);
            switch (action)
            {
                case CleaningAction.Preserve:
                    break;

                case CleaningAction.Remove:
                case CleaningAction.StringReplace:
                    ClearOleObject(obj.Part, obj.OleObject);
                    RemoveOleObjectMarkup(obj.OleObject);
                    break;

                default:
                    throw new InvalidOperationException("Unexpected action for OLE objects: " + action.GetType().Name);
            }

            report.Add(entry, action);
        }
    }

    private static IEnumerable<OleObjectInfo> GetOleObjects(SpreadsheetDocument doc)
    {
        WorkbookPart? workbookPart = doc.WorkbookPart;
        // A workbook with no Sheets element yields no objects at all, even if worksheet parts
        // exist.
        if (workbookPart?.Workbook?.Sheets == null)
        {
            return Enumerable.Empty<OleObjectInfo>();
        }

        // Built once and shared by every worksheet's name lookup.
        IReadOnlyDictionary<string, string> sheetNamesByRelId = SheetRefs.BuildSheetNamesByRelId(workbookPart);
        return workbookPart.WorksheetParts.SelectMany(worksheetPart =>
        {
            if (worksheetPart.Worksheet == null)
            {
                return Enumerable.Empty<OleObjectInfo>();
            }

            string sheetName = SheetRefs.GetSheetName(workbookPart, sheetNamesByRelId, worksheetPart, "Sheet");
            return worksheetPart.Worksheet.Descendants<OleObject>()
                .Select(ole => new OleObjectInfo(worksheetPart, ole, QualifyOleObjectLabel(sheetName, ole)));
        });
    }

    private static string QualifyOleObjectLabel(string sheetName, OleObject ole)
    {
        // A missing or blank ProgId falls back to the generic label OLE object.
        string progId = ole.ProgId?.Value ?? "";
        return SheetRefs.QualifiedRef(sheetName, string.IsNullOrWhiteSpace(progId) ? "OLE object" : progId);
    }

    /// <summary>
    /// Removes the object's markup from the worksheet, together with any
    /// enclosing elements that are left empty, up to the `oleObjects` container.
    /// </summary>
    private static void RemoveOleObjectMarkup(OpenXmlElement oleObject)
    {
        OpenXmlElement? oleObjectsContainer = oleObject.Parent;

        // OleObject is wrapped in <oleObjects>; discard that too if it ends up empty.
        oleObject.Remove();
        // Climbs while the current ancestor has no children left. It stops after the oleObjects
        // element itself is removed, or at the first ancestor that still holds other children, so
        // a container that still holds other objects is left untouched.
        while (oleObjectsContainer != null && !oleObjectsContainer.HasChildren)
        {
            // Parent is read before Remove detaches the element.
            OpenXmlElement? parent = oleObjectsContainer.Parent;
            oleObjectsContainer.Remove();
            if (oleObjectsContainer.LocalName == "oleObjects")
            {
                break;
            }

            oleObjectsContainer = parent;
        }
    }

    private static void ClearOleObject(WorksheetPart part, OleObject oleObject)
    {
        // The id attribute is matched by local name and the relationships namespace. When it is
        // absent, FirstOrDefault yields a default attribute whose Value is null, so the method
        // returns without deleting anything.
        string? embeddedObjectRelId = oleObject.GetAttributes()
            .FirstOrDefault(a => a.LocalName == "id"
                && a.NamespaceUri == "http://schemas.openxmlformats.org/officeDocument/2006/relationships")
            .Value;

        if (string.IsNullOrWhiteSpace(embeddedObjectRelId))
        {
            return;
        }

        XmlHelpers.TryDeletePart(part, embeddedObjectRelId);
    }
}
