/*
 * Reshapes a WordprocessingML element tree so that paragraphs whose paragraph mark is deleted or
 * moved from are merged with the paragraphs after them, and then rebuilds content controls (w:sdt)
 * around their runs. Run stamps every w:r and w:sdt with PT ids, records each sdt's run ids, and
 * snapshots the sdts. It then applies Mutate to each block-level container it gathered beforehand
 * and finally calls RestoreSdts, so the id steps must come first. Mutate pairs each child with its
 * paragraph, numbers the children into segments, and either rebuilds each Content segment as one
 * paragraph or drops it when nothing visible remains. RestoreSdts handles each snapshot whose sdt
 * is gone: it finds the deepest common ancestor of the sdt's surviving runs and wraps either that
 * paragraph or the covered children in a rebuilt sdt.
 */
namespace Lornetec.Docx.Processor.AcceptorSteps
{
    using Lornetec.Utilities.NetStandard.Extensions;
    using Lornetec.Xml;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Utility;

    /// <summary>
    /// Move the paragraph mark location of paragaphs to where the diff desires it to be.
    /// 
    /// Our approach to word splitting mean that we can't tell end of a paragaph of a paragraph based on local attributes;
    /// specifically we might create a run with an inserted or deleted paragraph mark at the character level
    /// when we need it at the word level. Then we fix it here by bubbling up parts of paragraphs and body level element
    /// appropriately.
    /// </summary>
    internal static class ParagraphMarkProcessing
    {
        /// <summary>
        /// Wrappers that FlattenContainers looks through, so their children are judged instead of
        /// the wrapper itself. w:smartTag is also in RunContentElements, but FlattenContainers
        /// tests this set first, so a smartTag is opened rather than counted as run content.
        /// </summary>
        private static readonly HashSet<XName> TransparentContainerElements = new()
        {
            Schema.XNames.W.dir,
            Schema.XNames.W.bdo,
            Schema.XNames.W.customXml,
            Schema.XNames.W.ins,
            Schema.XNames.W.moveTo,
            Schema.XNames.W.sdt,
            Schema.XNames.W.sdtContent,
            Schema.XNames.W.smartTag,
        };

        /// <summary>
        /// Names that IsRunContent treats as visible content. Any one of them among the flattened
        /// paragraph children makes HasNoUserVisibleContent return false, and so does any element
        /// in the namespace of Schema.XNames.M.m.
        /// </summary>
        internal static readonly HashSet<XName> RunContentElements = new HashSet<XName>
        {
            Schema.XNames.W.r,
            Schema.XNames.W.fldSimple,
            Schema.XNames.W.hyperlink,
            Schema.XNames.W.subDoc,
            Schema.XNames.W.smartTag,
            Schema.XNames.W.smartTagPr,
            Schema.XNames.W.drawing,
            Schema.XNames.W.pict,
            Schema.XNames.W.@object,
            Schema.XNames.MC.AlternateContent,
            Schema.XNames.W.t,
            Schema.XNames.W.delText,
            Schema.XNames.W.br,
            Schema.XNames.W.cr,
            Schema.XNames.W.tab,
            Schema.XNames.W.ptab,
            Schema.XNames.W.sym,
            Schema.XNames.W.pgNum,
            Schema.XNames.W.noBreakHyphen,
            Schema.XNames.W.softHyphen,
            Schema.XNames.W.instrText,
            Schema.XNames.W.delInstrText,
            Schema.XNames.W.fldChar,
            Schema.XNames.W.ruby,
            Schema.XNames.W.contentPart,
            Schema.XNames.W.annotationRef,
            Schema.XNames.W.footnoteRef,
            Schema.XNames.W.endnoteRef,
            Schema.XNames.W.footnoteReference,
            Schema.XNames.W.endnoteReference,
            Schema.XNames.W.separator,
            Schema.XNames.W.continuationSeparator,
            Schema.XNames.W.dayShort,
            Schema.XNames.W.monthShort,
            Schema.XNames.W.yearShort,
            Schema.XNames.W.dayLong,
            Schema.XNames.W.monthLong,
            Schema.XNames.W.yearLong
        };

        /// <summary>
        /// Names that IsRunContent treats as invisible, such as range markers, proofing marks and
        /// the w:del or w:moveFrom wrappers, so a paragraph holding only deleted runs still counts
        /// as empty. A name in neither this set nor RunContentElements makes IsRunContent throw.
        /// </summary>
        internal static readonly HashSet<XName> NonRunContentElements = new HashSet<XName>
        {
            Schema.XNames.W.bookmarkStart,
            Schema.XNames.W.bookmarkEnd,
            Schema.XNames.W.commentRangeStart,
            Schema.XNames.W.commentRangeEnd,
            Schema.XNames.W.commentReference,
            Schema.XNames.W.lastRenderedPageBreak,
            Schema.XNames.W.customXmlDelRangeStart,
            Schema.XNames.W.customXmlDelRangeEnd,
            Schema.XNames.W.customXmlInsRangeStart,
            Schema.XNames.W.customXmlInsRangeEnd,
            Schema.XNames.W.customXmlMoveFromRangeStart,
            Schema.XNames.W.customXmlMoveFromRangeEnd,
            Schema.XNames.W.customXmlMoveToRangeStart,
            Schema.XNames.W.customXmlMoveToRangeEnd,
            Schema.XNames.W.customXmlPr,
            Schema.XNames.W.del,
            Schema.XNames.W.moveFrom,
            Schema.XNames.W.moveFromRangeStart,
            Schema.XNames.W.moveFromRangeEnd,
            Schema.XNames.W.moveToRangeStart,
            Schema.XNames.W.moveToRangeEnd,
            Schema.XNames.W.permStart,
            Schema.XNames.W.permEnd,
            Schema.XNames.W.proofErr,
            Schema.XNames.W.sdtEndPr,
            Schema.XNames.W.sdtPr
        };

        /// <summary>
        /// Lower scores indicate start of sdt.
        /// 0-10 sdtPr
        /// 10-20 sdtEndPr
        /// 20-30 sdtContent
        /// </summary>
        private static readonly Dictionary<XName, int> SdtChildOrder = new Dictionary<XName, int>()
        {
            { Schema.XNames.W.sdtPr, 10 },
            { Schema.XNames.W.sdtEndPr, 20 },
            { Schema.XNames.W.sdtContent, 30 },
            { Schema.XNames.W.bookmarkStart, 40 },
            { Schema.XNames.W.bookmarkEnd, 50 },
        };

        /// <summary>
        /// Kind of a segment of children in Mutate. A segment takes the kind of its first entry,
        /// and only Content segments are merged into one paragraph.
        /// </summary>
        private enum LineFlowGrouping
        {
            /// <summary>
            /// Segment opened by a paragraph whose mark is deleted or moved from; it collects the
            /// following paragraphs up to and including the first one with a kept mark.
            /// </summary>
            Content = 0,
            /// <summary>
            /// Segment left in place: a table, sectPr, sdt, math element or paragraph with a kept
            /// mark, plus any paragraph-less children that follow it.
            /// </summary>
            LayoutInfo = 1,
        }

        /// <summary>
        /// The order of steps matters: run and sdt ids must be stamped before the snapshots are
        /// taken, because RestoreSdts matches snapshots to the rebuilt tree only through those ids.
        /// </summary>
        internal static void Run(XElement documentElement)
        {
            AssignRunIds(documentElement);
            StoreSdtRunIds(documentElement);

            /*
             * Copy over sdt-info before performing changes
             */
            List<SdtSnapshot> sdtSnapshots = documentElement
                .Descendants(Schema.XNames.W.sdt)
                .ToList()
                .Select(SdtSnapshot.From)
                .ToList();

            /*
             * Careful! Must be a snapshot since Mutator is changing elements during the loop!
             */
            List<XElement> changedContentContainers = documentElement
                .DescendantsAndSelf()
                .Where(e => Utility.ContentClasses.BlockLevelContentContainers.Contains(e.Name))
                .ToList();

            // Mutate also recurses into containers below its own non-container children, so a
            // nested container can be reached both from this list and from that recursion.
            foreach (XElement bodyLevelItem in changedContentContainers)
            {
                Mutate(bodyLevelItem);
            }

            // Runs after all merging, so the positions of runs in the final tree decide where each
            // lost sdt is rebuilt.
            RestoreSdts(documentElement, sdtSnapshots);
        }

        /// <summary>
        /// Merges paragraphs among the direct children of container a. Example: if p1 and p2 have
        /// deleted marks and p3 and p4 have kept marks, the segments are {p1,p2,p3} as Content and
        /// {p4} as LayoutInfo. p1 to p3 then become one paragraph carrying p3's pPr, while p4 stays
        /// as it is.
        /// </summary>
        private static void Mutate(XElement a)
        {
            // Each direct child is paired with its own paragraph or null. The list holds
            // references to the original children, so later steps can still read their names after
            // those children leave the tree.
            List<(XElement, XElement)> nested = new List<(XElement, XElement)>();
            Nested(a, nested);

            // With no children there is nothing to group or recurse into.
            if (nested.Count == 0)
            {
                return;
            }

            // num is the current segment number and only grows, so entries with the same number
            // are always adjacent. insertedEmptyParagraph is true while a chain of paragraphs with
            // deleted or moved-from marks is open.
            int num = 0;
            var flow = new List<(LineFlowGrouping, int)>();
            bool insertedEmptyParagraph = false;
            for (int i = 0; i < nested.Count; i++)
            {
                var (_, ec) = nested[i];
                // The arguments are passed as (paired paragraph, child). Since the paired element
                // is a w:p or null, the test in practice rests on the child's name. A layout child
                // ends any open chain and starts its own segment.
                if (IsLayoutRelated(ec, nested[i].Item1))
                {
                    insertedEmptyParagraph = false;
                    ++num;
                    flow.Add((LineFlowGrouping.LayoutInfo, num));
                    continue;
                }

                switch (ec?.Name)
                {
                    case { } p when p == Schema.XNames.W.p:
                    {
                        // A paragraph's mark is deleted or moved from when pPr/rPr holds w:del or
                        // w:moveFrom. The first such paragraph in a row opens a new Content
                        // segment, and later ones join it.
                        if (ec.Elements(Schema.XNames.W.pPr).Elements(Schema.XNames.W.rPr).Elements().Any(e => e.Name == Schema.XNames.W.del || e.Name == Schema.XNames.W.moveFrom))
                        {
                            if (!insertedEmptyParagraph)
                            {
                                ++num;
                                insertedEmptyParagraph = true;
                            }

                            flow.Add((LineFlowGrouping.Content, num));
                        }
                        else if (insertedEmptyParagraph)
                        {
                            flow.Add((LineFlowGrouping.Content, num)); //in midst of empty paragraph content
                            // This paragraph closes the chain, and its pPr later becomes the
                            // merged paragraph's properties; the next kept-mark paragraph starts a
                            // fresh LayoutInfo segment.
                            insertedEmptyParagraph = false;
                        }
                        else
                        {
                            // A kept-mark paragraph outside a chain becomes its own one-member
                            // LayoutInfo segment.
                            ++num;
                            flow.Add((LineFlowGrouping.LayoutInfo, num)); //end of regular paragraph
                        }
                        break;
                    }
                    default:
                        // Children with no paired paragraph, such as a body-level bookmark marker
                        // or a wrapper whose first paragraph lies in a cell, keep the current
                        // number and join whatever segment is open. Inside a Content chain, such a
                        // child is later moved into the merged paragraph whole.
                        flow.Add((LineFlowGrouping.LayoutInfo, num));
                        break;
                }
            }

            //break contiguous 'line flow groupings' into individual segments
            List<List<int>> lineFlowGroups = new List<List<int>>();
            // lineFlowGroups holds, for each run of equal segment numbers, the indexes into
            // nested, and flowGroupingList holds that group's kind. lastProcessedSegment starts at
            // -1 so the first entry opens a group even when its number is 0.
            List<LineFlowGrouping> flowGroupingList = new List<LineFlowGrouping>();
            int lastProcessedSegment = -1;
            for (int i = 0; i < flow.Count; i++)
            {
                if (flow[i].Item2 != lastProcessedSegment)
                {
                    lineFlowGroups.Add(new List<int>());
                    flowGroupingList.Add(flow[i].Item1);
                    lastProcessedSegment = flow[i].Item2;
                }

                lineFlowGroups[^1].Add(i);
            }

            //move empty space backwards one paragraph if possible
            //this has no end-result difference on the displayed document but helps delete-consolidation where
            //it assumes if some paragraph has all its children deleted and the next one inserted, it should combine the deleted
            //ones into the start of the inserted one.
            for (int i = lineFlowGroups.Count - 1; i >= 0; --i)
            {
                // Only Content groups are rewritten, from last to first. Because nested still
                // holds the original pairs, comesAfter below reads the next original child's name
                // even if a later group has already been replaced.
                if (flowGroupingList[i] != LineFlowGrouping.Content)
                {
                    continue;
                }

                var comesBefore = lineFlowGroups[i];
                if (comesBefore.Count == 0)
                {
                    continue;
                }

                var tuples = comesBefore
                    .Select(idx => nested[idx])
                    .ToList();

                // Last paired paragraph in the group. In a chain this is usually the closing
                // kept-mark paragraph; it is the last deleted-mark paragraph if the chain runs to
                // the end of the container or into a layout child.
                var lastCommentFromComesBefore = tuples
                    .Select(tuple => tuple.Item2)
                    .Where(x => x is not null && x.Name == Schema.XNames.W.p)
                    .LastOrDefault();

                //when the last paragraph has a deleted paragraph mark and precedes a table or nothing,
                //the group is dropped if nothing in it is visible to the user

                if (lastCommentFromComesBefore is not null)
                {
                    // Index of the group's last child; comesAfter is the original child right
                    // after the group, or null when the group ends the container.
                    var firstIndexInComesBefore = comesBefore[^1];
                    var comesAfter = firstIndexInComesBefore + 1 < nested.Count ? nested[firstIndexInComesBefore + 1].Item1 : null;

                    // Only w:del is tested here, not w:moveFrom. Example: a deleted-mark paragraph
                    // holding just a bookmarkStart and a w:del, followed by a tbl, shows nothing,
                    // so all of the group's children are removed instead of merged.
                    if (lastCommentFromComesBefore.Elements(Schema.XNames.W.pPr).Elements(Schema.XNames.W.rPr)
                            .Elements(Schema.XNames.W.del).Any()
                        && (comesAfter is null || comesAfter.Name == Schema.XNames.W.tbl))
                    {
                        // HasNoUserVisibleContent throws ArgumentOutOfRangeException if a
                        // paragraph child's flattened name is in neither content set.
                        if (HasNoUserVisibleContent(tuples.Select(tuple => tuple.Item2).WhereNotNull()
                                .Where(x => x.Name == Schema.XNames.W.p)
                                .SelectMany(x => x.Elements())))
                        {
                            tuples.Select(tuple => tuple.Item1).Remove();
                            continue;
                        }
                    }

                    // The merged paragraph takes its pPr from the last paired paragraph, so the
                    // mark that ends the group is the one that survives.
                    XElement lastOrDefault = new XElement(Schema.XNames.W.p, lastCommentFromComesBefore
                        .Elements(Schema.XNames.W.pPr));
                    // The new paragraph takes the first child's place and the other children leave
                    // the tree; their content is pulled out below.
                    tuples[0].Item1.ReplaceWith(lastOrDefault);
                    tuples.Skip(1).Select(tuple => tuple.Item1).Remove();
                    // Select is lazy, so ExtractParagraphContent runs during Add, after the
                    // children are out of the tree. A paired paragraph yields its non-pPr
                    // children, and a child with no pair is added whole. When the paragraph sits
                    // inside a wrapper child, only the paragraph's children are carried over.
                    var content = tuples.Select(tuple => ExtractParagraphContent(tuple.Item2 ?? tuple.Item1));
                    lastOrDefault.Add(content);
                }
            }

            //also process block level containers nested inside other elements
            foreach (var lastCommentFromComesBefore in a.Elements().ToList())
            {
                // After merging, each child that is not itself a block-level container is searched
                // for containers deeper down, and each one found gets its own Mutate.
                if (Utility.ContentClasses.BlockLevelContentContainers.Contains(lastCommentFromComesBefore.Name) == false)
                {
                    var deepNested = lastCommentFromComesBefore.DescendantsAndSelf()
                        .Where(x => Utility.ContentClasses.BlockLevelContentContainers.Contains(x.Name))
                        .ToList();
                    foreach (var item in deepNested)
                    {
                        Mutate(item);
                    }
                }
            }
        }

        private static void Nested(XElement a, List<(XElement, XElement)> result)
        {
            // For each child, whichever of w:p, w:tc or w:txbxContent comes first in document
            // order, counting the child itself, decides the pair. Example: a tbl reaches a tc
            // before any p, so it pairs with null; a p holding a text box pairs with itself,
            // because the child comes first.
            foreach (var child in a.Elements())
            {
                var lastComment =
                    child
                        .DescendantsAndSelf()
                        .FirstOrDefault(e => e.Name == Schema.XNames.W.p
                                             || e.Name == Schema.XNames.W.tc
                                             || e.Name == Schema.XNames.W.txbxContent);
                //paragraphs inside cells and text boxes don't count as the child's paragraph
                if (lastComment is not null && (lastComment.Name == Schema.XNames.W.tc || lastComment.Name == Schema.XNames.W.txbxContent))
                {
                    lastComment = null;
                }

                result.Add((child, lastComment)!);
            }
        }

        private static IEnumerable<object> ExtractParagraphContent(XElement a)
        {
            // A non-paragraph element is returned whole. For a paragraph, all children except pPr
            // are listed first, and then RemoveAll empties the paragraph so the listed children
            // can go into the merged paragraph.
            if (a.Name != Schema.XNames.W.p) return [a];

            var result = a.Elements()
                .Where(e => e.Name != Schema.XNames.W.pPr)
                .ToList();

            a.RemoveAll();

            return result;
        }

        private static bool IsLayoutRelated(XElement paragraph, XElement lastInNested)
        {
            // True when either element is a tbl, sectPr or sdt, or lies in the namespace of
            // Schema.XNames.M.m. A null first argument falls through to the check on the second.
            return paragraph?.Name switch
            {
                { } p when p == Schema.XNames.W.tbl
                           || p == Schema.XNames.W.sectPr
                           || p == Schema.XNames.W.sdt
                           || p.Namespace == Schema.XNames.M.m.Namespace => true,
                _ => lastInNested.Name switch
                {
                    { } p when p == Schema.XNames.W.tbl
                               || p == Schema.XNames.W.sectPr
                               || p == Schema.XNames.W.sdt
                               || p.Namespace == Schema.XNames.M.m.Namespace
                        => true,
                    _ => false,
                }
            };
        }

        /// <summary>
        /// Do the descendants of the elements represent nothing the user can see and/or interact with?
        /// </summary>
        private static bool HasNoUserVisibleContent(IEnumerable<IReadOnlyXElement> a)
        {
            /*
             * Generally if they contain a run-like element they are visible to the user
             * If none of the elements contain a run-like element but some contain things like images or field barebone they are
             * still visible to the user.
             */
            return !a
                .SelectMany(FlattenContainers)
                .Select(ce => ce.Name)
                .Any(IsRunContent);
        }

        private static IEnumerable<IReadOnlyXElement> FlattenContainers(IReadOnlyXElement a)
        {
            // Recursively replaces transparent wrappers with their children and drops pPr, so only
            // the remaining items reach IsRunContent. Example: w:ins > w:r yields the w:r, and
            // w:sdt yields its sdtPr plus the flattened children of sdtContent.
            if (ParagraphMarkProcessing.TransparentContainerElements.Contains(a.Name))
            {
                return a.Elements().SelectMany(x => FlattenContainers(x));
            }
            else if (a.Name == Schema.XNames.W.pPr)
            {
                return [];
            }

            return a.ToEnumerable();
        }

        private static bool IsRunContent(XName ceName)
        {
            // Run content or math is checked first, then the invisible set. Any other name throws,
            // so an element that can appear in a checked group must be listed in one of the two
            // sets.
            if (ParagraphMarkProcessing.RunContentElements.Contains(ceName) || ceName.Namespace == Schema.XNames.M.m.Namespace)
            {
                return true;
            }

            if (ParagraphMarkProcessing.NonRunContentElements.Contains(ceName))
            {
                return false;
            }

            throw new ArgumentOutOfRangeException(nameof(ceName), ceName, "Encountered unexpected element when checking paragraph content");
        }

        /// <summary>Cache ID of elements to make the output predictable.</summary>
        private static void AssignRunIds(XElement a)
        {
            // Ids run 0, 1, 2 and onward in document order over every w:r descendant, including
            // runs inside text boxes; RestoreSdts later keys on these values.
            int num = 0;
            foreach (var runElement in a.Descendants().Where(e => e.Name == Schema.XNames.W.r))
            {
                runElement.Add(new XAttribute(PT.UniqueId, num++));
            }
        }

        /// <summary>Store runIDs on SDT elements because some might not be attached to the file anymore after splitting of runs and such.</summary>
        private static void StoreSdtRunIds(XElement a)
        {
            // Sdts get their own counter from 0 and a PT.RunIds list of their runs' ids, joined by
            // commas with the trailing comma trimmed. For example, runs 4, 5 and 7 give "4,5,7".
            int uniqueId = 0;
            foreach (var f in a.Descendants(Schema.XNames.W.sdt))
            {
                var runIds = f.DescendantsTrimmed(Schema.XNames.W.txbxContent)
                    .Where(d => d.Name == Schema.XNames.W.r)
                    .Select(r => r.Attribute(PT.UniqueId)?.Value)
                    .Select(s => s + ",")
                    .StringConcatenate()
                    .Trim(',');

                f.Add(
                    new XAttribute(PT.RunIds, runIds),
                    new XAttribute(PT.UniqueId, uniqueId++)
                );
            }
        }

        /// <summary>For now i'm just taking the sdt properties and moving them -- otherwise there would be a diff (this must not be reliable)</summary>
        private static void RestoreSdts(XElement a, List<SdtSnapshot> b)
        {
            // Ids of sdts still present after merging; a snapshot whose id is here is skipped
            // because its sdt survived.
            var idSdt = new HashSet<string>(
                a
                    .Descendants(Schema.XNames.W.sdt)
                    .ToList()
                    .Select(ecc => ecc.Attribute(PT.UniqueId)?.Value)
                    .WhereNotNull()
            );

            // Maps each run's PT.UniqueId to the run now in the tree. ToDictionary throws on a
            // repeated key, so every run must carry a distinct id at this point.
            IDictionary<string, XElement> runIds = a.Descendants(Schema.XNames.W.r)
                .ToDictionary(z => z.Attribute(PT.UniqueId).Value);

            foreach (var sdtSnapshot in b)
            {
                var (uniqueId, runIds2, sdtElement) = sdtSnapshot;

                // Snapshots of sdts that carried no PT.UniqueId are ignored.
                if (uniqueId is null)
                {
                    continue;
                }

                if (idSdt.Contains(uniqueId))
                {
                    //has own sdt, no need to fix since we're not fancy
                    continue;
                }

                var splitRunIds = runIds2?.Split(',');

                if (splitRunIds is null || splitRunIds.Length == 0)
                {
                    continue;
                }

                // Runs listed in the snapshot's PT.RunIds are taken in the snapshot's order and
                // looked up by id in the current tree; ids whose run is no longer found are
                // dropped.
                var originalSdtRunElements = sdtElement
                    .Descendants(Schema.XNames.W.r)
                    .Where(r => splitRunIds.Contains(r.Attribute(PT.UniqueId)?.Value));

                var runElements = originalSdtRunElements
                    .Select(r => runIds.ValueOrDefault(r.Attribute(PT.UniqueId).Value))
                    .WhereNotNull()
                    .ToList();

                if (runElements.Count == 0)
                {
                    continue;
                }

                IEnumerable<XElement>? ancestors = null;
                // Intersecting the ancestor lists leaves only the ancestors shared by every
                // surviving run.
                foreach (var element in runElements)
                {
                    ancestors = ancestors is null
                        ? element.Ancestors().ToList()
                        : element.Ancestors().Intersect(ancestors).ToList();
                }

                if (ancestors is null)
                {
                    continue;
                }

                // Of a chain of common ancestors, the one last in document order is the deepest,
                // because an ancestor precedes its descendants.
                var consolidatedCommonAncestor = ancestors.InDocumentOrder().Last();

                // Direct child of the common ancestor that holds the first run; the next query
                // finds the child holding the last run, and both can be the same child.
                var paragraphElementAfterCommonAncestor =
                    consolidatedCommonAncestor.Elements().First(c => c.DescendantsAndSelf().Any(z =>
                        z.Name == Schema.XNames.W.r
                        && z.Attribute(PT.UniqueId)?.Value == runElements.First().Attribute(PT.UniqueId)?.Value));

                var paragraphElementContent = consolidatedCommonAncestor
                    .Elements()
                    .First(c => c.DescendantsAndSelf().Any(z =>
                        z.Name == Schema.XNames.W.r
                        && z.Attribute(PT.UniqueId)?.Value == runElements.Last().Attribute(PT.UniqueId)?.Value));

                /*
                 * If the common ancestor is a paragraph whose whole content is covered by the sdt runs,
                 * the paragraph itself is wrapped in the sdt; otherwise only the covered children are wrapped.
                 */
                var emptyparagraphChange = consolidatedCommonAncestor.Name == Schema.XNames.W.p
                                           && consolidatedCommonAncestor
                                               .Elements()
                                               .FirstOrDefault(e => e.Name != Schema.XNames.W.pPr
                                                                    && e.Name != Schema.XNames.W.commentRangeStart
                                                                    && e.Name != Schema.XNames.W.commentRangeEnd) == paragraphElementAfterCommonAncestor
                                           && consolidatedCommonAncestor
                                               .Elements()
                                               .LastOrDefault(e => e.Name != Schema.XNames.W.pPr
                                                                   && e.Name != Schema.XNames.W.commentRangeStart
                                                                   && e.Name != Schema.XNames.W.commentRangeEnd) == paragraphElementContent;
                // Whole-paragraph case: the paragraph is placed in a new sdtContent inside a
                // rebuilt sdt that keeps the snapshot's attributes and non-content children.
                if (emptyparagraphChange)
                {
                    XElement emptyparagraphChangeZ = new XElement(sdtElement.Name,
                        sdtElement.Attributes(),
                        sdtElement
                            .Elements()
                            .Where(e => e.Name != Schema.XNames.W.sdtContent), new XElement(Schema.XNames.W.sdtContent, consolidatedCommonAncestor));

                    // Children are sorted by SdtChildOrder, so the order becomes sdtPr 10,
                    // sdtEndPr 20, sdtContent 30. Unlisted names get 999 and go after the rest,
                    // and OrderBy keeps their relative order.
                    XElement reconstructed = new XElement(emptyparagraphChangeZ.Name,
                        emptyparagraphChangeZ.Attributes(),
                        emptyparagraphChangeZ.Elements()
                            .OrderBy(e => SdtChildOrder.TryGetValue(e.Name, out int num) ? num : 999));

                    consolidatedCommonAncestor.ReplaceWith(reconstructed);
                    // runIds is refreshed with the runs found under the new sdt, so later
                    // snapshots resolve to the elements now in the tree.
                    runIds = runIds.Merge(reconstructed
                            .Descendants(Schema.XNames.W.r)
                            .ToDictionary(z => z.Attribute(PT.UniqueId).Value)
                        , true);
                }
                else
                {
                    // Partial case: the ancestor's children are split into those before the first
                    // covered child, the covered range, and the rest. The range stops before the
                    // element that follows the last covered child. If that child is last,
                    // FirstOrDefault gives null, the range runs to the end, and lastElements is
                    // empty.
                    var firstElements = consolidatedCommonAncestor
                        .Elements()
                        .TakeWhile(e => e != paragraphElementAfterCommonAncestor)
                        .ToList();

                    var sdtElements = consolidatedCommonAncestor
                        .Elements()
                        .SkipWhile(e => e != paragraphElementAfterCommonAncestor)
                        .TakeWhile(e => e != paragraphElementContent
                            .ElementsAfterSelf()
                            .FirstOrDefault())
                        .ToList();

                    var lastElements = consolidatedCommonAncestor
                        .Elements()
                        .SkipWhile(e => e != paragraphElementContent
                            .ElementsAfterSelf()
                            .FirstOrDefault())
                        .ToList();

                    // All three lists were built with ToList before this removal, so they hold the
                    // elements rather than live queries over the emptied ancestor.
                    consolidatedCommonAncestor.Elements().Remove();

                    XElement other = new XElement(sdtElement.Name,
                        sdtElement.Attributes(),
                        sdtElement
                            .Elements()
                            .Where(e => e.Name != Schema.XNames.W.sdtContent), new XElement(Schema.XNames.W.sdtContent, sdtElements));

                    XElement other2 = new XElement(other.Name,
                        other.Attributes(),
                        other
                            .Elements()
                            .OrderBy(e => SdtChildOrder.TryGetValue(e.Name, out int num) ? num : 999));

                    // The children are put back in their order, with the rebuilt sdt in the gap
                    // between them.
                    consolidatedCommonAncestor.Add(firstElements, other2, lastElements);
                    runIds = runIds.Merge(other2
                            .Descendants(Schema.XNames.W.r)
                            .ToDictionary(z => z.Attribute(PT.UniqueId).Value)
                        , true);
                }
            }
        }

        /// <summary>
        /// Keeps a copy of the sdt element, taken before paragraphs are merged.
        /// </summary>
        private record SdtSnapshot(string UniqueId, string RunIds, XElement SdtElement)
        {
            /// <summary>
            /// Reads the ids stamped by StoreSdtRunIds; either is null if its attribute is missing,
            /// and RestoreSdts skips a snapshot with a null UniqueId.
            /// </summary>
            public static SdtSnapshot From(XElement sdt)
            {
                return new SdtSnapshot(
                    UniqueId: sdt.Attribute(PT.UniqueId)?.Value,
                    RunIds: sdt.Attribute(PT.RunIds)?.Value,
                    SdtElement: new XElement(sdt)
                );
            }
        }
    }


}
