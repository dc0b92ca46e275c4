/*
 * Accepts move revisions in a WordprocessingML body by changing its structure. Run first merges
 * each chain of paragraphs joined by an open moveFrom range into one paragraph. It then walks the
 * tree children-first, deleting moveFrom content, unwrapping moveTo and removing or collapsing the
 * elements an earlier ForwardSweep pass flagged. When moveFrom content existed, it also drops
 * table rows whose cells lost all block content.
 */
namespace Lornetec.Docx.Processor.AcceptorSteps;

using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Processor.Utility;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;
using Lornetec.Docx.Schema.XNames;

static class RevisionAccepterNames
{
    static readonly XNamespace rsPTOffice = "http://www.codeplex.com/PowerTools/2009/RevisionAccepter";
    internal static readonly XName UniqueId    = rsPTOffice + "UniqueId";
    internal static readonly XName RunIds      = rsPTOffice + "RunIds";
}

static class StructuralMutations
{
    /// <summary>
    /// A table row survives the moveFrom cleanup only if some cell still has a direct child with
    /// one of these names.
    /// </summary>
    static readonly HashSet<XName> BlockLevelContainersThatMayEndUpEmpty = new ()
    {
        W.p, W.tbl, W.sdt, W.customXml, W.del, W.ins, M.oMath, M.oMathPara, W.moveTo,
    };

    /// <summary>
    /// A run of consecutive siblings sharing one Kind, built by GroupMovedParagraphs.
    /// </summary>
    class ElementRun
    {
        public ItemType       Kind;
        public List<XElement> Elements = new ();
    }

    enum ItemType { Intermediary = 0, Processed = 1, }

    internal static void Run(XElement documentElement, ForwardSweep.PassAResult passA, bool hasMoveFrom)
    {
        // Merging runs first, while the moveFrom range markers that identify chains are still
        // present.
        ProcessSectionPropertiesElements(documentElement);

        // Post-order visits children before parents, so a w:tr is tested after the removals inside
        // its cells.
        foreach (var element in documentElement.PostOrderDescendants(null, _ => true).BufferOne())
        {
            var name = element.Name;

            if (name == W.moveFrom)
            {
                element.Remove();
            }
            else if (name == W.moveTo)
            {
                // Its children take its place, so moved-to content stays as ordinary content.
                element.ReplaceWith(element.Nodes().ToList());
            }
            else if (passA.ElementsToRemove.Contains(element))
            {
                element.Remove();
            }
            else if (name == W.sdt && passA.SdtElementsToCollapse.Contains(element))
            {
                var content = element.Element(W.sdtContent);
                // With no sdtContent there is nothing to keep, so the whole sdt goes.
                if (content != null)
                    element.ReplaceWith(content.Nodes().ToList());
                else
                    element.Remove();
            }
            else if (passA.MoveFromSdtElementsToDelete.Contains(element))
            {
                element.Remove();
            }
            else if (hasMoveFrom && name == W.tr)
            {
                // A row whose cells held only removed moveFrom paragraphs has no qualifying cell
                // child and is deleted.
                if (!element.Descendants(W.tc).Any(tc => tc.Elements().Any(tcc => BlockLevelContainersThatMayEndUpEmpty.Contains(tcc.Name))))
                    element.Remove();
            }
        }
    }

    static void ProcessSectionPropertiesElements(XElement xe)
    {
        var paraGroups = xe.DescendantsAndSelf()
            .Where(e => ContentClasses.BlockLevelContentContainers.Contains(e.Name))
            .ToList();

        foreach (var para in paraGroups)
        {
            // Example: [p1 opening a moveFrom range, p2, p3, tbl] gives Processed [p1, p2] and
            // Intermediary [p3, tbl], since only the paragraph right after an opener joins it.
            var runGroups = GroupMovedParagraphs(para.Elements().ToList());

            if (runGroups.Count == 1 && runGroups[0].Kind == ItemType.Intermediary)
                continue;

            foreach (var group in runGroups)
            {
                XElement first = null, last = null;

                if (group.Kind == ItemType.Processed && group.Elements.Count >= 2)
                {
                    first = group.Elements.First();
                    last  = group.Elements.Last();
                    // If the last paragraph mark is not a moveFrom, its properties and section
                    // break survive; otherwise the first paragraph's do.
                    bool lastMarkKept = !HasMovedFromParagraphMark(last);
                    XElement root = lastMarkKept ? last : first;
                    // Every other paragraph's sectPr is handed over with the kept one, if any, so
                    // header and footer references outlive those paragraphs.
                    ParagraphMarkProcessing.MoveHeaderFooterReferencesToNextSection(
                        group.Elements.Where(e => !ReferenceEquals(e, root)).Elements(W.pPr).Elements(W.sectPr),
                        lastMarkKept ? last.Elements(W.pPr).Elements(W.sectPr).FirstOrDefault() : null,
                        last);

                    if (lastMarkKept)
                    {
                        first.Elements(W.pPr).Remove();
                        // last is still attached, so LINQ to XML adds a copy of its pPr; the
                        // original leaves with last below.
                        first.AddFirst(last.Elements(W.pPr));
                    }

                    // Later paragraphs give their non-pPr children to first in order, then are
                    // removed.
                    foreach (var mergedParagraph in group.Elements.Skip(1))
                    {
                        foreach (var child in mergedParagraph.Elements().Where(e => e.Name != W.pPr).ToList())
                        {
                            child.Remove();
                            first.Add(child);
                        }
                        mergedParagraph.Remove();
                    }
                }
            }
        }
    }

    static bool HasMovedFromParagraphMark(XElement paragraph)
    {
        return paragraph.Elements(W.pPr).Elements(W.rPr).Elements(W.moveFrom).Any();
    }

    static List<ElementRun> GroupMovedParagraphs(List<XElement> elements)
    {
        var groups = new List<ElementRun>();
        ElementRun current = null;
        bool previousStartsMove = false;

        foreach (var element in elements)
        {
            bool isParagraph = element.Name == W.p;
            // A paragraph opens a chain when it starts a moveFrom range without closing it.
            bool startsMove = isParagraph
                && element.Elements(W.moveFromRangeStart).Any()
                && !element.Elements(W.moveFromRangeEnd).Any();
            var kind = isParagraph && (startsMove || previousStartsMove) ? ItemType.Processed : ItemType.Intermediary;

            if (current == null || current.Kind != kind)
            {
                current = new ElementRun { Kind = kind };
                groups.Add(current);
            }

            current.Elements.Add(element);
            previousStartsMove = startsMove;
        }

        return groups;
    }
}
