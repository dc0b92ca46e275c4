/*
 * Walks the document body and, for each changed paragraph, table, row or cell, stamps a sequential
 * data-revision-id attribute and adds the "revision" class when no changed ancestor already covers
 * it. Inside each paragraph, changed runs are collected and consecutive sibling runs are wrapped
 * together in new id-bearing spans. A list marker rendered as text is wrapped in its own marker
 * span and nested, with its tab, inside a marker-with-tab span. The static helpers then find
 * groups by id, collect the outermost groups under a container, or undo a group's wrapping and
 * attributes. One GroupIdGenerator per AnnotateRevisionGroups call makes ids count up from 1
 * within that pass.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Lornetec.Html.Compare.Formatting;
using Lornetec.Html.Model;
using Lornetec.Html.Model.Elements;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Html.Compare.AcceptReject
{
    /// <summary>
    /// Responsible for identifying all <see cref="IRevisable"/> elements in a document
    /// that adhere to the specifications of a revision group (see remarks) and adding
    /// them the notion of an operation called <em>revision group</em>.
    /// </summary>
    /// <remarks>
    /// All <see cref="IRunContent"/> elements are omitted, since a revision group is a group
    /// of editing operations not ignoring formatting changes, implying that all such elements
    /// contain an explicit formatting which determines their membership status in a minimal
    /// insertion or deletion group.
    /// </remarks>
    internal class RevisionGroupAnnotator
    {
        /// <summary>
        /// Attribute holding a group's id; FindRevisionGroup and FindAtomicRevisionGroupsRecursive
        /// use it to recognise groups.
        /// </summary>
        private const string RevisionIdKey = "data-revision-id";
        private const string ListMarkerKey = "data-list-marker";
        private const string ListMarkerWithTabKey = "data-list-marker-with-tab";

        private readonly RedlineFormatter _redlineFormatter;

        public RevisionGroupAnnotator(RedlineFormatter redlineFormatter)
        {
            _redlineFormatter = redlineFormatter;
        }

        public void AnnotateRevisionGroups(HtmlDocument document)
        {
            // Runs are left out here because paragraphs group them separately. The Cast requires
            // every other IRevisable in the body to be an HtmlContainer. The sequence is copied
            // with ToList before the loop because annotation inserts, moves and removes elements
            // while it runs.
            var revisableElements = document.Body
                .Descendants<IRevisable>()
                .Where(r => !(r is IRunContent))
                .Cast<HtmlContainer>();
            // Shared by every element in the pass, so ids never repeat: the first stamped element
            // gets "1", the next "2", and so on.
            var groupIdGenerator = new GroupIdGenerator();
            foreach (var element in revisableElements.ToList())
            {
                // Revisable containers other than these four types are left untouched.
                switch (element)
                {
                    case HtmlParagraph paragraph:
                        AnnotateRevisionGroup(paragraph, groupIdGenerator);
                        break;
                    case HtmlTable _:
                    case HtmlTableRow _:
                    case HtmlTableCell _:
                        AnnotateRevisionGroup(element, groupIdGenerator);
                        break;
                }
            }
        }

        /// <summary>
        /// Unchanged elements get no id and consume no number from the generator.
        /// </summary>
        private static void AnnotateRevisionGroup(HtmlContainer container, GroupIdGenerator groupIdGenerator)
        {
            if (((IRevisable)container).ChangeType == ChangeType.None)
                return;

            groupIdGenerator.Generate(container.Attributes);

            AnnotateIfNoAncestorsAlreadyAnnotated(container);
        }

        /// <summary>
        /// The list marker and changed runs are processed even when the paragraph itself is
        /// unchanged. When the paragraph is changed, it takes its id before the marker and run
        /// spans take theirs.
        /// </summary>
        private void AnnotateRevisionGroup(HtmlParagraph paragraph, GroupIdGenerator groupIdGenerator)
        {
            if (paragraph.ChangeType != ChangeType.None)
            {
                groupIdGenerator.Generate(paragraph.Attributes);
                AnnotateIfNoAncestorsAlreadyAnnotated(paragraph);
            }

            var (marker, listMarkersWithTab) = FindListMarker(paragraph, groupIdGenerator);
            if (marker != null)
            {
                AnnotateIfNoAncestorsAlreadyAnnotated(marker);
            }

            // When a marker wrapper was built, only its following siblings are scanned, so the
            // marker and tab are not grouped a second time.
            var allRevisableElements = listMarkersWithTab?.ElementsAfterSelf()
                                    ?? paragraph.Elements();
            // The pairwise predicate decides which consecutive runs share a group. Each resulting
            // list becomes one wrapping span.
            var groups = allRevisableElements
                .SelectMany(RevisedRuns)
                .GroupAdjacent(IsAnnotatableWrappingCandidate)
                .ToList();
            foreach (var group in groups)
            {
                // Each group gets a fresh span with its own id. The class is added only if no
                // changed ancestor, such as a changed paragraph, already marks the region.
                var listMarkerWithTab = ToWrappingSpan(group, groupIdGenerator);
                AnnotateIfNoAncestorsAlreadyAnnotated(listMarkerWithTab);
            }
        }

        /// <summary>
        /// Yields a changed run whole without looking inside it. For an unchanged run container, it
        /// recurses into the children. Anything that is not a run yields nothing and stops the
        /// descent.
        /// </summary>
        private static IEnumerable<HtmlElement> RevisedRuns(HtmlElement element)
        {
            if (element is not IRunContent run)
                yield break;

            if (run.ChangeType != ChangeType.None)
            {
                yield return element;
                yield break;
            }

            if (element is HtmlContainer container)
            {
                foreach (var revisedRun in container.Elements().SelectMany(RevisedRuns))
                    yield return revisedRun;
            }
        }

        /// <summary>
        /// The runs must be direct consecutive siblings, so runs under different parents, or
        /// separated by a non-run, are never joined. A MoveTo run is never joined to a neighbour.
        /// </summary>
        private static bool IsAnnotatableWrappingCandidate(HtmlElement first, HtmlElement second) =>
            first.GetNextSibling() == second && first is IRunContent && second is IRunContent
                                    && first is not IRevisable { ChangeType: ChangeType.MoveTo }
                                    && second is not IRevisable { ChangeType: ChangeType.MoveTo };

        /// <summary>
        /// Returns (null, null) when the formatter finds no text-formatted marker; otherwise
        /// returns the marker span and the marker-with-tab span wrapping it.
        /// </summary>
        private (HtmlSpan maybeMarker, HtmlSpan maybeListMarkerWithTab) FindListMarker(HtmlParagraph paragraph, GroupIdGenerator groupIdGenerator)
        {
            var listMarkerToFormattedAsText = _redlineFormatter.ParagraphFormatter.ListMarkerFormatter.FindListMarkersFormattedAsText(paragraph);
            if (!listMarkerToFormattedAsText.Any())
            {
                return (null, null);
            }

            // The deleted marker is placed before the inserted one, and null entries are dropped.
            // Because ToWrappingSpan indexes the first element, this relies on at least one marker
            // being present.
            var listMarker = ToWrappingSpan(new[] { listMarkerToFormattedAsText.DeletedMarker, listMarkerToFormattedAsText.InsertedMarker }.WhereNotNull().ToList<HtmlElement>(), groupIdGenerator);
            listMarker.Attributes[ListMarkerKey] = "true";

            var listMarkerWithTab = new HtmlSpan
            {
                Attributes =
                {
                    [ListMarkerWithTabKey] = "true"
                }
            };

            // The wrapper takes the marker span's place; the marker is then detached and re-added
            // inside it, followed by the tab. The result is a marker-with-tab span containing the
            // marker span (which carries the id) and then the tab.
            listMarker.AddBeforeSelf(listMarkerWithTab);
            listMarker.Remove();

            listMarkerToFormattedAsText.Tab?.Remove();

            listMarkerWithTab.Add(listMarker, listMarkerToFormattedAsText.Tab);

            return (listMarker, listMarkerWithTab);
        }

        /// <summary>
        /// The new span is inserted before the first element, and then every element is detached
        /// and appended to it in list order, so the list must not be empty.
        /// </summary>
        private static HtmlSpan ToWrappingSpan(IReadOnlyList<HtmlElement> boundWithSameChangeType, GroupIdGenerator groupIdGenerator)
        {
            var attributes = new Attributes();
            groupIdGenerator.Generate(attributes);

            var theSpan = new HtmlSpan(attributes);
            boundWithSameChangeType[0].AddBeforeSelf(theSpan);

            boundWithSameChangeType.Remove();
            theSpan.Add(boundWithSameChangeType);
            return theSpan;
        }

        /// <summary>
        /// Only the class depends on this check; the id has already been set either way. If any
        /// revisable ancestor is changed, no class is added.
        /// </summary>
        private static void AnnotateIfNoAncestorsAlreadyAnnotated(HtmlElement toAnnotate)
        {
            if (toAnnotate.Ancestors<IRevisable>().All(a => a.ChangeType == ChangeType.None))
            {
                toAnnotate.Attributes.AddClassName("revision");
            }
        }

        public static List<HtmlContainer> FindChildRevisionGroups(HtmlContainer container)
        {
            return FindAtomicRevisionGroupsRecursive(container).ToList();
        }

        /// <summary>
        /// Id-bearing containers are yielded without descending into them, so only the outermost
        /// groups are returned. For a marker-with-tab wrapper, its first child, the marker span, is
        /// yielded instead and the tab is skipped.
        /// </summary>
        private static IEnumerable<HtmlContainer> FindAtomicRevisionGroupsRecursive(HtmlContainer container)
        {
            foreach (var child in container.Elements<HtmlContainer>())
            {
                if (child.Attributes[RevisionIdKey] != null)
                    yield return child;
                else if (child.Attributes[ListMarkerWithTabKey] != null)
                {
                    var listMarker = (HtmlSpan)child.Elements().First();
                    Assert.That(listMarker.Attributes[ListMarkerKey] is not null, "child.Attributes[IsListMarker] is not null");
                    yield return listMarker;
                }
                else
                    foreach (var grandChild in FindAtomicRevisionGroupsRecursive(child))
                        yield return grandChild;
            }
        }

        /// <summary>
        /// Returns the first descendant container with a matching id, or null when none matches.
        /// </summary>
        public static HtmlContainer FindRevisionGroup(HtmlDocument document, string revisionId)
        {
            return document.Body
                .Descendants<HtmlContainer>()
                .FirstOrDefault(e => e.Attributes[RevisionIdKey] == revisionId);
        }

        /// <summary>
        /// The out value is the element itself unless its parent is a marker-with-tab span, in
        /// which case it is that parent. Returns false for anything other than a marker span.
        /// </summary>
        public static bool IsListMarkerRevisionGroup(HtmlElement element, out HtmlElement listMarkerWithTab)
        {
            listMarkerWithTab = element;
            if (element is not HtmlSpan || element.Attributes[ListMarkerKey] is null)
                return false;
            var parent = element.Parent;
            if (parent is HtmlSpan parentSpan && parent.Attributes[ListMarkerWithTabKey] is not null)
            {
                listMarkerWithTab = parentSpan;
            }

            return true;
        }

        /// <summary>
        /// For a span: an enclosing marker-with-tab wrapper is dissolved first, leaving only the
        /// marker span where the wrapper stood; the wrapper's other children, such as the tab, stay
        /// detached. The span's children are then moved after it and the span is removed. Other
        /// containers keep their place and only lose the id and class.
        /// </summary>
        public static void RemoveAnnotation(HtmlElement revisionGroup)
        {
            if (revisionGroup is HtmlSpan span)
            {
                var parent = span.Parent;
                if (parent?.Attributes[ListMarkerWithTabKey] is not null)
                {
                    parent.Elements().ToList().Remove();
                    parent.AddBeforeSelf(span);
                    parent.Remove();
                }

                Assert.That(span.Attributes[RevisionIdKey] is not null, "span.Attributes[RevisionIdKey] is not null");

                var toRemove = span.Elements().ToList();
                toRemove.Remove();
                span.AddAfterSelf(toRemove);
                span.Remove();
            }
            else
            {
                revisionGroup.Attributes.Remove(RevisionIdKey);
                revisionGroup.Attributes.RemoveClassName("revision");
            }
        }

        /// <summary>
        /// Writes the current value, then increments it, so the first id issued is "1".
        /// </summary>
        private class GroupIdGenerator
        {
            private int _current = 1;

            public void Generate(Attributes attributes)
            {
                attributes[RevisionIdKey] = _current.ToString(CultureInfo.InvariantCulture);
                _current++;
            }
        }
    }
}
