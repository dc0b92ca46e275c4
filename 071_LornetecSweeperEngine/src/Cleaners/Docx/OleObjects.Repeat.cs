using Lornetec.Docx.Format;
using Lornetec.Docx.Schema;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;
using Lornetec.Xml;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lornetec.Sweeper.Engine.Cleaners.Docx
{
    /// <summary>
    /// A <see cref="IStep"/> for removing or preserving OLE objects in docx documents.
    /// See section 11.3.2 for details.
    /// https://learn.microsoft.com/en-us/openspecs/office_standards/ms-oi29500/f75f181c-4d17-4791-9042-c8f5ceaa545b
    /// </summary>
    internal sealed class OleObjects : IStep
    {
        /// <inheritdoc />
        public void Scan(DocxDocument doc, FileScanBuilder report)
        {
            // Each content part is checked separately, and a part whose XRoot is null is skipped.
            foreach (DocxPart part in doc.ContentParts)
            {
                XElement root = part.XRoot;
                if (root != null)
                {
                    // Only w:object elements that contain an o:OLEObject count. Other w:object
                    // content is left alone and not reported.
                    var candidates = root
                        .Descendants(XNames.W.@object)
                        .Where(o => o.Descendants(XNames.O.OLEObject).Any())
                        .ToList();

                    // One entry is added per matching object, so two embedded objects in a part
                    // give two report entries.
                    if (candidates.Count > 0)
                    {
                        // OLE objects can be embedded in shapes (like Graphic Objects)
                        // however, this isn't necessary for them to be rendered.
                        // Therefore, it doesn't matter if the object is embedded in the shape or not.
                        foreach (var _ in candidates)
                        {
                            var entry = new MetadataEntry.OleObject("OLE object present");
                            report.Add(entry);
                        }
                    }
                }
            }
        }

        /// <inheritdoc />
        public void Clean(IPolicy policy, DocxDocument doc, FileCleaningBuilder report)
        {
            // This uses the same candidate selection as Scan, so the findings reported here match
            // the scan.
            foreach (DocxPart part in doc.ContentParts)
            {
                XElement root = part.XRoot;
                if (root != null)
                {
                    // The matches are copied into a list before anything is removed, so removing
                    // an element never changes the sequence being enumerated.
                    var candidates = root
                        .Descendants(XNames.W.@object)
                        .Where(o => o.Descendants(XNames.O.OLEObject).Any())
                        .ToList();

                    if (candidates.Count > 0)
                    {
                        // OLE objects can be embedded in shapes (like Graphic Objects)
                        // however, this isn't necessary for them to be rendered.
                        // Therefore, it doesn't matter if the object is embedded in the shape or not.
                        foreach (var candidate in candidates)
                        {
                            var entry = new MetadataEntry.OleObject("OLE object present");
                            // The policy decides each object on its own, so one object can be kept
                            // while another in the same part is removed.
                            var action = policy.GetAction(report.Path, entry);

                            switch (action)
                            {
                                case CleaningAction.Preserve:
                                    report.Add(entry, action);
                                    break;
                                case CleaningAction.Remove:
                                // StringReplace is handled the same way as Remove, because an
                                // embedded object has no text to substitute.
                                case CleaningAction.StringReplace:
                                    // The linked parts are deleted before the element is removed,
                                    // because their relationship ids are read from the element's
                                    // descendants.
                                    DeleteOleObjectParts(part, candidate);
                                    candidate.Remove();
                                    report.Add(entry, action);
                                    break;
                                default:
                                    throw new InvalidOperationException("Unexpected clean action: " + action.GetType().Name);
                            }
                        }
                    }
                }
            }
        }

        private static void DeleteOleObjectParts(DocxPart part, XElement element)
        {
            // Blank ids are skipped and repeated ids are collapsed with ordinal comparison, so
            // each relationship is deleted at most once per object.
            var ids = element.Descendants(XNames.O.OLEObject)
                .Select(e => e.AttributeValue(XNames.R.id))
                .Where(id => !string.IsNullOrWhiteSpace(id))
                .Distinct(StringComparer.Ordinal)
                .ToList();

            foreach (var id in ids)
            {
                part.DeletePart(id);
            }
        }
    }
}
