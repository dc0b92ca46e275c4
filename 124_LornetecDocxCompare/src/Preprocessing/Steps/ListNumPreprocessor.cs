using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Lornetec.Docx.Format;
using Lornetec.Docx.Format.Numbering;
using Lornetec.Docx.Format.Styles;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.Preprocessing.Steps;

/// <summary>
/// Pre-processes all ListNum fields by replacing the parts of a paragraph after
/// the first ListNum field with new paragraphs that each contain a ListNum
/// field.
/// This is necessary because there are paragraphs which contain multiple
/// ListNum fields. In that case Microsoft Word only renumbers the first one
/// and the renumbering is applied to all other ListNum fields in the Paragraph.
/// Microsoft Word also does not renumber the other list nums of the paragraph
/// when a new paragraph is inserted before this paragraph, which is weird
/// behavior.
/// Concerning Numbering, if a ListNum instruction had a parameter which was
/// not supported by the Microsoft numbering system, we try to create an
/// abstract numbering which is similar to the outline default numbering system
/// of Microsoft. For more detailed information, please take a look at the
/// documentation of ImplicitNumberingDefinitions.
/// </summary>
/// <see cref="ImplicitNumberingDefinitions"/>
internal class ListNumPreprocessor : IProcessingStep
{
    public void Preprocess(DocxDocument document)
    {
        // Fields are grouped by their nearest enclosing paragraph. Each group holds the fields of
        // that paragraph in document order, and the paragraph is rewritten once per group.
        var groupedListNums =
            GetAllListNums(document)
                .GroupBy(
                    t => t.Element.Ancestors(XNames.W.p).First()
                )
                .ToList();

        // No fields means no numbering definitions are built and the document stays untouched.
        if (groupedListNums.Count == 0)
        {
            return;
        }

        var implicitNumberingDefinitions = new ImplicitNumberingDefinitions(
            document
        );

        var abstractNumIdsCreated = false;
        foreach (var paragraphGroup in groupedListNums)
        {
            // The paragraphs are processed one at a time. Each step may depend on definitions that
            // earlier steps registered in implicitNumberingDefinitions, so they share one
            // instance.
            abstractNumIdsCreated |=
                ProcessParagraph(
                    paragraphGroup.Key,
                    paragraphGroup.ToList(),
                    implicitNumberingDefinitions,
                    document
                );
        }

        // Insert all newly created abstract definitions at once.
        if (abstractNumIdsCreated)
        {
            implicitNumberingDefinitions.AddToNumberingPart(document);
        }
    }

    private static IEnumerable<ListNum> GetAllListNums(
        DocxDocument document
    )
    {
        return document
            .ContentParts
            .SelectMany(part => (part.XRoot
                ?.Descendants(DR.complexField)) ?? Enumerable.Empty<XElement>()
            )
            .Where(field => IsListNum(field))
            .Select(field => new { field, rawInstr = ComplexFieldTransformer.GetInstructionText(field) })
            .Select(x => new { x.field, inst = ListNumInstruction.Parse(x.rawInstr) })
            .Select(x => new ListNum(x.inst, x.field));
    }

    private static bool IsListNum(XElement field)
    {
        if (field.Name != DR.complexField)
        {
            return false;
        }

        string instr = ComplexFieldTransformer.GetInstructionText(field);
        // The name must be followed by whitespace or end the instruction. This matches "LISTNUM 2"
        // but rejects a longer field name that merely begins with LISTNUM, such as "LISTNUMX".
        return instr.StartsWith("LISTNUM", StringComparison.OrdinalIgnoreCase)
            && (instr.Length == 7 || char.IsWhiteSpace(instr[7]));
    }

    /// Process (all ListNum fields within) a single paragraph.
    private static bool ProcessParagraph(
        XElement paragraph,
        List<ListNum> listNums,
        ImplicitNumberingDefinitions implicitNumberingDefinitions,
        DocxDocument document
    )
    {
        bool abstractNumIdCreated = false;

        // Holds all conversions of ListNums to Num, so we can replace the
        // old text with a new paragraph containing a Num.
        var conversions = new List<Conversion>();

        // The previous field's numId acts as a fallback, so later fields in the same paragraph
        // without an argument continue the same list.
        string? prevId = null;
        foreach (var listNum in listNums)
        {
            // Get the (abstract-)numId: if the fields defines it explicitly
            // use that; otherwise, use (and possibly create) an abstract
            // numbering definition tailored to the ListNum instruction
            string numId = GetNumId(
                listNum,
                paragraph,
                implicitNumberingDefinitions,
                document,
                prevId
            );

            // This records whether any implicit definition was used, so AddToNumberingPart only
            // runs when something needs to be written.
            abstractNumIdCreated |= implicitNumberingDefinitions.IsImplicitNumId(numId);

            var numberPr =
                NumPr.From(
                    numId,
                    // The level is one less than specified in the ListNum field
                    // because the ListNum level has the range 1...9, whereas
                    // the Num level has the range 0...8
                    listNum.Instructions.Level is { } level ?
                        (level - 1).ToString(CultureInfo.CurrentCulture):
                        null
                );

            conversions.Add(new Conversion(listNum, numberPr));

            prevId = numId;
        }

        // Remapping must happen before splitting, because UpdateParagraph copies each conversion's
        // NumPr into the paragraph that follows its field.
        conversions = RemapConversions(conversions, paragraph, document).ToList();

        // Replace the old paragraph with the set of finished / replaced new
        // paragraphs.
        var newParagraphs =
            UpdateParagraph(paragraph, conversions, document)
                .ToList();

        // The original paragraph is removed from the tree here. Fields found inside it were
        // already collected, so the lazy query is not enumerated again.
        paragraph.ReplaceWith(newParagraphs);

        return abstractNumIdCreated;
    }

    /// Evaluate the numid for the ListNum, either from the field parameters have a
    /// numid defined, or creating one implicitly
    private static string GetNumId(
        ListNum listNum,
        XElement paragraph,
        ImplicitNumberingDefinitions implicitNumberingDefinitions,
        DocxDocument document,
        string? prevId
    )
    {
        // The three keywords select the built-in implicit definitions. Any other argument,
        // including null, is treated as the name of an abstract numbering in the document.
        var implicitId = listNum.Instructions.Arg switch
        {
            "NumberValue" => implicitNumberingDefinitions.NumberValueNumId,
            "OutlineDefault" => implicitNumberingDefinitions.OutlineDefaultNumId,
            "LegalDefault" => implicitNumberingDefinitions.LegalDefaultNumId,
            var abstractNumberingName => GetNumIdForAbstractNumId(
                abstractNumberingName,
                document,
                implicitNumberingDefinitions
            ),
        };

        // If we can't figure out the numbering directly from the field
        // itself, look further up at the paragraph containing the field or
        // the paragraphs preceding it
        var anum_id = implicitId ?? prevId
            ?? GetNumPrFromExplicitStyle(paragraph, document)?.NumId;

        return anum_id
            ?? implicitNumberingDefinitions.NumberValueNumId;
    }

    /// <summary>
    /// Retrieves the NumberId for a given Abstract NumberId from a given
    /// document if existing.
    /// </summary>
    private static string? GetNumIdForAbstractNumId(
        string? abstractNumberingName,
        DocxDocument document,
        ImplicitNumberingDefinitions implicitNumberingDefinitions
    )
    {
        // A missing or empty name means no named abstract numbering, so the caller falls back to
        // other sources.
        if (abstractNumberingName.IsNullOrEmpty())
        {
            return null;
        }

        var abstractNum =
            document
                .MainDocxPart
                .AbstractNumberingDefinitions
                .Values
                .FirstOrDefault(a => a.AbstractName == abstractNumberingName)
                ?.AbstractNumId;
        // The first abstract numbering whose name matches is used. If none matches, null is
        // returned and the fallback chain in GetNumId takes over.
        return abstractNum is null
            ? null
            : implicitNumberingDefinitions.GetNextNumIdForAbstractNumId(abstractNum);
    }

    /// <summary>
    /// Makes sure each conversion has a numbering assigned with respect to the
    /// previous conversion.
    /// </summary>
    private static IEnumerable<Conversion> RemapConversions(
        List<Conversion> conversions,
        XElement paragraph,
        DocxDocument document
    )
    {
        foreach (var (conversion, index) in conversions.Select((x, y) => (x, y)))
        {
            // The first field has no predecessor to inherit from and passes through unchanged.
            if (index == 0)
            {
                yield return conversion;
                continue;
            }

            var prev = conversions[index - 1];

            // Only direct siblings between the two fields are inspected. If the preceding field's
            // element is no longer a sibling of this one, the walk runs to the end of the parent
            // and may find text that lies after this field.
            var hasTextInBetween = prev.ListNum.Element
                .ElementsAfterSelf()
                .TakeWhile(e => e != conversion.ListNum.Element)
                .Any(t => !t.Value.Trim().IsNullOrEmpty());

            yield return hasTextInBetween
                ? conversion
                : conversion with { NumPr = conversion.NumPr ?? prev.NumPr };
        }
    }

    /// <summary>
    /// Creates a new set of paragraphs based on a paginal paragraph with
    /// embedded list nums (one paragraph per list num)
    /// </summary>
    private static IEnumerable<XElement> UpdateParagraph(
        XElement paragraph,
        List<Conversion> conversions,
        DocxDocument document
    )
    {
        // When the paragraph has no pPr, an empty one is used, so every new paragraph still gets a
        // properties element.
        var paragraphProperties = paragraph.Element(XNames.W.pPr) ?? new XElement(XNames.W.pPr);

        var otherProperties =
            paragraph
                .Elements()
                .Where(e => e.Name != XNames.W.pPr)
                .ToList();

        // The numbering in effect from direct formatting or style applies to the text before the
        // first field.
        var paragraphNumPr =
            GetEffectiveNumPr(paragraph, document);

        var restOfParagraph = new List<XElement>();
        foreach (var el in otherProperties)
        {
            // Fields are matched by element identity. Only top-level children of the paragraph can
            // start a split; fields nested deeper stay inside their run content.
            var conversion = conversions.FirstOrDefault(c => c.ListNum.Element == el);

            if (conversion is null)
            {
                restOfParagraph.Add(el);
            }
            else
            {
                // A new paragraph is emitted before this field only if there is something to close
                // off: pending content, or numbering in effect. So a field at the very start of a
                // paragraph without numbering does not produce an empty leading paragraph.
                if (paragraphNumPr is not null || restOfParagraph.Any())
                {
                    var restOfParagraphParagraphProperties =
                        paragraphProperties.Clone();

                    if (paragraphNumPr is not null)
                    {
                        restOfParagraphParagraphProperties.InsertOrReplaceInWmlOrder(
                            paragraphNumPr.ToXElement(),
                            XNames.W.CT_PPr
                        );

                        // We need to add an indentation to the paragraph.
                        // Word uses indentation to know the required space
                        // for the numbering, otherwise, there is a high risk
                        // that the numbering is not displayed.
                        AddDefaultIndentationIfNecessary(
                            restOfParagraphParagraphProperties,
                            document
                        );
                    }

                    // Remove any vanish/specVanish on the paragraph mark.
                    restOfParagraphParagraphProperties.Element(XNames.W.rPr)?.Element(XNames.W.vanish)?.Remove();
                    // The new paragraph's mark must be visible. A hidden mark would merge it with
                    // the next paragraph on display and undo the split.
                    restOfParagraphParagraphProperties.Element(XNames.W.rPr)?.Element(XNames.W.specVanish)?.Remove();

                    var restOfParagraphParagraph = new XElement(
                        XNames.W.p,
                        restOfParagraphParagraphProperties
                    );
                    restOfParagraphParagraph.Add(restOfParagraph);

                    yield return restOfParagraphParagraph;
                }

                restOfParagraph.Clear();
                // From here on the field's own numbering applies to the following paragraph,
                // replacing the original paragraph's numbering for every paragraph after the first
                // split.
                paragraphNumPr = conversion.NumPr;
            }
        }

        // Add the last paragraph.
        {
            // The remaining content after the last field always becomes a paragraph, even when it
            // is empty, so the field's numbering still shows.
            var lastParagraphProperties = paragraphProperties.Clone();

            if (paragraphNumPr is not null)
            {
                lastParagraphProperties.InsertOrReplaceInWmlOrder(
                    paragraphNumPr.ToXElement(),
                    XNames.W.CT_PPr
                );
                AddDefaultIndentationIfNecessary(lastParagraphProperties, document);
            }

            var lastParagraph = new XElement(XNames.W.p, lastParagraphProperties);

            lastParagraph.Add(restOfParagraph);

            yield return lastParagraph;
        }
    }

    private static void AddDefaultIndentationIfNecessary(
        XElement paragraphProperties,
        DocxDocument document
    )
    {
        // Do not apply any indentation if indendation is explicitly specified
        // in the given paragraph properties.
        if (paragraphProperties.Element(XNames.W.ind) is not null) return;

        // Only the paragraph's own style is consulted for indentation, not the numbering
        // definition's levels.
        var style = paragraphProperties.Element(XNames.W.pStyle)
            ?.Attribute(XNames.W.val)?.Value;

        // Use the indentation used by the style of this paragraph if
        // available. Use a zero indentation otherwise.
        var indentation =
            (
                style is null
                    ? ParagraphProperties.Empty
                    : document.MainDocxPart.EffectiveStyleDefinitionsCache
                        .GetEffectiveParagraphPropertiesForStyle(style)
            )
            .GetValueOrDefault<Indent>()
            ?.ToXElement() ?? new XElement(
                XNames.W.ind,
                    new XAttribute(
                        XNames.W.left,
                        "0"
                    ),
                    new XAttribute(
                        XNames.W.hanging,
                        "0"
                    )
            );

        paragraphProperties.InsertInWmlOrder(indentation, XNames.W.CT_PPr);
    }

    /// Get the NumPr of the effective paragraph properties of the given paragraph.
    private static NumPr? GetEffectiveNumPr(
        XElement paragraph,
        DocxDocument document
    )
    {
        return document
            .MainDocxPart
            .EffectiveStyleDefinitionsCache.GetEffectiveParagraphProperties(paragraph)
            .GetValueOrDefault<NumPr>();
    }

    /// Get the NumPr from the given paragraph, or, if it has none, from the
    /// nearest preceding paragraph which has one.
    private static NumPr? GetNumPrFromExplicitStyle(
        XElement paragraph,
        DocxDocument document
    )
    {
        var NumPr = GetEffectiveNumPr(paragraph, document);

        if (NumPr is not null) return NumPr;

        // This might be a paragraph of a list which does not define a numbering
        // id in its paragraph properties, but a preceding paragraph does.
        foreach (var ancestor in paragraph.DfsWalkBeforeSelf().Where(e => e.Name == XNames.W.p))
        {
            NumPr = GetEffectiveNumPr(ancestor, document);

            if (NumPr is not null) return NumPr;
        }

        return null;
    }

    /// <summary>
    /// No work is needed after comparison.
    /// </summary>
    public void Postprocess(DocxDocument document)
    {
    }

    private record ListNum(ListNumInstruction Instructions, XElement Element);

    private record Conversion(ListNum ListNum, NumPr? NumPr);
}
