/*
 * Computes the list-number text for each numbered paragraph under a content root, walking
 * paragraphs lazily in document order. Each paragraph's effective paragraph properties give a num
 * id, which is resolved to a concrete numbering definition. Counters live in one
 * NumberingSequenceGenerator per abstract definition, so different num ids sharing an abstract
 * definition continue one sequence. Only paragraphs that get a level are yielded. Counter state
 * lasts for a single enumeration.
 */
using Lornetec.Docx.Model.Content;

namespace Lornetec.Docx.Model.Numbering;

internal static class NumberingGenerator
{
    public static IEnumerable<(Content.Paragraph paragraph, NumberingInstance? numbering)
        > GetNumberingsForParagraphs(DocxContentContainer root, DocxModel document)
    {
        // Keyed by the abstract definition's Nsid, or by its abstract id when Nsid is null.
        var localGenerators = new Dictionary<string, NumberingSequenceGenerator>();
        var stylesPart = document.MainDocumentPart.StylesPart;
        var numberingPart = document.MainDocumentPart.NumberingPart;

        foreach (var paragraph in root.Descendants<Content.Paragraph>())
        {
            if (Styles.EffectiveStyleBuilder.GetEffectiveParagraphProperties(paragraph, document)
                    .TryGet<Styles.Properties.NumPr>(out var numPr) && numPr.NumId != null)
            {
                // An unknown num id leaves the paragraph unnumbered and advances no counter.
                if (!numberingPart.NumberingDefinitions.TryGetValue(numPr.NumId, out var concreteNumberingDefinition))
                {
                    continue;
                }

                var abstractNumId = concreteNumberingDefinition.AbstractNumId;
                var numbering = concreteNumberingDefinition.AbstractNumberingDefinition;
                var abstractNumNsid = numbering.Nsid ?? abstractNumId.Id;
                if (!localGenerators.TryGetValue(abstractNumNsid, out var localGenerator))
                {
                    localGenerators[abstractNumNsid] =
                        localGenerator = new NumberingSequenceGenerator(numbering, numberingPart, stylesPart);
                }

                // A missing level index means the top level, 0.
                var ilvl = numPr.ILvl ?? 0;
                var concreteLevel =
                    concreteNumberingDefinition.GetEffectiveNumberingLevel(ilvl, numberingPart, stylesPart);
                // An empty level still goes to Skip, so the generator can account for it, but no
                // paragraph is yielded.
                if (concreteLevel.Level == NumberingLevel.Empty)
                {
                    localGenerator.Skip(ilvl, concreteNumberingDefinition);
                    continue;
                }

                var numberingValue = GetNumberingGeneratorFragment(localGenerator, concreteLevel, concreteNumberingDefinition);
                var runProperties = concreteLevel.Level.RunProperties;
                yield return (paragraph, new NumberingInstance(numberingValue, runProperties));
            }

            // A paragraph carrying section properties ends a section, so every counter is reset
            // after it is yielded.
            if (paragraph.SectionStyle != null)
            {
                Reset(localGenerators);
            }
        }

        yield break;

        static void Reset(IDictionary<string, NumberingSequenceGenerator> generators)
        {
            foreach (var generator in generators.Values)
            {
                generator.ResetAfterSectionBreak();
            }
        }
    }

    private static string GetNumberingGeneratorFragment(NumberingSequenceGenerator numberingSequenceGenerator,
        EffectiveNumberingLevel effectiveNumberingLevel, NumberingDefinition numberingDefinition)
    {
        // An unusable format gives empty text and does not advance the counter.
        if (!NumberingSequenceGenerator.HasValidFormat(effectiveNumberingLevel))
        {
            return string.Empty;
        }

        // MoveNext must come first so that Current returns the already advanced value.
        numberingSequenceGenerator.MoveNext(effectiveNumberingLevel, numberingDefinition);
        return numberingSequenceGenerator.Current(effectiveNumberingLevel, numberingDefinition);
    }
}
