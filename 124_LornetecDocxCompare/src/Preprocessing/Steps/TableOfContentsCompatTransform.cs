/*
 * Turns table-of-contents entries that use literal dot runs as leaders into entries that use a tab
 * with a dot leader. ReplaceDotsWithTabStop picks out w:t elements in the main part that hold five
 * dots, adjacent or single-space separated, in paragraphs with no direct w:tab child. It derives
 * one tab position from the section layout that follows the first match. In each affected
 * paragraph, the text is split so the dots stand in their own w:t, and consecutive dot pieces are
 * merged, with the longest one chosen. That element becomes a w:tab, and the paragraph gets a
 * single right-aligned dot-leader tab stop.
 */
namespace Lornetec.Docx.Compare.Preprocessing.Steps {
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Text.RegularExpressions;
    using Lornetec.Docx.Format;
    using Lornetec.Docx.Schema;
    using Lornetec.Utilities.NetStandard.Extensions;
    using Lornetec.Xml;

    internal static class TableOfContentsCompatTransform {
        // The regex includes a space so that "*. .*" is matched as "*... ...".
        private static readonly Regex TocDotRegex = new Regex(@"(\. ?)+\.?");

        public static void ReplaceDotsWithTabStop(DocxDocument document) {
            var tocRuns = document.MainDocxPart
                                  .XRoot
                                  .Descendants(XNames.W.t)
                                  .Where(a => {
                                       // TOCs with text with tables can have many dots on same row.
                                       // Prevent false positives.
                                       var value = a.Value;

                                       return value.Contains(".....")
                                           || value.Contains(". . . . .");
                                   })
                                  .Where(
                                       a => GetParagraph(a)
                                           .Element(XNames.W.tab) == null
                                   )
                                  .ToList();

            // Exit if there's nothing to do.
            if (tocRuns.Count == 0) {
                return;
            }

            // Calculate the tab position from the first candidate, we search forward from the
            // first TOC for the next sectPr element. If not found we use the default (letter).
            var pos = CalculateTabPosition(tocRuns.First());

            // The split is lazy, so the ToList below splits and merges every paragraph before the
            // first replacement happens.
            var runElements = SplitTocIntoTextElements(tocRuns);

            // Materialised since the loop modifies the document.
            foreach (var el in runElements.ToList()) {
                // This must come before ReplaceWith, since the replaced element no longer has a
                // paragraph ancestor.
                AddTabPropertiesToParagraph(el, pos);

                el.ReplaceWith(new XElement(XNames.W.tab));
            }
        }

        /// <summary>
        /// Defaults give 12240 - 1440 - 1440 - 10 = 9350 twips. Width and each margin fall back
        /// separately, and int.Parse throws when an attribute is present but not an integer.
        /// </summary>
        private static int CalculateTabPosition(XElement a) {
            // The defaults are a letter page with 1 inch margins, so:
            //  8.5 inch - 1 inch - 1 inch - 10 twips

            var sectPr = a.DfsWalkAfterSelf()
                          .FirstOrDefault(e => e.Name == XNames.W.sectPr);

            if (sectPr == null) {
                return 12240 - 1440 - 1440 - 10;
            }

            var pgSz = sectPr.Element(XNames.W.pgSz);
            var w = int.Parse(pgSz?.Attribute(XNames.W.w)?.Value ?? "12240", CultureInfo.InvariantCulture);
            var pgMar = sectPr.Element(XNames.W.pgMar);
            var left = int.Parse(pgMar?.Attribute(XNames.W.left)?.Value ?? "1440", CultureInfo.InvariantCulture);
            var right = int.Parse(pgMar?.Attribute(XNames.W.right)?.Value ?? "1440", CultureInfo.InvariantCulture);

            return w - left - right - 10;
        }

        private static IEnumerable<XElement> SplitTocIntoTextElements(
            List<XElement> candidates)
        {
            // Grouping keeps each paragraph once, in order of its first candidate, even when
            // several candidates share it.
            var paragraphs = candidates.GroupBy(GetParagraph)
                                       .Select(g => g.Key);

            foreach (var paragraph in paragraphs) {
                // Separate the dots from the surrounding text.
                SplitToCEntry(paragraph);

                var element = MergeConsecutiveDotTextElements(paragraph);

                yield return element;
            }
        }

        private static void SplitToCEntry(XElement paragraph) {
            foreach (var dtc in GetRelevantTextElements(paragraph)) {
                var value = dtc.Value;
                var match = TocDotRegex.Matches(value);

                if (match.Count == 0) {
                    // Doesn't contain any dots.
                    continue;
                }

                // Example: "Introduction ..... 3" gives the match "..... " at index 13, with the
                // space after the last dot consumed. "Introduction " goes before, the element
                // keeps "..... ", and "3" goes after. Only the longest match is split out.
                var longest = match.LongestMatch();

                if (longest.Index > 0) {
                    // Text before the dots.
                    dtc.AddBeforeSelf(
                        new XElement(
                            XNames.W.t,
                            XNames.XML.PreserveWhitespaceAttr(),
                            value.Substring(0, longest.Index)
                        )
                    );
                }

                // The dot section.
                dtc.SetValue(longest.Value);

                var endDots = longest.Index + longest.Value.Length;

                if (endDots < value.Length) {
                    // Text after the last dots.
                    dtc.AddAfterSelf(
                        new XElement(
                            XNames.W.t,
                            XNames.XML.PreserveWhitespaceAttr(),
                            value.Substring(endDots)
                        )
                    );
                }
            }
        }

        private static XElement MergeConsecutiveDotTextElements(XElement paragraph) {
            // Merges all consecutive text values which form a dot section and returns
            // the one with the longest dots.
            var groups = GetRelevantTextElements(paragraph)
                         .SplitOnChange(
                              t => TocDotRegex.IsMatch(t.Value)
                          );

            var longestLength = 0;
            XElement longest = null;

            // SplitOnChange yields runs of neighbouring w:t elements that agree on whether they
            // match the regex, and these runs may span different w:r parents.
            foreach (var group in groups) {
                var value = group.Select(e => e.Value).StringConcat();

                if (!TocDotRegex.IsMatch(value)) {
                    continue;
                }

                // Merge text into the first element and remove the others.
                var first = group.First();
                first.SetValue(value);
                group.Skip(1).Remove();

                // Because the comparison is strictly greater, the earlier group wins when lengths
                // are equal.
                if (value.Length > longestLength) {
                    longestLength = value.Length;
                    longest = first;
                }
            }

            return longest.AssertNotNull();
        }

        /// <summary>
        /// Existing tab stops are cleared, so exactly one remains at pos. The pPr and tabs elements
        /// are created when absent.
        /// </summary>
        private static void AddTabPropertiesToParagraph(XElement a, int pos) {
            var tabs =
                a.Ancestors(XNames.W.p)
                 .First()
                 .GetOrCreateElementInWmlOrder(XNames.W.pPr, XNames.W.CT_P)
                 .GetOrCreateElementInWmlOrder(XNames.W.tabs, XNames.W.CT_PPr);

            tabs.Elements().Remove();

            tabs.Add(
                new XElement(
                    XNames.W.tab,
                    new XAttribute(XNames.W.val, "right"),
                    new XAttribute(XNames.W.leader, "dot"),
                    new XAttribute(XNames.W.pos, pos)
                )
            );
        }

        /// <summary>
        /// This returns the nearest enclosing w:p; First throws if there is none.
        /// </summary>
        private static XElement GetParagraph(XElement a) {
            return a.Ancestors(XNames.W.p).First();
        }

        private static IEnumerable<XElement> GetRelevantTextElements(
            XElement paragraph)
        {
            // The predicate accepts the paragraph itself and any element that is not a w:p.
            return paragraph
                  .Descendants(
                       XNames.W.t,
                       e => e.Name != XNames.W.p ||
                            e == paragraph
                   );
        }
    }
}
