/*
 * Builds FootnoteReference content in three forms: a plain reference from a w:footnoteReference
 * element with a null mark, a reference whose custom mark is the text element right after it in a
 * run, and a redline mark built from a given attribute and text elements. While walking a run for
 * custom marks, every other child is passed to the shared global parser.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using JetBrains.Annotations;
using Lornetec.Docx.Model.Content;
using Lornetec.Docx.Model.Content.Custom;
using Lornetec.Docx.Model.Ids;
using Lornetec.Docx.Model.Packaging;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Parsers
{
    public class FootnoteReferenceParser : IParser
    {
        [NotNull, ItemNotNull]
        public IEnumerable<IDocxContent> Parse(IReadOnlyXElement element, IModelPartContext part)
        {
            Assert.That(element.Name == XNames.W.footnoteReference, "element.Name == W.footnoteReference");
            var id = int.Parse(element.Attribute(XNames.W.id).AssertNotNull().Value, CultureInfo.InvariantCulture);
            // A plain reference carries no mark text, unlike the result of ParseCustomMark.
            yield return new FootnoteReference(FootnoteId.From(id), null);
        }

        #region Parsing custom footnote marks

        /// <summary>
        /// Walks the run's children with one element of lookahead: run properties are dropped, a
        /// custom-mark reference consumes at most one following w:t or w:delText as its mark, and
        /// anything else goes to the global parser. For children [rPr, footnoteReference id=3 with
        /// customMarkFollows, t "*", t "x"] it yields reference 3 with mark "*", then the global
        /// parser's output for t "x".
        /// </summary>
        [NotNull]
        internal static IEnumerable<IDocxContent> ParseRunWithCustomMark(
            IReadOnlyXElement run,
            IModelPartContext part,
            IParser globalParser)
        {
            using (var elements = run.Elements().GetEnumerator())
            {
                // A manual enumerator is needed because the custom-mark branch advances past the
                // reference and may also consume the next element.
                var hasCurrent = elements.MoveNext();
                while (hasCurrent)
                {
                    var r = elements.Current;
                    if (r.Name == XNames.W.rPr)
                    {
                        hasCurrent = elements.MoveNext();
                        continue;
                    }

                    if (IsCustomConfigurationFootnoteReference(r))
                    {
                        // the text directly following the reference is its custom mark
                        var markElements = new List<IReadOnlyXElement>();
                        hasCurrent = elements.MoveNext();
                        if (hasCurrent &&
                            (elements.Current.Name == XNames.W.t || elements.Current.Name == XNames.W.delText))
                        {
                            markElements.Add(elements.Current);
                            hasCurrent = elements.MoveNext();
                        }

                        yield return ParseCustomMark(r, markElements);
                        // Skips the MoveNext at the loop end, since the lookahead already left the
                        // enumerator on the next unprocessed element; if that element was not
                        // text, the next pass handles it normally.
                        continue;
                    }

                    // continue the default processing
                    foreach (var content in globalParser.Parse(r, part))
                        yield return content;

                    hasCurrent = elements.MoveNext();
                }
            }
        }

        /// <summary>
        /// Process the given W.footnoteReference element and the given custom text as a custom footnote mark.
        /// </summary>
        private static FootnoteReference ParseCustomMark(IReadOnlyXElement element, IEnumerable<IReadOnlyXElement> markElements)
        {
            Assert.That(element.Name == XNames.W.footnoteReference, "element.Name == W.footnoteReference");

            var idAttribute = element.Attribute(XNames.W.id).AssertNotNull().Value;
            var id = idAttribute.ToInt();
            var mark = markElements.Select(elt => elt.Value).StringConcat();

            return new FootnoteReference(FootnoteId.From(id), mark);
        }

        /// <summary>
        /// Returns <c>true</c> if the given run element represents a custom footnote mark.
        /// </summary>
        private static bool IsCustomConfigurationFootnoteReference(IReadOnlyXElement run)
        {
            // Only a customMarkFollows value that converts to true counts; anything else leaves
            // the reference to the global parser.
            return run.Name == XNames.W.footnoteReference &&
                Conversions.StOnOffToBool(run.Attribute(XNames.W.customMarkFollows)) == true;
        }

        #endregion

        #region Parsing redlined footnote marks

        [NotNull, ItemNotNull]
        public static IEnumerable<IDocxContent> ParseRunWithRedlineFootnoteMark([NotNull] IReadOnlyXAttribute markAttribute, [NotNull] IEnumerable<IReadOnlyXElement> markElements)
        {
            // The id comes from the given attribute rather than a w:id lookup, and the mark joins
            // the values of all mark elements in order.
            var idNum = markAttribute.Value.ToInt();
            var mark = markElements.Select(elt => elt.Value).StringConcat();
            yield return new RedlineFootnoteMark(FootnoteId.From(idNum), mark);
        }
        
        #endregion
    }
}
