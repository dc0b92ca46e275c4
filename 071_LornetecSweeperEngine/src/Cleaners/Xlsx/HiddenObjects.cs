/*
 * Finds drawing objects on worksheets whose non-visual properties carry the hidden flag, and
 * reports or strips them. Scan and Clean share one lazy query over the drawing part of each
 * worksheet. Clean asks the policy about each object, then either detaches the object's container
 * from the drawing tree or, when no such container is found, just clears the hidden flag. Every
 * object found gets a report entry, preserved ones included.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Drawing.Spreadsheet;
using DocumentFormat.OpenXml.Packaging;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Sweeper.Engine.Cleaners.Xlsx
{
    internal sealed class HiddenObjects : IStep
    {
        public void Scan(SpreadsheetDocument doc, FileScanBuilder report)
        {
            foreach (var props in EnumerateAllObjectProperties(doc))
            {
                string? name = props.Name?.Value;
                report.Add(new MetadataEntry.HiddenObject(name));
            }
        }

        public void Clean(IPolicy policy, SpreadsheetDocument doc, FileCleaningBuilder report, XlsxCleaningContext ctx)
        {
            // ToList fixes the set before any removal, so detaching elements can't change what the
            // lazy Descendants query still has to visit. If one removed container holds several
            // hidden objects, the later ones are already detached, so TryRemoveDrawingRoot finds
            // no root and only their flag is cleared.
            foreach (var props in EnumerateAllObjectProperties(doc).ToList())
            {
                var entry = new MetadataEntry.HiddenObject(props.Name?.Value);
                var action = policy.GetAction(report.Path, entry);
                switch (action)
                {
                    case CleaningAction.Preserve:
                        // Preserved.
                        break;
                    case CleaningAction.Remove:
                    case CleaningAction.StringReplace:
                        if (!TryRemoveDrawingRoot(props))
                        {
                            props.Hidden = null;
                        }

                        break;
                    default:
                        throw new InvalidOperationException(
                            "Unexpected action for hidden objects: " + action.GetType().Name);
                }

                report.Add(entry, action);
            }
        }

        private static IEnumerable<NonVisualDrawingProperties> EnumerateAllObjectProperties(SpreadsheetDocument doc)
        {
            return (doc.WorkbookPart?.WorksheetParts ?? Enumerable.Empty<WorksheetPart>())
                .Select(ws => ws.DrawingsPart?.WorksheetDrawing)
                .WhereNotNull()
                .SelectMany(drawing => drawing.Descendants<NonVisualDrawingProperties>()
                    .Select(props => new { drawing, props }))
                .Where(t => t.props.Hidden?.Value ?? false)
                .Select(t => t.props);
        }

        /// <summary>
        /// Walks up from the properties element and removes the first ancestor that sits directly
        /// under the WorksheetDrawing or directly under a GroupShape. A group's own
        /// NonVisualGroupShapeProperties is stepped past, so a hidden group is removed whole rather
        /// than only its properties. Returns false once it reaches an element with no parent.
        /// </summary>
        private static bool TryRemoveDrawingRoot(OpenXmlElement element)
        {
            // Find the drawing root container (WorksheetDrawing for shapes/charts at the root
            // level, GroupShape for shapes within a group).
            OpenXmlElement? current = element;

            while (current.Parent != null)
            {
                var parent = current.Parent;

                if (parent is WorksheetDrawing || (parent is GroupShape && current is not NonVisualGroupShapeProperties))
                {
                    current.Remove();
                    return true;
                }

                current = parent;
            }

            return false;
        }
    }
}
