/*
 * Computes list numbering text for the paragraphs and inline numbering elements of a docx part,
 * and the marks shown for footnote and endnote references. GetNumberingEvents walks paragraphs in
 * document order and resolves each one's numId and level, from direct properties or from the
 * paragraph style chain. It then asks a NumberingGenerator, held in a dictionary for the whole
 * walk, to advance and format the number, and the generators are reset after a paragraph that ends
 * a section. The note mark methods group paragraphs with GetParagraphsBySection and apply each
 * section's note settings to a default mark generator. All results are lazy iterators, so counters
 * advance only as the caller enumerates.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Format.Ids;
using Lornetec.Docx.Format.Numbering.Ordinals;
using Lornetec.Docx.Format.Styles;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Format.Numbering
{
    public static class NumberingUtils
    {
        /// <summary>
        /// Drops the events for inline numbering elements and keeps only the paragraph-level ones,
        /// in the same order and with the same counter state as GetNumberingEvents.
        /// </summary>
        public static IEnumerable<(IReadOnlyXElement Element, NumberingInstance NumberingInstance)> GetNumberingsForParagraphs(
            IReadOnlyDocxPart part,
            IReadOnlyDocxDocument document)
        {
            return GetNumberingEvents(part, document)
                .Where(e => !e.IsInline)
                .Select(e => (e.Element, e.Numbering));
        }

        public static IEnumerable<NumberingEvent> GetNumberingEvents(
            IReadOnlyDocxPart part,
            IReadOnlyDocxDocument document)
        {
            // One generator is kept per numbering sequence (the nsid, or the abstract numbering id
            // when there is none). Each generator keeps the counters for the levels of its sequence.
            var generators = new Dictionary<string, NumberingGenerator>();

            // Descendants also reaches nested paragraphs, such as those in table cells, so they
            // share the generators and are counted in document order.
            foreach (var element in part.XRoot!.Descendants(XNames.W.p))
            {
                IReadOnlyXElement? properties = element.Element(XNames.W.pPr);
                bool skip = false;

                if (properties != null)
                {
                    // When this returns true, ilvl is always set, because TryGetNumbering defaults
                    // a missing style level to "0". That makes the null-forgiving ilvl below hold.
                    if (TryGetNumbering(ParagraphProperties.From(properties), document, out var numId, out var ilvl))
                    {
                        var numberingEvent = CalcNumberingForParagraph(generators, numId, ilvl!, document);
                        if (numberingEvent != null)
                        {
                            yield return new NumberingEvent(element, numberingEvent, false);
                        }
                        else
                        {
                            // The numId was already checked, so null here means the level was
                            // missing. A paragraph like this does not trigger the section-break
                            // reset below.
                            skip = true;
                        }
                    }
                }

                // The predicate rejects every w:p except this paragraph. Nested paragraphs are
                // handled by the outer loop on their own.
                foreach (var inline in element.Descendants(DR.inlineNumbering, el => el.Name != XNames.W.p || el == element))
                {
                    var numPr = inline.Element(XNames.W.numPr);
                    if (numPr == null)
                    {
                        continue;
                    }

                    var numberingProps = new Styles.NumPr(numPr);

                    // Unlike paragraphs, inline elements take numId and ilvl only from their own
                    // numPr, with no style fallback and no default level.
                    var ilvl = numberingProps.ILvl?.AsStringInteger();
                    var numId = numberingProps.NumId;

                    if (numId == null
                        || ilvl == null
                        || !IsNumberingValid(numId, ilvl, document))
                    {
                        continue; // no numbering
                    }

                    var numberingEvent = CalcNumberingForParagraph(generators, numId, ilvl, document);
                    if (numberingEvent == null)
                    {
                        continue; // no numbering
                    }

                    yield return new NumberingEvent(
                        inline,
                        numberingEvent,
                        true);
                }

                // The reset runs after this paragraph's own numbering and inline numbering are
                // emitted, so the paragraph ending a section still counts in that section. The
                // properties check also guards the null-forgiving pPr access in
                // IsLastParagraphInSection.
                if (properties != null && !skip && IsLastParagraphInSection(element))
                {
                    ResetGeneratorsAfterSectionBreak(generators);
                }
            }
        }

        /// <returns>Returns <see langword="null"/> if numbering not found</returns>
        private static NumberingInstance? CalcNumberingForParagraph(
            Dictionary<string, NumberingGenerator> generators,
            string? numId,
            StringInteger ilvl,
            IReadOnlyDocxDocument document)
        {
            if (!document.MainDocxPart.NumberingDefinitions.TryGetValue(numId!, out var numberingDefinition))
            {
                return null;
            }

            string abstractNumId = numberingDefinition.AbstractNumId;
            var abstractNumbering = document.MainDocxPart.AbstractNumberingDefinitions[abstractNumId];
            // Definitions that share an nsid share one generator and continue one sequence. For
            // example, abstract ids "3" and "7" both with nsid "ABC" use one set of counters.
            string generatorKey = abstractNumbering.Nsid ?? abstractNumId;

            if (!generators.TryGetValue(generatorKey, out var generator))
            {
                generators[generatorKey] = generator = new NumberingGenerator(abstractNumbering);
            }

            // With no effective level, the generator is still told about the level through Skip,
            // and the caller gets null.
            var level = numberingDefinition.EffectiveNumberingLevel(ilvl.AsInt());
            if (level == null)
            {
                generator.Skip(ilvl.AsInt(), numberingDefinition);
                return null; // no level found, dont show numbering
            }

            // CalcLevelText advances the counter before GetPath runs, so the path reflects this
            // paragraph's new counter values.
            var numberingValue = CalcLevelText(generator, level, numberingDefinition);
            var numberingPath = generator.GetPath(level);

            var numPr = Styles.NumPr.From(numId!, ilvl);

            return new NumberingInstance(
                numberingValue,
                numberingDefinition.AbstractNumId,
                numberingPath.ToArray().ArrayToString(),
                numPr);
        }

        private static string CalcLevelText(
            NumberingGenerator generator,
            EffectiveNumberingLevel effectiveLevel,
            NumberingDefinition definition)
        {
            // A level without a valid format returns "" without advancing, so it uses up no
            // number, but the caller still gets a NumberingInstance.
            if (!NumberingGenerator.HasValidFormat(effectiveLevel))
            {
                return "";
            }

            generator.MoveNext(effectiveLevel, definition);

            string numberingValue = generator.Current(effectiveLevel, definition);
            return numberingValue;
        }

        /// <summary>
        /// Direct numPr is used alone when it gives both numId and ilvl. Otherwise any value it
        /// gives is kept, and the missing one is filled from the nearest style in the basedOn
        /// chain. For example, a direct numId "5" with Heading2 based on Heading1, where only
        /// Heading1 gives ilvl 1, yields ("5", 1). The out values may be set even when the result
        /// is false.
        /// </summary>
        public static bool TryGetNumbering(
            ParagraphProperties properties,
            IReadOnlyDocxDocument document,
            out string? numId,
            out StringInteger? ilvl)
        {
            numId = null;
            ilvl = null;

            if (properties.TryGet(out NumPr? paraNumbering))
            {
                numId = paraNumbering.NumId;
                ilvl = paraNumbering.ILvl?.AsStringInteger();

                if (numId != null && ilvl != null)
                {
                    // Returning here means a direct numId of "0" with a level turns off numbering
                    // the style would supply.
                    return IsNumberingValid(numId, ilvl, document);
                }
            }

            if (!properties.TryGet(out PStyle? pStyle))
            {
                return false;
            }

            var mainDocxPart = document.MainDocxPart;
            StyleDefinitions stylesPartDefinitions = mainDocxPart.StylesPartDefinitions;

            if (!stylesPartDefinitions.TryGetDefinition(pStyle.StyleId, out var styleDef))
            {
                return false;
            }

            // If this point is reached, then numbering information is
            // supplied by styles instead.

            var hierarchy = AncestorsAndSelf(styleDef, stylesPartDefinitions);

            // The hierarchy starts with the paragraph's own style, so the nearest style that gives
            // a value wins.
            numId ??= hierarchy
                .Select(styleDef => styleDef.ParagraphProperties?.GetValueOrDefault<NumPr>()?.NumId)
                .WhereNotNull()
                .FirstOrDefault();

            ilvl ??= (hierarchy
                .Select(styleDef => styleDef.ParagraphProperties?.GetValueOrDefault<NumPr>()?.ILvl)
                .WhereNotNull()
                .FirstOrDefault() ?? "0");

            return IsNumberingValid(numId, ilvl, document);
        }

        /// <summary>
        /// Yields the style first and then each basedOn parent. It stops when a style has no
        /// basedOn or names an id not found in the definitions.
        /// </summary>
        private static IEnumerable<StyleDefinition> AncestorsAndSelf(
            StyleDefinition styleDefinition, StyleDefinitions definitions)
        {
            var parent = styleDefinition;

            while (parent != null)
            {
                yield return parent;

                if (!parent.TryGet(out BasedOn? basedOn))
                {
                    break;
                }

                string styleId = basedOn.Attribute(XNames.W.val)!.Value;
                parent = definitions.GetValueOrDefault(styleId, null);
            }
        }

        /// <summary>
        /// The level argument is ignored. Validity depends only on numId being non-null, not "0"
        /// and present in the numbering definitions.
        /// </summary>
        private static bool IsNumberingValid(string? numId, StringInteger? _, IReadOnlyDocxDocument document)
        {
            if (numId == null || numId == "0")
            {
                // 0 is a special case that indicates paragraphs that have had their numbering deleted.
                return false;
            }

            return document.MainDocxPart.NumberingDefinitions.ContainsKey(numId);
        }

        /// <summary>
        /// Every generator seen so far is reset, not only those used in the ending section.
        /// </summary>
        private static void ResetGeneratorsAfterSectionBreak(
            IDictionary<string, NumberingGenerator> generators)
        {
            foreach (var generator in generators.Values)
            {
                generator.ResetAfterSectionBreak();
            }
        }

        /// <summary>
        /// Provides footnote marks in the same way as in Word — including subdocuments, where
        /// numbering will restart if the footnote settings element is present.
        /// </summary>
        public static IEnumerable<(XElement Footnote, string FootnoteMark)> GetFootnoteMarks(DocxDocument document)
        {
            // One counter runs across the whole document. StartSection is called for each section,
            // and each section gets its own mark generator built from its footnotePr.
            var mainDocument = document.MainDocxPart;
            var counter = new FootnoteCounter();
            var defaultGenerator = FootnoteMarkGenerator.Default();

            foreach (var (parent, paragraphs) in GetParagraphsBySection(mainDocument))
            {
                var generator = defaultGenerator.With(parent?.Element(XNames.W.footnotePr));
                counter.StartSection();

                foreach (var element in paragraphs.SelectMany(p => p.Descendants(XNames.W.footnoteReference)))
                {
                    var footnoteId = FootnoteId.From(element);
                    // A reference whose footnote id is not found yields no mark and does not
                    // advance the counter.
                    if (!mainDocument.TryGetFootnoteById(footnoteId, out var footnote))
                    {
                        continue;
                    }

                    // A custom mark (custMark attribute) is used instead of the counter value.
                    var customMark = element.Attribute(DR.numberingValue);

                    if (customMark != null)
                    {
                        yield return (element, customMark.Value);
                    }
                    else
                    {
                        yield return (element, generator.At(counter));
                    }

                    // The counter advances for numbered references, and for custom-marked references
                    // whose footnote holds its own reference mark.
                    if (customMark == null || footnote.Descendants(XNames.W.footnoteRef).Any())
                    {
                        // Example: references A numbered, B with custom mark "*" whose footnote
                        // has no footnoteRef, then C numbered. A and C get consecutive counter
                        // values and B yields "*".
                        counter.MoveNext();
                    }
                }
            }
        }

        /// <summary>
        /// Provides endnote marks in the same way as in Word — including subdocuments, where numbering will
        /// restart if the endnote settings element is present.
        /// Very similar to <see cref="GetFootnoteMarks(DocxDocument)"/>.
        /// </summary>
        public static IEnumerable<(XElement Endnote, string EndnoteMark)> GetEndnoteMarks(DocxDocument document)
        {
            var mainDocument = document.MainDocxPart;
            var counter = new FootnoteCounter();
            // Endnotes default to lower Roman marks, while footnotes use the plain default.
            var defaultGenerator = FootnoteMarkGenerator.Default(OrdinalFormat.LowerRoman);

            foreach (var (parent, paragraphs) in GetParagraphsBySection(mainDocument))
            {
                var generator = defaultGenerator.With(parent?.Element(XNames.W.endnotePr));
                counter.StartSection();

                foreach (var element in paragraphs.SelectMany(p => p.Descendants(XNames.W.endnoteReference)))
                {
                    var endnoteId = EndnoteId.From(element);
                    if (!mainDocument.TryGetEndnoteById(endnoteId, out var endnote))
                    {
                        continue;
                    }

                    // A custom mark (custMark attribute) is used instead of the counter value.
                    var customMark = element.Attribute(DR.numberingValue);

                    // This is the same choice as for footnotes: a custom mark if present, else the
                    // formatted counter.
                    yield return (element, customMark?.Value ?? generator.At(counter));

                    // The counter advances for numbered references, and for custom-marked references
                    // whose endnote holds its own reference mark.
                    if (customMark == null || endnote.Descendants(XNames.W.endnoteRef).Any())
                    {
                        counter.MoveNext();
                    }
                }
            }
        }

        private static bool IsLastParagraphInSection(IReadOnlyXElement paragraph)
        {
            // The pPr is assumed to exist, and the caller checks it first. A sectPr inside pPr
            // marks the paragraph as the last of its section.
            return paragraph.Element(XNames.W.pPr)!.Element(XNames.W.sectPr) != null;
        }

        /// <summary>
        /// A paragraph holding a sectPr closes its section and belongs to it. Paragraphs after the
        /// last such one form a final group paired with the body's sectPr, or with null if there is
        /// none. Example: p1, p2 (sectPr A), p3 gives (A, [p1, p2]) and (body sectPr, [p3]).
        /// </summary>
        public static IEnumerable<(XElement Section, List<XElement> Paragraphs)> GetParagraphsBySection(DocxPart part)
        {
            var paragraphs = new List<XElement>();
            foreach (var p in part.XRoot!.Descendants(XNames.W.p))
            {
                paragraphs.Add(p);
                if (p.Element(XNames.W.pPr)?.Element(XNames.W.sectPr) is not { } section)
                {
                    continue; // this paragraph is not in a new section
                }
                // Start a new list instead of using Clear - the list already returned must stay intact.
                yield return (section, paragraphs);
                paragraphs = [];
            }
            // If the last paragraph closed a section, or the part has no paragraphs, no final body
            // section is produced.
            if (paragraphs.Count == 0)
            {
                yield break;
            }
            // Paragraphs have run out - send back the main document body section properties.
            yield return (part.XRoot!.Element(XNames.W.body)?.Element(XNames.W.sectPr)!, paragraphs);
        }
    }
}
