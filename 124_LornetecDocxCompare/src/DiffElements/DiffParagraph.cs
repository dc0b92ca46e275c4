using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Compare.Codecs;
using Lornetec.Docx.Compare.Config;
using Lornetec.Docx.Compare.Diff.Atom;
using Lornetec.Docx.Compare.OtherOpenXmlParts.Runners;
using Lornetec.Docx.Compare.Preprocessing;
using Lornetec.Docx.Compare.State;
using Lornetec.Docx.Compare.Utils;
using Lornetec.Docx.Format;
using Lornetec.Docx.Format.Styles;
using Lornetec.Docx.Schema;
using Lornetec.Docx.Schema.Extensions;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.ExceptionHandling;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;
using Lornetec.Docx.Model.Runners;
using DR = Lornetec.Docx.Schema.DR;
using W = Lornetec.Docx.Schema.XNames.W;
using SectionMark = Lornetec.Docx.Model.Styles.Properties.SectionMark;
using SectionType = Lornetec.Docx.Model.Styles.Properties.SectionType;

// ReSharper disable ExpressionIsAlwaysNull

namespace Lornetec.Docx.Compare.DiffElements
{
    internal class DiffParagraph : DiffElement
    {
        private readonly ParagraphSide paragraphStartSide;

        /// <summary>
        /// The type of the paragraph marker compare (i.e.: was the paragraph added, deleted, or did it remain the
        /// same the whole way through).
        /// </summary>
        /// <remarks>
        /// This can be smaller than <see cref="DiffElement.ChangeType"/> because the main change type of a paragraph
        /// can be inserted/deleted/moved, etc of a paragraph, even if the paragraph marker itself remains the same.
        /// </remarks>
        private readonly ChangeType paragraphMarkerChangeType;

        /// <summary>
        /// Creates a Difference document paragraph with the content and previous paragraph of this original paragraph
        /// </summary>
        /// <param name="children">The children of this paragraph in a DC document</param>
        /// <param name="leftParent">The original paragraph from the left document</param>
        /// <param name="rightParent">The original paragraph from the right document</param>
        /// <param name="paragraphStartSide">Which side in the comparison has this paragraph starting </param>
        /// <param name="paragraphMarkerChangeType">The type of the paragraph marker compare.</param>
        private DiffParagraph(
            IEnumerable<IDiffElement> children,
            IReadOnlyXElement leftParent,
            IReadOnlyXElement rightParent,
            ParagraphSide paragraphStartSide,
            ChangeType paragraphMarkerChangeType)
            : base(children, leftParent: leftParent, rightParent: rightParent, changeType: paragraphMarkerChangeType)
        {
            this.paragraphMarkerChangeType = paragraphMarkerChangeType;
            this.paragraphStartSide = paragraphStartSide;
        }

        public static DiffParagraph From(
            IEnumerable<IDiffElement> children,
            IReadOnlyCollection<IDifferenceAtom> differenceAtoms,
            ParagraphSide paragraphStartSide,
            int depth)
        {
            var leftParent = FindLeftParent(differenceAtoms, depth);
            var rightParent = FindRightParent(differenceAtoms, depth);

            // The last atom must be the paragraph marker; its change type becomes the marker
            // change type, and it may differ from the overall type from GetChangeType.
            var pgMarker = differenceAtoms.Last();
            Assert.That(ParagraphCodec.IsParagraphMarker(pgMarker.Value));
            return new DiffParagraph(
                children,
                leftParent,
                rightParent,
                paragraphStartSide,
                pgMarker.ChangeType);
        }

        protected override XElement ToXElement(ComparisonState state)
        {
            XName name = W.p;
            var xElem = new XElement
            (
                name,
                UuidUtils.GenerateUuid(),
                new XAttribute(DR.changeType, GetChangeType()),
                new XAttribute(DR.pgMarkerChangeType, paragraphMarkerChangeType.ToString()),
                new XAttribute(DR.originalParagraphIndex, LeftParent?.Attribute(DR.paragraphIndex)?.Value ?? string.Empty),
                new XAttribute(DR.paragraphIndex, RightParent?.Attribute(DR.paragraphIndex)?.Value ?? string.Empty),
                MakeSourceParagraphIdAttribute(DR.leftParaId, LeftParent),
                MakeSourceParagraphIdAttribute(DR.rightParaId, RightParent),

                // Add paragraph store
                GetParagraphProperties(state)?.SortElementsInWmlOrder(W.CT_PPr),
                GetRunners(state).ToArray()
            );

            return xElem;
        }

        private static XAttribute MakeSourceParagraphIdAttribute(XName name, IReadOnlyXElement a)
        {
            // Returns null when no id is found, so that XElement skips the attribute entirely
            // instead of writing an empty value.
            var value = SourceParaId(a);
            return value is not null ? new XAttribute(name, value) : null;
        }

        internal static string SourceParaId(IReadOnlyXElement sourceParagraph)
        {
            // The w14:paraId from Word is preferred. The DR.sourceParaId attribute is the fallback
            // for paragraphs that have no paraId.
            var paraId = sourceParagraph?.Attribute(XNames.W14.paraId)?.Value;
            if (paraId is null)
            {
                if (sourceParagraph is null)
                {
                    return null;
                }
                paraId = sourceParagraph.Attribute(DR.sourceParaId)?.Value;
                if (paraId is null)
                {
                    return null;
                }
            }
            return paraId;
        }

        private XElement GetParagraphProperties(ComparisonState comparisonState)
        {
            Assert.That(LeftParent == null || LeftParent.Name == W.p);
            Assert.That(RightParent == null || RightParent.Name == W.p);

            var right = RightParent?.Element(W.pPr);
            var left = LeftParent?.Element(W.pPr);

            var (paragraphProperties, sectionProperties, originalSectPr) = GetSplitParagraphProperties(right, left, comparisonState);

            if (paragraphProperties is null && sectionProperties is null && originalSectPr is null)
            {
                return null;
            }

            // Section or run properties can exist without paragraph properties, and they still
            // need a pPr to sit in.
            paragraphProperties ??= new XElement(W.pPr);

            // Section properties are stored inside paragraph properties
            foreach (var p in new[] { sectionProperties, originalSectPr })
            {
                if (p is not null)
                {
                    paragraphProperties.Add(p);
                }
            }

            return paragraphProperties;
        }

        private (XElement paragraphProperties, XElement sectionProperties, XElement originalSectPr) GetSplitParagraphProperties(IReadOnlyXElement rightProps, IReadOnlyXElement leftProps, ComparisonState state)
        {
            if (rightProps is null && leftProps is null)
            {
                return (null, null, null);
            }

            XElement newProps = (rightProps?.Clone()) ?? new XElement(W.pPr);
            XElement originalProps = (leftProps?.Clone()) ?? new XElement(W.pPr);

            if (!paragraphStartSide.HasFlag(ParagraphSide.Left))
            {
                // When the paragraph does not start on the left side, its left half continues an
                // earlier paragraph, so inherited page-break-before and spacing-before are
                // suppressed to avoid adding a break or gap that the merged paragraph does not
                // have.
                SetDefaultParagraphSpacingWithSourceSpacingSpecified(originalProps, leftProps?.Parent, state.LeftDocument);
            }

            if (!paragraphStartSide.HasFlag(ParagraphSide.Right))
            {
                SetDefaultParagraphSpacingWithSourceSpacingSpecified(newProps, rightProps?.Parent, state.RightDocument);
            }

            var originalPrRun = originalProps.Element(W.rPr);
            var newPrRun = newProps.Element(W.rPr);

            // The run properties of inserted or deleted paragraphs come from the side the paragraph marker exists on.
            var rPrRun = paragraphMarkerChangeType switch
            {
                ChangeType.Match => DiffRun.GetRPrWithChanges(rightProps, leftProps, state),
                ChangeType.Delete => originalPrRun,
                ChangeType.Insert => newPrRun,
                _ => throw new InvalidCaseException(paragraphMarkerChangeType)
            };

            // Section properties (sectPr)
            var originalSectPr = newProps.Element(W.sectPr);
            // The right side's sectPr belongs to the paragraph marker only while that marker
            // exists on the right; a deleted marker has no right-hand section break to carry.
            if (paragraphMarkerChangeType == ChangeType.Delete)
            {
                originalSectPr = null;
            }

            var sectionProperties = originalProps.Element(W.sectPr);
            // Likewise the left sectPr is dropped for an inserted marker, which never existed on
            // the left. Note that the local names are swapped: "originalSectPr" holds the right
            // sectPr and "sectionProperties" the left one, and they are passed to
            // MakeSectionProperties in that order.
            if (paragraphMarkerChangeType == ChangeType.Insert)
            {
                sectionProperties = null;
            }

            var sectPrRun = MakeSectionProperties(sectionProperties, originalSectPr, state);

            // The paragraph properties of inserted or deleted paragraphs come from the side the paragraph exists on.
            var pPrRun = GetChangeType() switch
            {
                ChangeType.Match => DiffParagraphProperty.From(LeftParent, RightParent).ToXElements(state).First(),
                ChangeType.Delete => originalProps,
                ChangeType.Insert => newProps,
                _ => throw new InvalidCaseException(GetChangeType())
            };

            // Now remove the SectPr from the paragraph properties as we are placing it in the sectPrRun element
            pPrRun.Element(W.sectPr)?.Remove();
            pPrRun.Element(W.rPr)?.Remove();

            // The tuple order differs from the local names: the second slot carries the run
            // properties and the third the section properties. GetParagraphProperties appends both
            // slots inside pPr, so the rPr mark properties end up ahead of the sectPr.
            return (pPrRun, rPrRun, sectPrRun);
        }

        /// <summary>
        /// Make the sectPr element
        /// </summary>
        /// <param name="original">The section properties from the left document</param>
        /// <param name="right">The section properties from the right document</param>
        private static XElement MakeSectionProperties(XElement original, XElement right, ComparisonState state)
        {
            if (right is null && original is null)
            {
                return null;
            }

            bool showHeaderFooterChanges = state.Config.CompareFooters || state.Config.CompareHeaders;

            // Read the pending section types before UpdateEffectiveBreak, which may change the
            // section break state for the next section.
            var pendingSourceSectionTypes = state.SectionBreaksState.PendingSectionTypes;
            state.SectionBreaksState.UpdateEffectiveBreak(original, right);

            // This means that each sectPr always has at least one child element present: W.type
            // Therefore the sect_pr is present even if there is only a header or footer added.
            // The header/footer references need to be added after for correct ordering.
            if (original == null || right == null)
            {
                // When headers and footers are not compared, the right sectPr is kept with its
                // references untouched; only the type is swapped for the pending source section
                // type.
                if (showHeaderFooterChanges == false && right != null)
                {
                    //If we are not comparing headers and footers the sectPr must still appear where it did.
                    //No changes will be made to the sectPr appearance in the output.

                    var newSectPrNode = right.CloneExcludingElements(W.type);

                    InsertSourceSectionTypes(newSectPrNode, pendingSourceSectionTypes);

                    return newSectPrNode;
                }

                //If we are comparing headers and footers we drop the section type to
                //ephemeral changes depending on which section has been removed/added.
                XElement newSectPrCopy = right?.Clone() ?? original?.Clone();

                // We will assign the header and footer tags after sorting so that they are put in the correct order
                newSectPrCopy?.Elements(W.headerReference).Remove();
                newSectPrCopy?.Elements(W.footerReference).Remove();
                // References and type are stripped here and re-added below so that they land in
                // schema order rather than in source order.
                newSectPrCopy?.Elements(W.type).Remove();

                AddComparedHeaderFooterReferences(right, original, state, newSectPrCopy);

                InsertSourceSectionTypes(newSectPrCopy, pendingSourceSectionTypes);

                return newSectPrCopy;
            }

            // The union of child names from both sides, minus references and type, gives each
            // property one slot in both the new sectPr and the sectPrChange, in CT_SectPrBase
            // order. A name present on only one side is filled from the section defaults.
            var orderedAttrs =
                right.Elements().Select(e => e.Name)
                    .Union(original.Elements().Select(e => e.Name))
                    .Where(name => name.IsAnyOf(W.headerReference, W.footerReference, W.type) == false)
                    .OrderByWmlOrdering(W.CT_SectPrBase);

            var newSectPr = new XElement(W.sectPr);
            var prevSectPr = new XElement(W.sectPrChange, state.ConfigHelper.GetRevisionAttributes());
            var innerPrevSectPr = prevSectPr.GetOrCreateElement(W.sectPr);

            foreach (XName xName in orderedAttrs)
            {
                if (state.ConfigHelper.ShouldShowLayoutChanges)
                {
                    var newAttr = right.Element(xName) ?? DocxUtils.GetSectPrDefault(xName);
                    var originalAttr = original.Element(xName) ?? DocxUtils.GetSectPrDefault(xName);
                    newSectPr.Add(newAttr);
                    innerPrevSectPr.Add(originalAttr);
                }
                else
                {
                    // With layout changes hidden, both sides get the right value, so the
                    // sectPrChange compares equal and is not emitted. The value may be null on a
                    // name present only on the left, and adding null leaves it out.
                    var noChangeAttr = right.Element(xName);
                    newSectPr.Add(noChangeAttr);
                    innerPrevSectPr.Add(noChangeAttr);
                }
            }

            // We only want to show this comparison when the attributes have changed
            if (innerPrevSectPr.HasElements && !DocxUtils.IsEqualUpToNormalisation(newSectPr, innerPrevSectPr))
            {
                newSectPr.Add(prevSectPr);
            }

            InsertSourceSectionTypes(newSectPr, pendingSourceSectionTypes);

            AddComparedHeaderFooterReferences(right, original, state, newSectPr);

            return newSectPr;
        }

        private static void SetDefaultParagraphSpacingWithSourceSpacingSpecified(XElement pPr, IReadOnlyXElement sourceParagraph, IReadOnlyDocxDocument document)
        {
            var stylesProperties = sourceParagraph is null ? ParagraphProperties.Empty : document.MainDocxPart.EffectiveStyleDefinitionsCache.GetEffectiveParagraphProperties(sourceParagraph);
            // A style that sets pageBreakBefore gets an explicit val of 0 on this side only,
            // because the other side keeps its own pageBreakBefore when merged and a second
            // element would make the output invalid.
            if (stylesProperties.TryGet<PageBreakBefore>(out _))
            {
                // Only modify the unmodified paragraph as the other paragraph will keep the pageBreakBefore
                // element when the paragraphs are merged, causing Word or OpenXmlValidator to fail if a
                // second pageBreakBefore is added. Suppressing the pageBreakBefore value is the default if
                // the pageBreakBefore element is omitted sor we modify this one instead.
                pPr.InsertOrReplaceInWmlOrder(new XElement(W.pageBreakBefore, new XAttribute(W.val, 0)), W.CT_PPrBase);
            }

            if (stylesProperties.TryGet<ParagraphSpacing>(out var paragraphSpacing))
            {
                XElement spacing = paragraphSpacing.ToXElement();
                // Only spacing-before is zeroed; the rest of the effective spacing is copied so
                // that after-spacing and line spacing stay as they were.
                spacing.SetAttributeValue(W.before, 0);
                pPr.InsertOrReplaceInWmlOrder(spacing, W.CT_PPrBase);
            }
        }

        private static void InsertSourceSectionTypes(XElement sectPr, SourceSectionTypes types)
        {
            // The right type wins when both are present; the left is used only if the right is
            // missing.
            var styleProperty = (types?.Right ?? types?.Left);
            if (styleProperty is null)
            {
                return;
            }
            sectPr.InsertInWmlOrder(styleProperty.ToXElement(), W.CT_SectPr);
            // Records which sides had a section type that starts a new page (next, even or odd
            // page), as flags; for example, a left nextPage with a right continuous gives Left
            // only.
            sectPr.SetAttributeValue(Schema.DR.sourcePageBreaks, (HasSectionTypeWithPageBreak(types.Left) ? ParagraphSide.Left : ParagraphSide.None) | (HasSectionTypeWithPageBreak(types.Right) ? ParagraphSide.Right : ParagraphSide.None));
        }

        private static bool HasSectionTypeWithPageBreak(SectionType a)
        {
            var value = a?.Value;
            return value is SectionMark.NextPage or SectionMark.EvenPage or SectionMark.OddPage;
        }

        /// <summary>
        /// Update any header/footer references contained in the sectPr element.
        /// </summary>
        private static void AddComparedHeaderFooterReferences(XElement sectPr, XElement prevSectPr, ComparisonState state, XElement newSectPr)
        {
            var orderedRefs = RunnerReferenceAligner.CompareReferences(sectPr, prevSectPr, state).ToArray();

            // AddFirst puts the references before all other children, since header and footer
            // references come first in a sectPr.
            newSectPr.AddFirst(orderedRefs.ToArray());

            // A first-page reference only shows when titlePg is on, so the element is created and
            // its val removed, which means true.
            if (orderedRefs.Any(r => r.Attribute(W.type).AssertNotNull().Value == (string)RunnerType.First))
            {
                newSectPr.GetOrCreateElementInWmlOrder(W.titlePg, W.CT_SectPr).Attribute(W.val)?.Remove();
            }
        }

        private IEnumerable<XElement> GetRunners(ComparisonState a)
        {
            var children = FilterChildrenForStyleChanges(a);
            return children?.SelectMany(c => c.ToXElements(a)) ?? Enumerable.Empty<XElement>();
        }

        private IEnumerable<IDiffElement> FilterChildrenForStyleChanges(ComparisonState a)
        {
            if (Children is null || Children.Count == 0)
            {
                return Children;
            }

            if (a.Config.StyleChanges.LayoutChanges == StyleChangeState.Show)
            {
                return Children;
            }

            // Only paragraphs present on both sides whose marker changed are style-only changes.
            if (GetChangeType() != ChangeType.Match || paragraphMarkerChangeType == ChangeType.Match)
            {
                return Children;
            }

            // If this paragraph is only marked as deleted due to a style change, we should not
            // add the deleted tag on the paragraphs contained inside. Otherwise this means that
            // we lose the previous formatting. This doesn't apply to paragraphs marked as complete adds.
            return Children
                .GroupAdjacentBy(c => c.ChangeType)
                .SelectMany(revisions =>
                {
                    // Groups holding anything besides runs and tabs are kept as they are.
                    if (!revisions.All(IsRunOrTab))
                    {
                        return revisions;
                    }

                    return revisions.Key switch
                    {
                        ChangeType.Delete => Array.Empty<IDiffElement>(),
                        ChangeType.Insert => revisions.SelectMany(r => r.Children ?? Array.Empty<IDiffElement>()),
                        _ => revisions
                    };
                });
        }

        private static bool IsRunOrTab(IDiffElement element)
        {
            // Ins, Del and run wrappers count only if everything inside them is itself a run or
            // tab; a wrapper with no children counts.
            if (element is Ins or Del or DiffRun)
            {
                return element.Children?.All(IsRunOrTab) ?? true;
            }

            return element is DiffBasicTag tag && tag.XName.IsAnyOf(W.tab, W.ptab);
        }

        /// <summary>
        /// This is based on which source paragraphs exist, not on the marker change type. A
        /// paragraph can have both parents but an inserted marker, for example when paragraphs are
        /// split or joined.
        /// </summary>
        private ChangeType GetChangeType()
        {
            if (LeftParent is null)
            {
                return ChangeType.Insert;
            }

            if (RightParent is null)
            {
                return ChangeType.Delete;
            }

            return ChangeType.Match;
        }
    }
}
