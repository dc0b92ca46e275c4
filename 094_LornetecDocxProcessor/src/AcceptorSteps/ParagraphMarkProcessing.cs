/*
 * Accepts deleted and moved-from paragraph marks by merging each such paragraph with the paragraph
 * after it, then rebuilds run-level content controls that the merge destroyed. Run tags every w:r
 * and every w:sdt with a sequential UniqueId, stores on each sdt the comma-joined ids of its runs,
 * and deep-copies every sdt before anything changes. ProcessContainerChildren groups the children
 * of each block-level container and folds each group of marked paragraphs into one, moving header
 * and footer references from dropped section breaks onward. RestoreContentControlsFromAttributes
 * then matches the copies against the sdts still present and re-wraps the surviving runs of each
 * lost one by run id.
 */
using System;
using DocumentFormat.OpenXml;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Processor.Utility;
using Lornetec.Docx.Schema;
using Lornetec.Xml;
using Lornetec.Utilities.NetStandard.Extensions;
using static Lornetec.Docx.Processor.Utility.PtExtensions;

namespace Lornetec.Docx.Processor.AcceptorSteps;

internal static class ParagraphMarkProcessing
{


    /// <summary>
    /// Wrappers that IsSafelyIgnorable looks through: their children are judged instead of them, so
    /// a paragraph whose only content is an empty w:ins still counts as empty.
    /// </summary>
    private static readonly HashSet<Xml.XName> ContentWrapperElements = new()
    {
        XNames.W.dir,
        XNames.W.bdo,
        
        XNames.W.customXml, 
        XNames.W.ins, 
        XNames.W.moveTo,
        
        XNames.W.sdt,
        XNames.W.sdtContent, 
        
        XNames.W.smartTag, 
    };

    /// <summary>
    /// Text runs + things a run can contain.
    ///
    /// List here:
    /// https://docs.microsoft.com/en-gb/dotnet/api/documentformat.openxml.wordprocessing.run?view=openxml-2.8.1
    /// </summary>
    internal static readonly HashSet<Xml.XName> RunContentElements = new()
    {
        // Defined on Run:
        XNames.W.r,
        XNames.W.fldSimple,
        XNames.W.hyperlink,
        XNames.W.subDoc,
        XNames.W.smartTag,
        XNames.W.smartTagPr,

        // Defined on RunBase:
        XNames.W.drawing,
        XNames.W.pict,
        XNames.W.@object,
        XNames.MC.AlternateContent,
        XNames.W.t,
        XNames.W.delText,
        XNames.W.br,
        XNames.W.cr,
        XNames.W.tab,
        XNames.W.ptab,
        XNames.W.sym,

        XNames.W.pgNum,
        XNames.W.noBreakHyphen,
        XNames.W.softHyphen,
        XNames.W.instrText,
        XNames.W.delInstrText,
        XNames.W.fldChar,
        XNames.W.ruby,
        XNames.W.contentPart,
        XNames.W.annotationRef,
        XNames.W.footnoteRef,
        XNames.W.endnoteRef,
        XNames.W.footnoteReference,
        XNames.W.endnoteReference,
        XNames.W.separator,
        XNames.W.continuationSeparator,

        XNames.W.dayShort,
        XNames.W.monthShort,
        XNames.W.yearShort,
        XNames.W.dayLong,
        XNames.W.monthLong,
        XNames.W.yearLong,
    };


    /// <summary>
    /// Paragraph level elements that are not allowed to appear inside Run.
    ///
    /// List here:
    /// https://docs.microsoft.com/en-gb/dotnet/api/documentformat.openxml.wordprocessing.runbase?view=openxml-2.8.1
    /// </summary>
    internal static readonly HashSet<Xml.XName> NonRunContentElements = new()
    {
        XNames.W.bookmarkStart,
        XNames.W.bookmarkEnd,
        XNames.W.commentRangeStart,
        XNames.W.commentRangeEnd,
        XNames.W.commentReference,
        XNames.W.lastRenderedPageBreak,

        XNames.W.customXmlDelRangeStart,
        XNames.W.customXmlDelRangeEnd,
        XNames.W.customXmlInsRangeStart,
        XNames.W.customXmlInsRangeEnd,
        XNames.W.customXmlMoveFromRangeStart,
        XNames.W.customXmlMoveFromRangeEnd,
        XNames.W.customXmlMoveToRangeStart,
        XNames.W.customXmlMoveToRangeEnd,
        XNames.W.customXmlPr,
        XNames.W.del,
        XNames.W.moveFrom,
        XNames.W.moveFromRangeStart,
        XNames.W.moveFromRangeEnd,
        XNames.W.moveToRangeStart,
        XNames.W.moveToRangeEnd,
        XNames.W.permStart,
        XNames.W.permEnd,
        XNames.W.proofErr,
        XNames.W.sdtEndPr,
        XNames.W.sdtPr,
    };


    /// <summary>
    /// Element order within SDT when duplicating it into siblings should be as follows:
    /// </summary>
    private static readonly Dictionary<Xml.XName, int> SdtChildOrder = new()
    {
        { XNames.W.sdtPr, 10 },
        { XNames.W.sdtEndPr, 20 },
        { XNames.W.sdtContent, 30 },
        { XNames.W.bookmarkStart, 40 },
        { XNames.W.bookmarkEnd, 50 },
    };
    
    
    /// <summary>
    /// Copy of a content control taken before paragraphs are merged
    /// </summary>
    private record SdtSnapshot(string UniqueId,
        string RunIds,
        XElement SdtElement)
    {
        /// <summary>
        /// Reads the ids written by AssignPropertiesToRunContentControls and keeps a deep copy of
        /// the whole control, including its runs with their UniqueId attributes, so later edits to
        /// the live element do not reach the copy; either id is null when its attribute is absent.
        /// </summary>
        public static SdtSnapshot From(XElement sdt)
        {
            return new SdtSnapshot(
                UniqueId: sdt.Attribute(RevisionAccepterNames.UniqueId)?.Value,
                RunIds: sdt.Attribute(RevisionAccepterNames.RunIds)?.Value,
                SdtElement: new XElement(sdt));
        }
    }

    
    /// <summary>
    /// The steps must run in this order: run ids must exist before the sdt run lists are built,
    /// both must exist before the snapshots are copied, and the snapshots must be taken before any
    /// merging, because restoring works only by matching these ids.
    /// </summary>
    internal static void Run(Xml.XElement documentElement)
    {
        // Assign a unique ID to each run of the document, this is used to find the runs
        // again after paragraphs have been merged.
        AddUniqueIdToRuns(documentElement);
        
        // Assign additional properties to run based content controls, this is used later on
        // when we split paragraphs apart.
        AssignPropertiesToRunContentControls(documentElement);

        // Snapshot the SDT properties at the start of the pipeline so we have an unmodified
        // copy to use when restoring elements later on (i.e. we may modify the attributes
        // of the actual underlying SDTs later on).
        var sdtSnapshots = documentElement
            .Descendants(XNames.W.sdt)
            .ToList()
            .Select(SdtSnapshot.From)
            .ToList();

        // Join paragraphs whose paragraph marks were deleted with the paragraph that follows them
        
        foreach(var container in documentElement.DescendantsAndSelf().Where(static e => ContentClasses.BlockLevelContentContainers.Contains(e.Name)).ToList())
            ProcessContainerChildren(container);

        // Restore the run content controls that were lost when paragraphs were merged
        RestoreContentControlsFromAttributes(documentElement, sdtSnapshots);
    }
    
    /// <summary>
    /// Folds runs of paragraphs with deleted or moved-from marks in one container into the
    /// paragraph that follows them, then recurses into containers nested under the container's
    /// other children.
    /// </summary>
    private static void ProcessContainerChildren(Xml.XElement containerElement)
    {
        // One entry per direct child, in order, pairing it with the paragraph that holds its mark,
        // or null when it has none.
        var childrenByParaMark = new List<(Xml.XElement child, Xml.XElement paraMarkHolder)>();
        
        FillParagraphHoldersForChildren(containerElement, childrenByParaMark);

        if (childrenByParaMark.Count == 0)
            return;

        var groupIndex = 0;
        var parasToProcess = new List<(GroupKind type, int groupIndex)>();

        // True while the current group has met a marked paragraph and still waits for the
        // paragraph that takes its content; such a group ends with the first unmarked paragraph.
        var lastWasPara = false;
        
        // Trace for children p1 (deleted mark), p2 (deleted mark), p3, p4: p1 opens group 1 as
        // Para, p2 joins it, p3 closes it as Para, p4 opens group 2 as BreakGroup, so p1 to p3
        // fold into one paragraph and p4 stays.
        for (int i = 0; i < childrenByParaMark.Count; i++)
        {
            (var child, var paraMarkHolder) = childrenByParaMark[i];

            // Tables, section properties, content controls and math elements each start a group of
            // their own and end any pending merge, so a marked paragraph right before a table is
            // not joined across it.
            if (ShouldBreakGroup(paraMarkHolder, child))
            {
                lastWasPara = false;
                groupIndex++;
                parasToProcess.Add((GroupKind.BreakGroup, groupIndex));
            }
            else if (paraMarkHolder?.Name == XNames.W.p)
            {
                // The mark counts as removed when the run properties inside the paragraph's pPr
                // hold w:del or w:moveFrom.
                if (paraMarkHolder.Elements(XNames.W.pPr).Elements(XNames.W.rPr).Elements().Any(static m => m.Name == XNames.W.del || m.Name == XNames.W.moveFrom))
                {
                    if(!lastWasPara)
                    {
                        groupIndex++;
                        lastWasPara = true;
                    }
                    parasToProcess.Add((GroupKind.Para, groupIndex));
                }
                else if(lastWasPara)
                {
                    parasToProcess.Add((GroupKind.Para, groupIndex));
                    lastWasPara = false;
                }
                else
                {
                    groupIndex++;
                    parasToProcess.Add((GroupKind.BreakGroup, groupIndex));
                }
            }
            else
            {
                // A child with no paragraph keeps the current group index without opening a group,
                // so an element such as a bookmark between two marked paragraphs is folded in with
                // them, while lastWasPara stays as it was.
                parasToProcess.Add((GroupKind.BreakGroup, groupIndex));
            }
        }
        var groupIndices = new List<List<int>>();
        var types = new List<GroupKind>();
        
        var currentIndex = -1;
        // Splits the flat list into runs of equal group index; each group's kind comes from its
        // first entry, so a BreakGroup entry that follows a Para entry with the same index is
        // still folded.
        for (var i = 0; i < parasToProcess.Count; i++)
        {
            if (parasToProcess[i].groupIndex != currentIndex)
            {
                groupIndices.Add([]);
                types.Add(parasToProcess[i].type);
                
                currentIndex = parasToProcess[i].groupIndex;
            }
            
            groupIndices[^1].Add(i);
        }

        // Walks the groups from last to first; the next child of a group is read from the list
        // built before any changes, so its name reflects the element as first seen.
        for (var group = groupIndices.Count - 1; group >= 0; group--)
        {
            if (types[group] != GroupKind.Para) 
                continue;
            var groups = groupIndices[group];
            if(groups.Count == 0)
                continue;
                
            var groupItems = groups.Select(i => childrenByParaMark[i]).ToList();
            
            // The last paragraph in the group is the one whose mark survives; its pPr becomes the
            // merged paragraph's properties.
            var candidatePara = groupItems.Select(x => x.paraMarkHolder).Where(x => x != null && x.Name == XNames.W.p).LastOrDefault();
            
            if (candidatePara != null)
            {
                var lastChildIndex = groups[^1];
                var nextItem = lastChildIndex + 1 < childrenByParaMark.Count ? childrenByParaMark[lastChildIndex + 1].child : null;
                
                var hasCandidateDelPara = candidatePara.Elements(XNames.W.pPr).Elements(XNames.W.rPr).Elements(XNames.W.del).Any();
                // A group is dropped only when its last paragraph has a deleted mark (moveFrom
                // does not count here), nothing or a table follows it in the container, and its
                // paragraphs hold no content per IsSafelyIgnorable.
                var nextIsNotPara = nextItem == null || nextItem.Name == XNames.W.tbl;
                
                if (hasCandidateDelPara && nextIsNotPara)
                {
                    // May throw ArgumentOutOfRangeException when a paragraph child is in none of
                    // the element lists.
                    if (IsSafelyIgnorable(groupItems
                        .Select(x => x.paraMarkHolder)
                        .WhereNotNull()
                        .Where(static e => e.Name == XNames.W.p)
                        .SelectMany(static e => e.Elements()))
                       )
                    {
                        // The deleted paragraphs hold no content and nothing follows that
                        // could take their mark, so drop them entirely.
                        FoldParagraphs(groupItems, null);

                        // FoldParagraphs above runs before this removal, so the last child still
                        // has its following siblings when a target section break is searched.
                        groupItems
                            .Select(x => x.child)
                            .Remove();
                        continue;
                    }
                }
                
                // Called before pPr is copied, so header and footer references moved into the kept
                // paragraph's sectPr end up in the merged paragraph.
                FoldParagraphs(groupItems, candidatePara);

                // Passing elements that already have a parent copies them, so the new paragraph
                // gets its own copy of the kept pPr.
                XElement finalParagraph = new (XNames.W.p,
                    candidatePara.Elements(XNames.W.pPr));

                // The merged paragraph takes the first child's place; the other children are
                // detached next, and their contents are added back below.
                groupItems[0].child.ReplaceWith(finalParagraph);

                groupItems
                    .Skip(1)
                    .Select(x => x.child)
                    .Remove();

                // For a child whose mark sits in a nested paragraph, that paragraph's contents are
                // used instead of the child itself; a child with no paragraph is added whole.
                var elementsToAdd = groupItems
                    .Select(x => (x.paraMarkHolder ?? x.child));

                // Example: p1 holding run A with a deleted mark and p2 holding run B give one w:p
                // with p2's pPr followed by A then B.
                finalParagraph.Add(
                    elementsToAdd.Select(x => ReplacementValue(x)));
            }
        }
        // Containers nested inside other children are processed with the same rules on their own
        // children.
        foreach (var child in containerElement.Elements().ToList())
        {
            if (ContentClasses.BlockLevelContentContainers.Contains(child.Name))
                continue;
            
            foreach(var container in child.DescendantsAndSelf().Where(static e => ContentClasses.BlockLevelContentContainers.Contains(e.Name)).ToList())
                ProcessContainerChildren(container);
        }
    }

    /// <summary>
    /// Collects the section breaks held in the marks of every paragraph that will be discarded,
    /// that is all group paragraphs except keptParagraph, which is null when the whole group is
    /// dropped.
    /// </summary>
    private static void FoldParagraphs(List<(XElement child, XElement paraMarkHolder)> group, XElement keptParagraph)
    {
        var droppedSectPrs = group
            .Select(x => x.paraMarkHolder)
            .Where(p => p != null && p != keptParagraph)
            .SelectMany(static p => p.Elements(XNames.W.pPr).Elements(XNames.W.sectPr));

        // Header/footer references of the section breaks that are dropped move on to the
        // kept section break, or else to the next one in the document.
        MoveHeaderFooterReferencesToNextSection(
            droppedSectPrs,
            keptParagraph?.Elements(XNames.W.pPr).Elements(XNames.W.sectPr).FirstOrDefault(),
            group[^1].child);
    }

    /// <summary>
    /// Copies the header and footer references of the last dropped section break that has any to
    /// keptSectPr or, without one, to the first sectPr found at or below the siblings after
    /// groupEnd; nothing happens when no dropped break has references, no target exists, or the
    /// target already has its own references.
    /// </summary>
    internal static void MoveHeaderFooterReferencesToNextSection(IEnumerable<XElement> droppedSectPrs, XElement keptSectPr, XElement groupEnd)
    {
        // LastOrDefault picks the latest break with references, so with three dropped breaks of
        // which only the first two have references, the second one's are moved.
        var refsToMove = droppedSectPrs
            .Select(LiftHeaderFooterRefs)
            .LastOrDefault(static r => r.Count > 0);

        if (refsToMove == null)
            return;

        var target = keptSectPr
                     ?? groupEnd.ElementsAfterSelf().DescendantsAndSelf(XNames.W.sectPr).FirstOrDefault();

        if (target == null)
            return;

        if (LiftHeaderFooterRefs(target).Count > 0)
            return;

        // Copies are added at the start of the target, ahead of its other settings.
        target.AddFirst(refsToMove.Select(r => new XElement(r)));
        
        List<XElement> LiftHeaderFooterRefs(XElement sectPr)
        {
            return
            sectPr.Elements()
                .Where(static e => e.Name == XNames.W.headerReference || e.Name == XNames.W.footerReference)
                .ToList();
        }
    }

    /// <summary>
    /// For each child, the first element at or below it that is a paragraph, cell or text box
    /// content decides its mark holder; when a cell or text box content comes first, as in a table,
    /// the child gets null, so it never counts as a paragraph through its inner paragraphs.
    /// </summary>
    private static void FillParagraphHoldersForChildren(Xml.XElement containerElement, List<(XElement child, XElement paraMarkHolder)> result)
    {
        foreach (var child in containerElement.Elements())
        {
            var paraMark = child.DescendantsAndSelf()
                .FirstOrDefault(static e => e.Name == XNames.W.p || e.Name == XNames.W.tc || e.Name == XNames.W.txbxContent);

            if (paraMark?.Name is { } name
                && (name == XNames.W.tc || name == XNames.W.txbxContent)
               )
                paraMark = null;

            result.Add((child, paraMark));
        }
    }

    /// <summary>
    /// Empties a paragraph and returns its children other than pPr, now detached, for adding to the
    /// merged paragraph; any other element is returned as it is. The pPr of each folded paragraph
    /// is dropped here, and only the kept one's copy survives.
    /// </summary>
    private static IEnumerable<object> ReplacementValue(XElement a)
    {
        // Cleanup paragraphs that were only being used to end run containers
        // (I.e. no longer have content), and instead return the properties of the
        // paragraph:
        
        if (a.Name == XNames.W.p)
        {
            var kept = a.Elements().Where(static e => e.Name != XNames.W.pPr).ToList();
            a.RemoveAll();
            return kept;
        }
        return [a];
    }

    /// <summary>
    /// True when either the child or its mark holder is a table, section properties, a content
    /// control, or any element in the math namespace.
    /// </summary>
    private static bool ShouldBreakGroup(XElement paragraph, XElement child)
        => paragraph is { Name: var name } && (name == XNames.W.tbl|| name == XNames.W.sectPr || name == XNames.W.sdt || name.Namespace == XNames.M.m.Namespace)
           || child.Name == XNames.W.tbl || child.Name == XNames.W.sectPr || child.Name == XNames.W.sdt || child.Name.Namespace == XNames.M.m.Namespace;

    

    /// <summary>
    /// True when, after looking through wrapper elements and skipping pPr, no element is run
    /// content or math; elements of NonRunContentElements such as bookmarks and proofing marks do
    /// not count as content.
    /// </summary>
    private static bool IsSafelyIgnorable(IEnumerable<IReadOnlyXElement> elements)
    {
        return !elements
            .SelectMany(static e => IterateChildrenRec(e))
            .Select(static e => e.Name)
            .Any(IsContentElement);

        static IEnumerable<IReadOnlyXElement> IterateChildrenRec(IReadOnlyXElement element)
        {
            // smartTag is both a wrapper and run content; this check comes first, so it is looked
            // through rather than counted.
            if (ContentWrapperElements.Contains(element.Name))
                return element.Elements().SelectMany(IterateChildrenRec);
            
            if (element.Name == XNames.W.pPr)
                return [];
            
            return element.ToEnumerable();
        }

        

        static bool IsContentElement(XName ceName)
        {
            if (RunContentElements.Contains(ceName) || ceName.Namespace == XNames.M.m.Namespace)
                return true;

            if (NonRunContentElements.Contains(ceName))
                return false;

            // Names in neither list stop the step instead of being guessed; Any stops at the first
            // content element, so an unknown name after it goes unchecked.
            throw new ArgumentOutOfRangeException(nameof(ceName), ceName, "Encountered unexpected element when checking paragraph content");
        }
    }

    /// <summary>
    /// Gives each run a unique id so that runs can be matched up again after
    /// paragraphs have been merged.
    /// </summary>
    private static void AddUniqueIdToRuns(Xml.XElement documentElement)
    {
        var count = 0;
        // Ids count up from 0 in document order and are written as attributes, so they move with
        // the run wherever merging places it.
        foreach (var e in documentElement.Descendants().Where(static e => e.Name == XNames.W.r))
        {
            e.Add(new XAttribute(RevisionAccepterNames.UniqueId, count++));
        }
    }

    /// <summary>
    /// Give unique ids and lists of run ids for run based content controls. This is so we 
    /// can split the results up later if need be.
    /// </summary>
    private static void AssignPropertiesToRunContentControls(Xml.XElement documentElement)
    {
        var count = 0;
        // Example: a control holding runs with ids 3, 4 and 5 gets RunIds "3,4,5";
        // StringConcatenate gives "3,4,5," and Trim removes the trailing comma. Controls get their
        // own counter from 0, so an sdt and a run can share an id value; each lookup filters by
        // element name first.
        foreach (var pr in documentElement.Descendants(XNames.W.sdt))
        {
            pr.Add(
                new XAttribute(RevisionAccepterNames.RunIds, pr
                        .DescendantsTrimmed(XNames.W.txbxContent)
                        .Where(static d => d.Name == XNames.W.r)
                        .Select(static ecc => ecc.Attribute(RevisionAccepterNames.UniqueId)?.Value)
                        .StringConcatenate(static s => s + ",")
                        .Trim(',')),
                new XAttribute(RevisionAccepterNames.UniqueId, count++));
        }
    }


    /// <summary>
    /// Re-creates each snapshot control whose id no longer appears on any sdt, either around the
    /// deepest common ancestor of its surviving runs or around just the span of that ancestor's
    /// children holding them.
    /// </summary>
    private static void RestoreContentControlsFromAttributes(
        XElement documentElement,
        List<SdtSnapshot> snapshots)
    {
        var idsToIgnore = new HashSet<string>(documentElement
            .Descendants(XNames.W.sdt)
            .ToList()
            .Select(static n => n.Attribute(RevisionAccepterNames.UniqueId)?.Value).WhereNotNull());
        // ToDictionary expects every run to carry a distinct UniqueId; a run without one, or two
        // runs with the same id, make this throw.
        IDictionary<string, XElement> runsById = documentElement.Descendants(XNames.W.r).ToDictionary(static z => z.Attribute(RevisionAccepterNames.UniqueId).Value);
        
        foreach (var snapshot in snapshots)
        {
            var (uniqueId, runIds, sdtElement) = snapshot;

            // Content controls that are still present in the document need no restoring.
            if (uniqueId == null || idsToIgnore.Contains(uniqueId))
                continue;
            
            var expectedIds = runIds?.Split(',');
            if (expectedIds == null || expectedIds.Length == 0)
                continue;

            // Only runs listed in RunIds are matched, so other runs in the copy are ignored; the
            // live runs are taken in the copy's order.
            var runsInSdt = sdtElement.Descendants(XNames.W.r).Where(r => expectedIds.Contains(r.Attribute(RevisionAccepterNames.UniqueId)?.Value));

            var runsToChangeParentFor = runsInSdt.Select(run => runsById.TryGetValue(run.Attribute(RevisionAccepterNames.UniqueId).Value, out var res) ? res : null).WhereNotNull().ToList();
            
            if (runsToChangeParentFor.Count != 0)
            {
                List<XElement> lowestParagraph = null;
                
                // Intersecting the ancestor lists leaves the ancestors shared by all matched runs;
                // the last of them in document order is the deepest, for example the w:p when all
                // runs are direct children of one paragraph.
                foreach (var run in runsToChangeParentFor)
                    lowestParagraph = lowestParagraph == null ? run.Ancestors().ToList() : run.Ancestors().Intersect(lowestParagraph).ToList();

                if (lowestParagraph != null)
                {
                    var paragraphToMoveContentInto = lowestParagraph.InDocumentOrder().Last();

                    // firstRun and lastRun are the direct children of that ancestor that contain
                    // the first and last matched run, which may be the runs themselves or wrappers
                    // around them.
                    var firstRun = paragraphToMoveContentInto
                        .Elements()
                        .First(c => c.DescendantsAndSelf().Any(z => z.Name == XNames.W.r
                                                                    && z.Attribute(RevisionAccepterNames.UniqueId)?.Value == runsToChangeParentFor.First().Attribute(RevisionAccepterNames.UniqueId)?.Value));

                    var lastRun = paragraphToMoveContentInto
                        .Elements()
                        .First(c => c.DescendantsAndSelf().Any(z => z.Name == XNames.W.r
                                                                    && z.Attribute(RevisionAccepterNames.UniqueId)?.Value == runsToChangeParentFor.Last().Attribute(RevisionAccepterNames.UniqueId)?.Value));
                    
                    // When the matched span covers the whole paragraph, ignoring pPr and comment
                    // range marks, the paragraph itself is wrapped, giving a block-level control
                    // instead of one inside the paragraph.
                    if (paragraphToMoveContentInto.Name == XNames.W.p 
                        && paragraphToMoveContentInto.Elements().FirstOrDefault(static e => e.Name != XNames.W.pPr && e.Name != XNames.W.commentRangeStart && e.Name != XNames.W.commentRangeEnd) == firstRun
                        && paragraphToMoveContentInto.Elements().LastOrDefault(static e => e.Name != XNames.W.pPr && e.Name != XNames.W.commentRangeStart && e.Name != XNames.W.commentRangeEnd) == lastRun)
                    {
                        // The snapshot's attributes, including its ids, and its children other
                        // than sdtContent are reused; since the paragraph is still attached, it
                        // goes into sdtContent as a copy, and the ReplaceWith below swaps the
                        // original out.
                        var wrappedInSdt = new XElement(sdtElement.Name,
                            sdtElement.Attributes(),
                            sdtElement.Elements().Where(e => e.Name != XNames.W.sdtContent), 
                            new XElement(XNames.W.sdtContent, paragraphToMoveContentInto));

                        // Sorting by SdtChildOrder puts sdtPr, sdtEndPr, sdtContent and bookmarks
                        // in that order; other names weigh 999 and, since OrderBy is stable, go
                        // last in their old order.
                        var reordered = new XElement(wrappedInSdt.Name,
                                wrappedInSdt.Attributes(),
                                wrappedInSdt.Elements().OrderBy(static e => SdtChildOrder.GetValueOrDefault(e.Name, 999)));
                                
                        // this ensures if there is some reference later on, it's got the parents
                        // still intact (ensure we grab the updated parent by using reordered):
                        paragraphToMoveContentInto.ReplaceWith(reordered);
                        
                        // The runs now in the document are copies, so runsById is refreshed for
                        // later snapshots whose runs sit in this paragraph.
                        runsById = DictionaryExtensions.Merge(runsById, reordered.Descendants(XNames.W.r).ToDictionary(static z => z.Attribute(RevisionAccepterNames.UniqueId).Value), true);
                        continue;
                    }

                    // Splits the ancestor's children into those before firstRun, firstRun through
                    // lastRun, and the rest; when lastRun is the last child its next sibling is
                    // null, so toWrap takes everything from firstRun on and after is empty.
                    var before = paragraphToMoveContentInto.Elements().TakeWhile(e => e != firstRun).ToList();
                    var toWrap = paragraphToMoveContentInto.Elements().SkipWhile(e => e != firstRun).TakeWhile(e => e != lastRun.ElementsAfterSelf().FirstOrDefault()).ToList();
                    var after = paragraphToMoveContentInto.Elements().SkipWhile(e => e != lastRun.ElementsAfterSelf().FirstOrDefault()).ToList();

                    // All children are detached first, so adding them back below moves them
                    // instead of copying them.
                    paragraphToMoveContentInto.Elements().Remove();
                        
                        var sdtWithContent = new XElement(sdtElement.Name,
                            sdtElement.Attributes(),
                            sdtElement.Elements().Where(e => e.Name != XNames.W.sdtContent), 
                            new XElement(XNames.W.sdtContent, toWrap));

                        var reorderedSdt = new XElement(sdtWithContent.Name,
                            sdtWithContent.Attributes(),
                            sdtWithContent.Elements().OrderBy(static e => SdtChildOrder.GetValueOrDefault(e.Name, 999)));
                                
                        // The control goes back between its neighbours, keeping pPr and the other
                        // children at their old positions.
                        paragraphToMoveContentInto.Add(before, 
                            reorderedSdt,
                            after);
                        // Refreshed as in the whole-paragraph case, keeping the lookup pointed at
                        // the runs inside the new control.
                        runsById = DictionaryExtensions.Merge(runsById, reorderedSdt.Descendants(XNames.W.r).ToDictionary(static z => z.Attribute(RevisionAccepterNames.UniqueId).Value), true);
                }
            }
        }
    }


    /// <summary>
    /// Para groups are folded into one paragraph; BreakGroup groups are left as they are.
    /// </summary>
    private enum GroupKind
    {
        Para,
        BreakGroup
    }
}
