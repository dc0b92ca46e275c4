/*
 * Finds, in each content part, the `<w:object>` elements that contain an `o:OLEObject` and handles
 * them as embedded objects. Scan only adds one report entry per object. Clean asks the policy
 * about each object. It either leaves the object in place or deletes the parts the object
 * references and then detaches the element. Both passes pick out objects the same way, so their
 * counts agree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Format;
using Lornetec.Docx.Schema;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;
using static Lornetec.Sweeper.Engine.Reports.MetadataEntry;

namespace Lornetec.Sweeper.Engine.Cleaners.Docx
{
    /// <summary>
    /// Detects embedded OLE objects and removes the <c>&lt;w:object&gt;</c> wrappers, along with their embedded parts.
    /// </summary>
    internal sealed class OleObjects : IStep
    {
        public void Scan(DocxDocument doc, FileScanBuilder report)
        {
            foreach (DocxPart part in doc.ContentParts)
            {
                var root = part.XRoot;
                // Parts with no parsed XML root have nothing to search and are skipped.
                if (root == null)
                {
                    continue;
                }

                // The list is built in full before any removal, so `Clean` can detach elements
                // without changing the lazy `Descendants` sequence it came from.
                List<XElement> objects = root.Descendants(XNames.W.@object)
                                             .Where(o => o.Descendants(XNames.O.OLEObject).Any()).ToList();
                if (objects.Count == 0)
                {
                    continue;
                }

                // Each object adds its own identical entry, so three objects in a part give three
                // entries.
                foreach (XElement _ in objects)
                {
                    report.Add(new OleObject("OLE object present"));
                }
            }
        }

        public void Clean(IPolicy policy, DocxDocument doc, FileCleaningBuilder report)
        {
            foreach (DocxPart part in doc.ContentParts)
            {
                var root = part.XRoot;
                if (root == null)
                {
                    continue;
                }

                List<XElement> objects = root.Descendants(XNames.W.@object)
                                             .Where(o => o.Descendants(XNames.O.OLEObject).Any()).ToList();
                if (objects.Count == 0)
                {
                    continue;
                }

                foreach (var obj in objects)
                {
                    var entry = new OleObject("OLE object present");
                    var action = policy.GetAction(report.Path, entry);

                    switch (action)
                    {
                        case CleaningAction.Preserve:
                            report.Add(entry, action);
                            break;

                        // There is no text to substitute in a binary object, so StringReplace is
                        // handled the same way as Remove.
                        case CleaningAction.Remove:
                        case CleaningAction.StringReplace:
                            // The relationship IDs are read from this element's subtree, so this
                            // call needs `obj` with its `OLEObject` children.
                            RemoveBinaryPart(part, obj);
                            obj.Remove();
                            report.Add(entry, action);
                            break;

                        default:
                            // Any other action stops the clean with an exception, and objects not
                            // yet processed stay in the document.
                            throw new InvalidOperationException($"Unexpected clean action: {action.GetType().Name}");
                    }
                }
            }
        }

        /// <summary>Removes the embedded parts referenced from the object's OLEObject elements.</summary>
        private static void RemoveBinaryPart(DocxPart part, XElement obj)
        {
            // Missing or blank `r:id` values are skipped. Duplicates are collapsed, so two
            // `OLEObject` elements that both point to "rId5" delete that part only once.
            var olepIds = obj.Descendants(XNames.O.OLEObject)
                             .Select(e => e.AttributeValue(XNames.R.id))
                             .Where(id => !string.IsNullOrWhiteSpace(id))
                             .Distinct(StringComparer.Ordinal)
                             .ToList();

            foreach (var id in olepIds)
            {
                part.DeletePart(id);
            }
        }
    }
}
