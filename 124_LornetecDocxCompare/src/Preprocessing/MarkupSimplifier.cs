/*
 * Normalizes WordprocessingML markup before a compare, on a copy of the source or on the document
 * itself. Both entry points accept any tracked revisions first, then run the same three steps in
 * order: drop ignored elements from every content part, lift runs nested in runs out to sibling
 * level in the main part, and wrap run content that sits directly in a run container into a new
 * w:r. Each step collects its targets into an array or list before editing the tree.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Format;
using Lornetec.Docx.Processor;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.Preprocessing
{
    /// <summary>
    /// Make document predictable so the compare is able to preform better
    /// Sequence of spans in dupicate texts could be nondeterministic with the same algorithm,
    /// but different markup structures.
    /// </summary>

    internal static class MarkupSimplifier
    {
        /// <summary>
        /// Names of elements removed, with their subtrees, wherever they occur below a content part
        /// root.
        /// </summary>
        private static readonly HashSet<XName> IgnoredElementNames = new()
        {
            XNames.W.grammar,
            XNames.W.proofErr,
            XNames.W.noProof,
            XNames.W.permStart,
            XNames.W.permEnd,
            XNames.W.webHidden,
            XNames.W.lastRenderedPageBreak,
        };

        public static DocxDocument SimplifyMarkup(IReadOnlyDocxDocument source, PreprocessingContext context)
        {
            var document = CloneWithAcceptedRevisions(source, context);

            RemoveIgnoredElements(document);
            FlattenNestedRuns(document);
            WrapUnwrappedRunContentInParts(document);

            return document;
        }

        public static void SimplifyMarkupInPlace(DocxDocument source, PreprocessingContext context)
        {
            if (TrackedRevisionHelper.HasTrackedRevisions(source))
            {
                InPlaceRevisionAcceptor.AcceptRevisionsInPlace(source, context.DocxCompareConfig.PreserveAcceptedComments);
            }

            RemoveIgnoredElements(source);
            FlattenNestedRuns(source);
            WrapUnwrappedRunContentInParts(source);
        }

        private static DocxDocument CloneWithAcceptedRevisions(IReadOnlyDocxDocument source, PreprocessingContext context)
        {
            // With no tracked revisions a plain clone is returned; otherwise the acceptor builds
            // the new document, keeping or dropping comments according to the config flag.
            if (!TrackedRevisionHelper.HasTrackedRevisions(source))
            {
                return source.Clone(true);
            }
            else
            {
                return InPlaceRevisionAcceptor.AcceptRevisions(source, context.DocxCompareConfig.PreserveAcceptedComments);
            }
        }

        private static void RemoveIgnoredElements(DocxDocument document)
        {
            var list = document.ContentParts.Select(p => p.XRoot);

            foreach (var content in list)
            {
                if (content == null)
                    continue;

                // Matches are copied to an array first, so removing them does not disturb the
                // Descendants walk.
                content
                    .Descendants()
                    .Where(d => d.Name.IsAnyOf(IgnoredElementNames)).ToArray()
                    .Remove();
            }
        }

        private static void FlattenNestedRuns(DocxDocument document)
        {
            // Only the main document part is scanned, and Distinct makes each outer run be
            // flattened once even when it holds several inner runs.
            foreach (var element in document.MainDocxPart.XRoot
                .Descendants(XNames.W.r)
                .Where(r => Equals(r.Parent?.Name, XNames.W.r))
                .Select(r => r.Parent!)
                .Distinct()
                .ToList())
            {
                FlattenNestedRun(element);
            }
        }

        private static void FlattenNestedRun(XElement outerRun)
        {
            var runProperties = outerRun.Element(XNames.W.rPr);
            runProperties?.Remove();
            // Children are split wherever a w:r meets a non-run element, and the groups are
            // inserted after the outer run in reverse, so they keep their original order. Example:
            // children t, r, r, tab give groups [t], [r, r], [tab]; inserting [tab], then [r, r],
            // then [t] directly after the outer run yields run(t), r, r, run(tab).
            foreach (var group in outerRun.Elements().Split((previous, next) => (previous.Name == XNames.W.r) != (next.Name == XNames.W.r)).Reverse())
            {
                if (group.First().Name == XNames.W.r)
                {
                    outerRun.AddAfterSelf(group.ToArray());
                }
                else
                {
                    // Non-run groups get a fresh run with the outer run's properties, which were
                    // detached above so they never land inside a group.
                    var run = new XElement(XNames.W.r, runProperties, group.ToArray());
                    outerRun.AddAfterSelf(run);
                }
            }

            outerRun.Remove();
        }

        private static void WrapUnwrappedRunContentInParts(DocxDocument document)
        {
            foreach (var part in document.ContentParts.Where(p => p.XRoot != null))
            {
                WrapUnwrappedRunContent(part.XRoot!);
            }
        }

        private static bool IsUnwrappedRunContent(XElement content)
        {
            var element = content.Parent.AssertNotNull();
            // Content already inside a run, or whose parent is not a run container, is not
            // wrapped.
            if (Equals(element.Name, XNames.W.r) || !MarkupClass.RunContainers.Contains(element.Name))
            {
                return false;
            }

            // An mc:AlternateContent counts only if its branches hold at least one element and all
            // of them are sub-run content.
            if (Equals(content.Name, XNames.MC.AlternateContent))
            {
                var elements = content.Elements().SelectMany(branch => branch.Elements()).ToArray();
                if (elements.Length > 0)
                {
                    return elements.All(child => MarkupClass.SubRunContent.Contains(child.Name));
                }
                return false;
            }

            return true;
        }

        private static void WrapUnwrappedRunContent(XElement root)
        {
            foreach (var element in root.Descendants(MarkupClass.SubRunContent).Where(IsUnwrappedRunContent).ToArray())
            {
                var xelement = new XElement(XNames.W.r);
                // ReplaceWith takes the element out of its place before it is added back as the
                // new run's only child.
                element.ReplaceWith(xelement);
                xelement.Add(element);
            }
        }
    }
}
