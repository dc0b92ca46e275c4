/*
 * Finds slide shapes whose stored position or size puts them partly or wholly outside the slide,
 * and collects the non-blank text in each one. Scan turns each such shape's joined text into a
 * report entry and leaves the document unchanged. Clean asks the policy what to do with each
 * entry, then blanks, replaces or keeps the text. A slide part is written back only when its text
 * changed. Slide size comes from the presentation part, and the shape's bounds come from its
 * transform offset and extent.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;
using Lornetec.Xml;

namespace Lornetec.Sweeper.Engine.Cleaners.Pptx
{
    /// <summary>
    /// Detects and cleans text that sits in shapes positioned outside the
    /// visible slide area.
    ///
    /// A shape counts as off-slide when its offset is negative or its far
    /// edge extends beyond the slide width or height. Every <c>p:sp</c> on
    /// the slide is considered, including shapes nested inside groups, and
    /// the bounds are taken from the first <c>xfrm</c> found within the shape.
    /// </summary>
    internal sealed class OffSlideContent : IStep
    {
        /// <summary>
        /// Produces one report entry per flagged shape across all slides, in slide order and then
        /// document order within each slide.
        /// </summary>
        public void Scan(PresentationDocument doc, FileScanBuilder report)
        {
            foreach (var group in ScanCore(doc))
                report.Add(new MetadataEntry.OffSlideContent(group.Value));
        }

        public void Clean(
            IPolicy policy,
            PresentationDocument doc,
            FileCleaningBuilder report)
        {
            foreach (var slidePart in doc.PresentationPart?.SlideParts ?? Enumerable.Empty<SlidePart>())
            {
                var xdoc = XmlHelpers.Load(slidePart);
                if (xdoc?.Root is null) continue;

                // ToList finds every group on the slide before any text is edited. It also lets an
                // empty result skip the slide without further work.
                var groups = CleanVisitor(xdoc.Root, GetSlideSize(doc)).ToList();
                if (groups.Count == 0) continue;

                // Set only by Remove and StringReplace, so a slide where every entry is preserved
                // is never saved.
                var changed = false;
                foreach (var group in groups)
                {
                    var entry = new MetadataEntry.OffSlideContent(group.Value);
                    var action = policy.GetAction(report.Path, entry);
                    switch (action)
                    {
                        case CleaningAction.Preserve:
                            break;
                        case CleaningAction.Remove:
                            // Empties the text of each run but keeps the t elements and their
                            // formatting in place.
                            foreach (var node in group.Elements)
                                node.Value = string.Empty;
                            changed = true;
                            break;
                        case CleaningAction.StringReplace stringReplace:
                            ApplyStringReplace(group.Elements, stringReplace.Value);
                            changed = true;
                            break;
                        // Any action kind other than these three stops the whole clean with an
                        // exception.
                        default:
                            throw new InvalidOperationException(
                                $"Unexpected clean action: {action.GetType().Name}");
                    }

                    // Every entry is reported with its chosen action, including preserved ones.
                    report.Add(entry, action);
                }

                if (changed)
                    XmlHelpers.Save(slidePart, xdoc);
            }
        }

        private static IEnumerable<TextGroup> ScanCore(PresentationDocument doc)
        {
            var slideSize = GetSlideSize(doc);
            foreach (var slidePart in doc.PresentationPart?.SlideParts ?? Enumerable.Empty<SlidePart>())
            {
                var xdoc = XmlHelpers.Load(slidePart);
                if (xdoc?.Root is null) continue;

                foreach (var group in CleanVisitor(xdoc.Root, slideSize))
                    yield return group;
            }
        }

        private static IEnumerable<TextGroup> CleanVisitor(
            XElement slideRoot,
            SlideSize? slideSize)
        {
            // If the slide size cannot be read, no shape on any slide is flagged.
            if (slideSize is null) yield break;

            foreach (var sp in slideRoot.Descendants().Where(e => e.Name.LocalName == "sp"))
            {
                var bounds = ReadShapeBounds(sp);
                if (bounds is null) continue;
                // Shapes with unreadable bounds are skipped rather than flagged.
                if (!IsEntirelyOffSlide(bounds, slideSize)) continue;

                // Whitespace-only runs are left out of both the reported text and any later edits.
                var textNodes = sp.Descendants()
                    .Where(e => e.Name.LocalName == "t")
                    .Where(e => !string.IsNullOrWhiteSpace(e.Value))
                    .ToList();
                if (textNodes.Count == 0) continue;

                // Runs are joined with no separator, so a shape with runs "Ab" and "cd" reports
                // "Abcd".
                var aggregated = string.Concat(textNodes.Select(e => e.Value));
                yield return new TextGroup(textNodes, aggregated);
            }
        }

        private static SlideSize? GetSlideSize(PresentationDocument doc)
        {
            var xdoc = XmlHelpers.Load(doc.PresentationPart);
            // Looks only at direct children of the presentation root.
            var sldSz = xdoc?.Root?.Elements().FirstOrDefault(e => e.Name.LocalName == "sldSz");
            if (sldSz is null) return null;
            // A missing attribute or a non-integer value gives null, which turns detection off for
            // the document.
            if (!TryParseLong(sldSz.Attribute("cx")?.Value, out var cx)) return null;
            if (!TryParseLong(sldSz.Attribute("cy")?.Value, out var cy)) return null;
            return new SlideSize(cx, cy);
        }

        private static ShapeBounds? ReadShapeBounds(XElement sp)
        {
            // Uses the first xfrm anywhere under the shape in document order, which may belong to
            // a nested element.
            var xfrm = sp.Descendants().FirstOrDefault(e => e.Name.LocalName == "xfrm");
            if (xfrm is null) return null;
            var off = xfrm.Elements().FirstOrDefault(e => e.Name.LocalName == "off");
            var ext = xfrm.Elements().FirstOrDefault(e => e.Name.LocalName == "ext");
            if (off is null || ext is null) return null;
            if (!TryParseLong(off.Attribute("x")?.Value, out var x)) return null;
            if (!TryParseLong(off.Attribute("y")?.Value, out var y)) return null;
            if (!TryParseLong(ext.Attribute("cx")?.Value, out var cx)) return null;
            if (!TryParseLong(ext.Attribute("cy")?.Value, out var cy)) return null;
            return new ShapeBounds(x, y, cx, cy);
        }

        private static bool IsEntirelyOffSlide(ShapeBounds bounds, SlideSize size)
        {
            // One edge outside is enough. With a slide width of 9144000, a shape at x 8000000 with
            // width 2000000 ends at 10000000 and is flagged even though most of it is visible.
            return bounds.X < 0
                || bounds.Y < 0
                || bounds.X + bounds.Width > size.Width
                || bounds.Y + bounds.Height > size.Height;
        }

        /// <summary>
        /// Parses with the invariant culture. The Integer style allows a leading sign and
        /// surrounding whitespace, so negative offsets parse.
        /// </summary>
        private static bool TryParseLong(string? value, out long result)
            => long.TryParse(
                value,
                NumberStyles.Integer,
                CultureInfo.InvariantCulture,
                out result);

        private static void ApplyStringReplace(
            IReadOnlyList<XElement> nodes,
            string replacement)
        {
            if (nodes.Count == 0) return;
            // The whole replacement goes into the first run and the other runs are emptied. The
            // new text therefore takes the first run's formatting.
            nodes[0].Value = replacement;
            for (var i = 1; i < nodes.Count; i++)
                nodes[i].Value = string.Empty;
        }

        private sealed record SlideSize(long Width, long Height);

        private sealed record ShapeBounds(long X, long Y, long Width, long Height);

        private sealed record TextGroup(
            IReadOnlyList<XElement> Elements,
            string Value);
    }
}
