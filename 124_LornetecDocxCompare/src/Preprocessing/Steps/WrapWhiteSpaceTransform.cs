using System.Globalization;
using Lornetec.Docx.Compare.Config;
using Lornetec.Docx.Format;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.Preprocessing.Steps;

using Lornetec.Docx.Schema.XNames;

/// <summary>
/// Global fix that ensures all text compares properly even when there is both line-break (e.g. br) and run white
/// space (e.g. w:tab) interspersed with text. It does this by splitting paragraphs at line breaks, splitting runs into
/// white space and non white space pieces, and wrapping adjacent white space runs in whitespace marker elements,
/// which are unwrapped again in postprocessing.
/// </summary>
/// <remarks>
/// Preprocessing is skipped in the legacy compatibility mode.
/// </remarks>
internal class WrapWhiteSpaceTransform : IProcessingStep
{
    readonly DocxCompareCompatibilityMode docxCompareCompatibilityMode;

    public WrapWhiteSpaceTransform(PreprocessingContext context)
    {
        this.docxCompareCompatibilityMode = context.DocxCompareConfig.DocxCompareCompatibilityMode;
    }

    public void Preprocess(DocxDocument document)
    {
        if (this.docxCompareCompatibilityMode == DocxCompareCompatibilityMode.Legacy)
            return;

        // Splitting paragraphs first means later steps never see w:br inside a run, so marker
        // groups never span a line break.
        BreakParagraphsOnLineBreaks(document);
        ReinterpretTextContentFlow(document);
        // Must follow ReinterpretTextContentFlow so tabs already stand as w:tab elements and each
        // becomes its own run instead of staying inside text.
        BreakRunWhiteSpaces(document);
        // Runs after the tab rewrite and run split, so each run here holds at most its properties
        // and one content element, which isMergeCandidate asserts.
        WrapNonTextRunContent(document);
    }

    public void Postprocess(DocxDocument document)
    {
        foreach (var part in document.ContentParts.Where(p => p.XRoot != null))
        {
            // Collected into an array before replacing, because changing the tree during
            // Descendants enumeration would break the iteration.
            var contents = part.XRoot!
                               .Descendants(DR.whitespaceShort, DR.whitespaceLong)
                               .ToArray();
            // Markers are unwrapped by replacing each with its child runs, leaving the runs where
            // the marker stood.
            foreach (var run in contents) run.ReplaceWith(run.Elements().ToArray());
        }
    }

    /// <summary>
    /// Replaces text nodes containing tab characters with sequences of text nodes and w:tab elements.
    /// </summary>
    static void ReinterpretTextContentFlow(DocxDocument document)
    {
        var tabbedTexts = document.ContentParts
                                  .Select(p => p.XRoot)
                                  .WhereNotNull()
                                  .SelectMany(root => root.Descendants(W.t))
                                  .Where(t => t.Value.Contains('\t'))
                                  .ToArray();

        foreach (var text in tabbedTexts)
            text.ReplaceWith(splitOnTabs(text));

        static IEnumerable<XElement> splitOnTabs(XElement text)
        {
            // Split keeps empty entries, so "a\t\tb" gives ["a", "", "b"] and yields t(a), tab,
            // tab, t(b); each tab separator becomes one w:tab even when the text between is empty.
            var chunks = text.Value.Split('\t');
            if (!chunks[0].IsNullOrEmpty())
                yield return new XElement(W.t, chunks[0]);

            foreach (var chunk in chunks.Skip(1))
            {
                yield return new XElement(W.tab);
                if (!chunk.IsNullOrEmpty())
                    yield return new XElement(W.t, chunk);
            }
        }
    }

    /// <summary>
    /// Splits paragraphs containing line breaks into sequences of paragraphs at those breaks. The first paragraph
    /// keeps the paragraph properties without the spacing after, the middle ones lose numbering, the spacing before
    /// and after and the first line indentation, and the last one loses numbering, the spacing before and the first
    /// line indentation.
    /// </summary>
    static void BreakParagraphsOnLineBreaks(DocxDocument document)
    {
        foreach (var part in document.ContentParts)
        {
            SplitParagraphByBreak(part);
        }

        static void SplitParagraphByBreak(DocxPart part)
        {
            var e = part.XRoot;
            if (e == null) return;

            foreach (var declared in e.Descendants(W.p).ToArray()) ConsolidateRunSequencesForParagraph(declared);
        }

        static void ConsolidateRunSequencesForParagraph(XElement paragraph)
        {
            if (!paragraph.Descendants(W.br).Any())
                return;

            var pPr = paragraph.Element(W.pPr);

            // When present, w:pPr is taken to be the first child and is excluded from the content
            // moved into the segments.
            var paragraphChildElements = paragraph.Elements().Skip(pPr is null ? 0 : 1).ToList();
            paragraph.RemoveNodes();

            var segments = tearLinesFromRuns(paragraphChildElements).ToList();
            // A break at neither end still gives two segments; one segment means the breaks
            // produced no split, and the paragraph is rebuilt unchanged.
            if (segments.Count == 1)
            {
                paragraph.Add(pPr, segments[0]);
                return;
            }

            // The first piece keeps numbering and before-spacing but drops after-spacing, so the
            // split pieces do not gain extra space between them.
            var paragraph2Pr = pPr?.CloneWithTransformedElements((W.spacing, x => x.CloneExcludingAttributes(W.after)));
            paragraph.Add(paragraph2Pr, segments[0]);

            var paragraphSequence = new List<XElement>();
            if (segments.Count > 2)
            {
                var paragraphNPr = pPr
                                  ?.CloneWithTransformedElements((W.numPr, _ => null),
                                                                 (W.spacing,
                                                                  x => x.CloneExcludingAttributes(W.before, W.after)),
                                                                 (W.ind, x => x.CloneExcludingAttributes(W.firstLine)));
                for (var i = 1; i < segments.Count - 1; ++i)
                {
                    var chunk = segments[i];
                    var clone = new XElement(W.p, paragraphNPr, chunk.ToArray());
                    paragraphSequence.Add(clone);
                }
            }

            var paragraphLastPr = pPr
                                 ?.CloneWithTransformedElements((W.numPr, _ => null), (W.spacing,
                                                                    x => x.CloneExcludingAttributes(W.before)),
                                                                (W.ind, x => x.CloneExcludingAttributes(W.firstLine)));
            var lastClone = new XElement(W.p, paragraphLastPr, segments.Last());

            // Middle paragraphs go right after the original, followed by the last piece, keeping
            // the line order.
            paragraph.AddAfterSelf(paragraphSequence, lastClone);
        }

        /// <summary>
        /// Breaks the runs at their line breaks and splits the resulting sequence into the segments between the
        /// line breaks, which are left out.
        /// </summary>
        static IEnumerable<List<XElement>> tearLinesFromRuns(IEnumerable<XElement> elements)
            => elements.SelectMany(breakLines)
                       .SplitOn(elt => elt.Name == W.br)
                       .Select(group => group.ToList());

        static IEnumerable<XElement> breakLines(XElement run)
        {
            if (run.Name != W.r || !run.Elements(W.br).Any())
            {
                yield return run;
                yield break;
            }

            var runPr = run.Element(W.rPr);
            var contents = run.Elements().Skip(runPr is null ? 0 : 1).ToList();
            run.RemoveAll();

            // A run left with a single element must hold only a br, since the caller has already
            // checked the run has a br child.
            if (contents.Count == 1)
            {
                // The br is yielded bare so SplitOnExcluding can cut on it; the empty run is
                // dropped.
                Assert.That(contents[0].Name == W.br, "elements[0].Name == W.br");
                yield return contents[0];
                yield break;
            }

            foreach (var group in contents.GroupAdjacentBy(content => content.Name == W.br))
            {
                if (group.Key)
                {
                    foreach (var lineBreak in group)
                        yield return lineBreak;
                }
                else
                {
                    // Each non-break group becomes a new run that copies the original run
                    // properties.
                    yield return new XElement(W.r, runPr, group);
                }
            }
        }
    }

    /// <summary>
    /// Splits runs so that each non-text content element and each white space or non white space piece of their
    /// text is placed in a run of its own.
    /// </summary>
    static void BreakRunWhiteSpaces(DocxDocument document)
    {
        foreach (var part in document.ContentParts)
        {
            DecomposeTabRunsInPart(part);
        }

        static void DecomposeTabRunsInPart(DocxPart part)
        {
            var e = part.XRoot;
            if (e == null)
                return;

            // Reversed so that runs added by AddAfterSelf land after the current position and are
            // never visited or split again.
            foreach (var element in e.Descendants(W.r).ToList().EnumerateReversed())
                PartitionElement(element);
        }

        /// <summary> Breaks non-atomic run whitespace into separate xml elements. </summary>
        static void PartitionElement(XElement element)
        {
            var paragraphText = element.Element(W.rPr);
            var paragraphTexts = splitRunContent(element).ToList();
            // A run holding only properties is left as is; WrapNonTextRunContent drops it later.
            if (paragraphTexts.Count == 0)
                return;

            element.RemoveAll();
            // The original run keeps the first piece, so its place in the tree stays the same;
            // later pieces follow as sibling runs.
            element.Add(paragraphText, paragraphTexts[0]);
            element.AddAfterSelf(paragraphTexts.Skip(1).Select(chunk => new XElement(W.r, paragraphText, chunk)));
        }

        static IEnumerable<XElement> splitRunContent(XElement run)
        {
            foreach (var content in run.Elements())
            {
                if (content.Name == W.rPr)
                    continue;

                if (content.Name != W.t)
                {
                    yield return content;
                    continue;
                }

                // Text is cut wherever whitespace status changes: "ab  cd" gives "ab", "  ", "cd",
                // each kept with xml:space preserve so the spaces survive.
                foreach (var chars in content.Value.SplitOnChange(char.IsWhiteSpace))
                    yield return new XElement(W.t, XML.PreserveWhitespaceAttr(), chars);
            }
        }
    }

    /// <summary>
    /// Wraps adjacent runs that hold only a tab or white space text in whitespace marker elements, and drops runs
    /// that hold nothing but run properties.
    /// </summary>
    static void WrapNonTextRunContent(DocxDocument document)
    {
        foreach (var part in document.ContentParts)
        {
            WrapNonTextRunContent(part);
        }

        static void WrapNonTextRunContent(DocxPart docXPart)
        {
            var part = docXPart.XRoot;
            if (part == null) return;

            foreach (var paragraph in part.Descendants(MarkupClass.RunContainers).ToArray())
                ConsolidateRuns(paragraph);
        }

        /// <summary>
        /// Groups adjacent white space runs of the container and wraps each group in a whitespace marker.
        /// </summary>
        static void ConsolidateRuns(XElement p)
        {
            // Rebuilt from a detached list, which filters, groups and reorders children without
            // touching the live tree.
            var elements = p.Elements().ToList();
            p.RemoveNodes();

            p.Add(elements
                 .Where(run => run.Name != W.r || run.Elements().Any(content => content.Name != W.rPr))
                 .GroupAdjacent((r0, r1) => isMergeCandidate(r0) && isMergeCandidate(r1))
                 .Select(mergeIfRunsComponentsAreUniform)
                 .ToArray());
            return;

            static bool isMergeCandidate(XElement a)
            {
                if (a.Name != W.r)
                    return false;

                #region preconditions

                // Valid only after BreakRunWhiteSpaces, which leaves one content element per run,
                // optionally after w:rPr.
                var txts = a.Elements().ToArray();
                Assert.That(txts.Length == 1 || (txts[0].Name == W.rPr && txts.Length == 2),
                            "elements.Length == 1 || (elements[0].Name == W.rPr && elements.Length == 2)");

                var atomicNode = txts.Last();
                return isAtomic(atomicNode);

                #endregion
            }

            static bool isAtomic(XElement a)
                => a.Name.IsAnyOf(W.tab, W.ptab) ||
                   a.Name == W.t && a.Value.All(Char.IsWhiteSpace);

            static XElement mergeIfRunsComponentsAreUniform(IReadOnlyList<XElement> group)
            {
                var run0 = group[0];
                if (!isMergeCandidate(run0))
                {
                    #region postconditions

                    Assert.That(group.Count == 1, "group.Count == 1");

                    #endregion

                    return run0;
                }

                // Up to three runs with no tab and no wide character spacing count as short
                // whitespace; a tab, or spacing of 200 or more, or four runs makes the group long.
                if (!group.Any(hasSignificantWhiteSpace) && group.Count < 4)
                {
                    // Small/simple content gets simple handling
                    return new XElement(DR.whitespaceShort, group.ToArray());
                }

                return new XElement(DR.whitespaceLong, group.ToArray());

                #region helper methods

                static bool hasSignificantWhiteSpace(XElement run)
                {
                    #region preconditions

                    Assert.That(run.Name == W.r, "run.Name == W.r");

                    #endregion

                    // Spacing is parsed with the invariant culture, so a non-integer w:val throws
                    // here.
                    return run.Elements().Last().Name.IsAnyOf(W.tab, W.ptab) ||
                           run.Elements(W.t)
                              .Any(t => t.Value.Contains('\t')) ||
                           run.Element(W.rPr)?.Element(W.spacing)?.AttributeValue(W.val) is { } spacingValue &&
                           int.Parse(spacingValue, CultureInfo.InvariantCulture) >=
                           200;
                }
                #endregion
            }
        }
    }
}
