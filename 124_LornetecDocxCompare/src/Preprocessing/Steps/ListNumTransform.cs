/*
 * Before comparison, every LISTNUM complex field in each content part is replaced by an inline
 * numbering element carrying a NumPr, the field's instruction text, its cached result text and its
 * run formatting. After comparison, Postprocess finds those elements again and rebuilds them by
 * change type: as complex fields, possibly wrapped in w:ins or w:moveTo; as deleted number text in
 * w:del or w:moveFrom; or by removing them. Implicit numbering definitions are written to the
 * numbering part only when some resolved num id belongs to them. ConfirmRetain reads paragraph
 * numbering-value attributes and strips some of them when a number is kept.
 */
using System.Globalization;
using Lornetec.Docx.Compare.Config;
using Lornetec.Docx.Compare.DiffElements;
using Lornetec.Docx.Format;
using Lornetec.Docx.Format.Styles;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.ExceptionHandling;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.Preprocessing.Steps;

/// <summary>
/// Transform LISTNUM fields into inline numbering elements before comparison, and turn those elements back into
/// complex fields (with revision markup where the number was inserted, deleted or moved) afterwards.
/// </summary>
internal partial class ListNumTransform : IProcessingStep
{
    /// <summary>
    /// Pairs the parsed instruction with the complex field element that will later be replaced in
    /// place.
    /// </summary>
    private record ListNum(ListNumInstruction Instructions, XElement Element);

    /// <summary>
    /// A field together with the NumPr built for it; conversions whose NumPr lacks a num id are
    /// dropped before any replacement.
    /// </summary>
    private record Conversion(ListNum ListNum, NumPr NumPr);

    private readonly DocxCompareConfig _docxCompareConfig;
    private readonly DocxCompareConfigHelper _docxCompareConfigHelper;

    public ListNumTransform(PreprocessingContext context)
    {
        _docxCompareConfig = context.DocxCompareConfig;
        _docxCompareConfigHelper = context.GetConfigHelper();
    }

    public void Preprocess(DocxDocument document)
    {
        // Group list items that belong to the same paragraph together, preserving document order.
        List<IGrouping<XElement, ListNum>> listNumsGroupedBySubParagraph =
            GetComplexFieldsRepresentingList(document)
                .GroupBy(f => f.Element.Ancestors(XNames.W.p).First())
                .ToList();

        // Returning here avoids constructing ImplicitNumberingDefinitions when the document has no
        // LISTNUM fields.
        if (listNumsGroupedBySubParagraph.Count == 0) return;

        var implicitNumberingDefinitions = new ImplicitNumberingDefinitions(document);

        // If any subparagraph uses an implicit numbering definition, we need to register these numbering
        // definitions at the end.
        var needToRegisterImplicitNumberingDefinitions = false;

        foreach (IGrouping<XElement, ListNum> group in listNumsGroupedBySubParagraph)
        {
            // The non-short-circuiting |= still converts every later group once the flag is
            // already true.
            needToRegisterImplicitNumberingDefinitions |=
                ConvertAllLineNumbersInSubParagraph(group.Key, group.ToList(), implicitNumberingDefinitions, document);
        }

        if (needToRegisterImplicitNumberingDefinitions)
        {
            implicitNumberingDefinitions.AddToNumberingPart(document);
        }
    }

    /// <summary>
    /// The query is lazy and is enumerated once by ToList in Preprocess before any field is
    /// replaced, so replacements don't disturb the walk; parts without a root contribute nothing.
    /// </summary>
    private static IEnumerable<ListNum> GetComplexFieldsRepresentingList(DocxDocument doc) =>
        doc.ContentParts
            .SelectMany(p => p.XRoot?.Descendants(DR.complexField) ?? [])
            .Where(IsListNumField)
            .Select(f => new
            {
                Element = f,
                RawInstr = ComplexFieldTransformer.GetInstructionText(f)
            })
            .Select(f => new { field = f, inst = ListNumInstruction.Parse(f.RawInstr) })
            .Select(f => new ListNum(f.inst, f.field.Element));

    /// <summary>
    /// The match is case-insensitive and needs whitespace or end of text after the keyword:
    /// "LISTNUM" and "listnum \l 2" match, "LISTNUMBER" does not because its eighth character is
    /// 'B'.
    /// </summary>
    private static bool IsListNumField(XElement field)
    {
        if (field.Name != DR.complexField)
        {
            return false;
        }

        string instrText = ComplexFieldTransformer.GetInstructionText(field);

        return instrText.StartsWith("LISTNUM", StringComparison.OrdinalIgnoreCase) &&
               (instrText.Length == 7 || char.IsWhiteSpace(instrText[7]));
    }

    /// <summary>
    /// Returns true if any field in the paragraph resolved to an implicit num id, telling
    /// Preprocess to register those definitions.
    /// </summary>
    private static bool ConvertAllLineNumbersInSubParagraph(
        XElement paragraph,
        List<ListNum> listItems,
        ImplicitNumberingDefinitions implicitNumberingDefinitions,
        DocxDocument document)
    {
        var needToRegisterImplicitNumberingDefinitions = false;

        // Process each field -- resolve its num id and build the NumPr that the inline marker carries.
        var converted = new List<Conversion>();
        // Carries the previous field's num id so a field with no usable argument continues the
        // same list as its predecessor in this paragraph.
        string? prevId = null;

        foreach (ListNum listNum in listItems)
        {
            // Get the name of the identifier target
            string numId = GetNumIdFromInstructions(listNum, paragraph, implicitNumberingDefinitions,
                document, prevId);

            // Check whether we've used a num id of an implicit numbering definition, in which case those
            // definitions have to be registered.
            needToRegisterImplicitNumberingDefinitions |= implicitNumberingDefinitions.IsImplicitNumId(numId);

            // Record the PrevNumId and define all of the halves of the custom NumPr tag
            NumPr numPr = NumPr.From(
                numId: numId,
                ilvl: (listNum.Instructions.Level - 1)?.ToString(CultureInfo.InvariantCulture)
            );

            // The level in the instruction is one-based while ilvl is zero-based, so level 2
            // becomes "1"; with no level the ilvl is left null.
            converted.Add(new Conversion(listNum, numPr));

            prevId = numId;
        }

        // Decide which conversions to apply and materialize the replacements, in original order.
        var toConvert = SelectConversionsToApply(converted, paragraph, document).ToList();

        // Each field element is swapped for its inline numbering element in the original tree
        // position.
        foreach (Conversion conversion in toConvert)
        {
            XElement marker = conversion.ListNum.Element;
            marker.ReplaceWith(HydrateMarker(marker, conversion.NumPr.ToXElement()));
        }

        return needToRegisterImplicitNumberingDefinitions;
    }

    /// <summary>
    /// Every field of the sub paragraph whose num id was resolved is converted (the caller converts
    /// all line numbers of the sub paragraph), in document order.
    /// </summary>
    private static IEnumerable<Conversion> SelectConversionsToApply(
        IReadOnlyList<Conversion> converted,
        XElement paragraph,
        DocxDocument document) =>
        converted.Where(conversion => conversion.NumPr.NumId is not null);

    /// <summary>
    /// The cached value concatenates every w:t under the field result, so runs "1" and ")" give
    /// "1)". Formatting comes from the first run of the result, else the first run of the
    /// instructions, else none, because XElement ignores null content.
    /// </summary>
    private static XElement HydrateMarker(XElement listNum, XElement numPr) => new XElement(
        DR.inlineNumbering,
        new XAttribute(DR.instr, ComplexFieldTransformer.GetInstructionText(listNum)),
        new XAttribute(DR.cachedValue,
            listNum.Element(DR.complexFieldContent)
                ?.Descendants(XNames.W.t)
                .Select(t => t.Value)
                .StringConcat() ?? ""),
        numPr,
        listNum.Element(DR.complexFieldContent)
            ?.Descendants(XNames.W.r)
            .FirstOrDefault()
            ?.Element(XNames.W.rPr)
            ?.Clone() ??                              // Inherit complex_field_content element's formatting
        listNum.Element(DR.complexFieldInstructions)
            ?.Descendants(XNames.W.r)
            .FirstOrDefault()
            ?.Element(XNames.W.rPr)
            ?.Clone()                                // Inherit complex_field_instructions element's formatting
    );

    /// <summary>
    /// Fallback order: the three keyword arguments map to implicit definitions; any other argument
    /// is looked up as an abstract numbering name. Then come the previous field's id, the
    /// paragraph's effective NumPr, and finally NumberValueNumId. A bare "LISTNUM" first in an
    /// unnumbered paragraph thus gets NumberValueNumId.
    /// </summary>
    private static string GetNumIdFromInstructions(ListNum listNum, XElement paragraph,
        ImplicitNumberingDefinitions implicitNumberingDefinitions,
        DocxDocument document,
        string? prevId)
    {
        return listNum.Instructions.Arg switch
        {
            "NumberValue" => implicitNumberingDefinitions.NumberValueNumId,
            "OutlineDefault" => implicitNumberingDefinitions.OutlineDefaultNumId,
            "LegalDefault" => implicitNumberingDefinitions.LegalDefaultNumId,
            _ => ResolveNumId(listNum.Instructions.Arg, document, implicitNumberingDefinitions)
        } ??
        prevId ??
        ResolveNumIdFromPPr(paragraph, document)?.NumId ??
        implicitNumberingDefinitions.NumberValueNumId;
    }

    /// <summary>
    /// Matches the first abstract definition whose name equals the argument exactly (ordinal,
    /// case-sensitive) and asks implicitNumberingDefinitions for a num id on it; an empty or
    /// unknown name yields null so the caller's fallbacks apply.
    /// </summary>
    private static string? ResolveNumId(string? abstractNumberingName, DocxDocument document,
        ImplicitNumberingDefinitions implicitNumberingDefinitions)
    {
        if (abstractNumberingName.IsNullOrEmpty())
        {
            return null;
        }

        string? abstractNumId = document.MainDocxPart.AbstractNumberingDefinitions.Values
            .FirstOrDefault(a => a.AbstractName == abstractNumberingName)?.AbstractNumId;

        return abstractNumId is not null
            ? implicitNumberingDefinitions.GetNextNumIdForAbstractNumId(abstractNumId)
            : null;
    }

    /// <summary>
    /// Uses effective paragraph properties, so numbering inherited from styles counts. If this
    /// paragraph has none, it checks the paragraphs yielded by DfsWalkBeforeSelf, returning the
    /// first NumPr found.
    /// </summary>
    private static NumPr? ResolveNumIdFromPPr(XElement paragraph, DocxDocument document)
    {
        NumPr? GetFromParagraph(XElement para)
        {
            EffectiveStyleDefinitionsCache styleCache =
                document.MainDocxPart.EffectiveStyleDefinitionsCache;

            return styleCache.GetEffectiveParagraphProperties(para).GetValueOrDefault<NumPr>();
        }

        if (GetFromParagraph(paragraph) is { } fromPara)
        {
            return fromPara;
        }

        foreach (XElement ancestor in paragraph.DfsWalkBeforeSelf().Where(e => e.Name == XNames.W.p))
        {
            if (GetFromParagraph(ancestor) is { } fromAncestor)
            {
                return fromAncestor;
            }
        }

        return null;
    }

    /// <summary>
    /// Every marker is a left/right/unsided inline numbering element annotated with a change type
    /// by the comparison.
    /// </summary>
    public void Postprocess(DocxDocument document)
    {
        EffectiveStyleDefinitionsCache styleCache = document.MainDocxPart.EffectiveStyleDefinitionsCache;

        foreach (DocxPart part in document.ContentParts)
        {
            // The markers are collected into a list first because the loop replaces or removes
            // them as it goes.
            List<XElement>? inlineMarkers = part.XRoot?.Descendants(DR.inlineNumbering).ToList();
            if (inlineMarkers is null) continue;

            for (var i = 0; i < inlineMarkers.Count; i++)
            {
                XElement marker = inlineMarkers[i];
                string? side = marker.AttributeValue(DR.side);
                ChangeType changeType = GetChangeType(marker);

                switch (changeType)
                {
                    case ChangeType.Match:
                        // A matched left marker is expected to be followed directly by its matched
                        // right twin, which ++i consumes so it is not processed again; without a
                        // partner the left marker is handled alone.
                        if (side == "left")
                        {
                            bool hasRightPartner = i + 1 < inlineMarkers.Count &&
                                                   inlineMarkers[i + 1].AttributeValue(DR.side) == "right" &&
                                                   GetChangeType(inlineMarkers[i + 1]) == ChangeType.Match;
                            Assert.That(hasRightPartner, "hasRightPartner");

                            HandleMoveMatch(marker, hasRightPartner ? inlineMarkers[++i] : marker);
                        }
                        else
                        {
                            // Unsided matched markers stand for both sides at once.
                            Assert.That(side != "right", "side is not \"right\"");

                            HandleMoveMatch(marker, marker);
                        }

                        break;

                    case ChangeType.Insert:
                    {
                        // If the paragraph's previous numbering value equals this number, the
                        // number already existed, so the field is rebuilt without an insertion
                        // mark.
                        bool preStep = ConfirmRetain(marker, styleCache, wasPresent: true);

                        marker.ReplaceWith(
                            BuildComplexField(
                                marker,
                                revision: preStep ? null : XNames.W.ins));
                        break;
                    }

                    // Moved-in numbers become complex fields marked as move destinations.
                    case ChangeType.Paste:
                        marker.ReplaceWith(BuildComplexField(marker, revision: XNames.W.moveTo));
                        break;

                    case ChangeType.Delete:
                        // A deleted marker whose number still matches the paragraph's current
                        // value is removed silently; otherwise it becomes deleted text, or
                        // disappears if it has no text.
                        if (ConfirmRetain(marker, styleCache, wasPresent: false))
                        {
                            marker.Remove();
                        }
                        else
                        {
                            ReplaceOrRemove(
                                marker,
                                replacement: BuildExecLine(marker, revision: XNames.W.del));
                        }

                        break;

                    // Moved-out numbers leave only their text as move-source markup.
                    case ChangeType.Cut:
                        ReplaceOrRemove(
                            marker,
                            replacement: BuildExecLine(marker, revision: XNames.W.moveFrom));
                        break;

                    default:
                        throw new InvalidCaseException(changeType);
                }
            }
        }
    }

    /// <summary>
    /// Called with the left marker first and its right twin second, or the same element twice.
    /// Example: left "1.", right "2." with CompareBulletsAndNumbering on gives a deleted "1."
    /// followed by an inserted field showing "2."; equal numbers give a plain field.
    /// </summary>
    private void HandleMoveMatch(XElement insertMarker, XElement deleteMarker)
    {
        bool preStep = _docxCompareConfig.CompareBulletsAndNumbering &&
                       !ReferenceEquals(insertMarker, deleteMarker) &&
                       GetNumberText(insertMarker) != GetNumberText(deleteMarker);

        // Hollow out the marker if the number changes and we should render bullets and numbering.
        if (!ReferenceEquals(insertMarker, deleteMarker))
        {
            ReplaceOrRemove(insertMarker,
                preStep ? BuildExecLine(insertMarker, revision: XNames.W.del) : null
            );
        }

        deleteMarker.ReplaceWith(BuildComplexField(deleteMarker, preStep ? XNames.W.ins : null));
    }

    /// <summary>
    /// Set replacement to <c>null</c> to just remove the element.
    /// </summary>
    private static void ReplaceOrRemove(XElement marker, XElement? replacement)
    {
        if (replacement is null)
        {
            marker.Remove();
        }
        else
        {
            marker.ReplaceWith(replacement);
        }
    }

    /// <summary>
    /// Returns false when the marker has no enclosing paragraph or no number text. It compares the
    /// number with the paragraph's previous value for inserts or current value for deletes. On an
    /// insert match, the previous attributes are stripped, and the current ones too when the
    /// paragraph mark is hidden. For a delete, a hidden paragraph mark rejects the match and keeps
    /// the attributes.
    /// </summary>
    private static bool ConfirmRetain(XElement inlineMarker, EffectiveStyleDefinitionsCache styleCache, bool wasPresent)
    {
        XElement? paragraph = inlineMarker.Ancestors(XNames.W.p).FirstOrDefault();
        if (paragraph is null) return false;

        string? renderedText = GetNumberText(inlineMarker);
        if (renderedText.IsNullOrEmpty()) return false;

        XName text = wasPresent ? DR.previousNumberingValue : DR.currentNumberingValue;
        if (paragraph.AttributeValue(text) != renderedText) return false;

        if (wasPresent)
        {
            paragraph.Attribute(DR.previousNumberingValue)?.Remove();
            paragraph.Attribute(DR.previousNumPath)?.Remove();
            paragraph.Attribute(DR.previousAbstractNumId)?.Remove();

            if (ParagraphHasRunPropertyVanish(paragraph, styleCache))
            {
                paragraph.Attribute(DR.currentNumberingValue)?.Remove();
                paragraph.Attribute(DR.currentNumPath)?.Remove();
                paragraph.Attribute(DR.currentAbstractNumId)?.Remove();
            }

            return true;
        }

        if (ParagraphHasRunPropertyVanish(paragraph, styleCache))
        {
            return false;
        }

        paragraph.Attribute(DR.currentNumberingValue)?.Remove();
        paragraph.Attribute(DR.currentNumPath)?.Remove();
        paragraph.Attribute(DR.currentAbstractNumId)?.Remove();
        return true;
    }

    /// <summary>
    /// Checks the effective run properties resolved from the paragraph properties for an active
    /// Vanish; a paragraph without w:pPr counts as not hidden.
    /// </summary>
    private static bool ParagraphHasRunPropertyVanish(XElement paragraph, EffectiveStyleDefinitionsCache styleCache)
    {
        XElement? paraProps = paragraph.Element(XNames.W.pPr);
        if (paraProps is null) return false;

        return styleCache.GetEffectiveRunProperties(paraProps).TryGet<Vanish>(out Vanish? vanish) &&
               vanish.IsActive;
    }

    /// <summary>
    /// Every part of the rebuilt field, including the instruction run and the begin, separate and
    /// end fldChar runs, gets the same revision wrapper. The result run is included only when there
    /// is number text and reuses the marker's run properties.
    /// </summary>
    private XElement BuildComplexField(XElement marker, XName? revision)
    {
        string instr = marker.AttributeValue(DR.instr).AssertNotNull();

        XElement instrText = WrapRevision(new XElement(
            XNames.W.r,
            new XElement(XNames.W.instrText, XNames.XML.PreserveWhitespaceAttr(), instr)), revision);

        string? cachedText = GetNumberText(marker);
        XElement? resultRun = cachedText.IsNullOrEmpty()
            ? null
            : new XElement(
                XNames.W.r,
                marker.Element(XNames.W.rPr)?.Clone(),
                new XElement(XNames.W.t, XNames.XML.PreserveWhitespaceAttr(cachedText), cachedText));

        return ComplexFieldTransformer.AssembleComplexField(
            new XElement(DR.complexFieldInstructions, new XElement(XNames.W.p, instrText)),
            new XElement(DR.complexFieldContent, new XElement(XNames.W.p, resultRun is null ? null : WrapRevision(resultRun, revision))),
            WrapRevision(ComplexFieldTransformer.FldCharRun(FldCharType.Begin), revision),
            WrapRevision(ComplexFieldTransformer.FldCharRun(FldCharType.Separate), revision),
            WrapRevision(ComplexFieldTransformer.FldCharRun(FldCharType.End), revision),
            null
        );
    }

    /// <summary>
    /// Produces w:delText because the run always sits inside a deletion or move-source wrapper;
    /// returns null when there is no number text.
    /// </summary>
    private XElement? BuildExecLine(XElement marker, XName revision)
    {
        string? cachedText = GetNumberText(marker);
        if (cachedText.IsNullOrEmpty())
        {
            return null;
        }

        return new XElement(revision, _docxCompareConfigHelper.GetRevisionAttributes(),
            new XElement(
                XNames.W.r,
                marker.Element(XNames.W.rPr)?.Clone(),
                new XElement(XNames.W.delText, XNames.XML.PreserveWhitespaceAttr(cachedText), cachedText)));
    }

    /// <summary>
    /// Prefers the numbering value recorded after comparison over the cached field result, and
    /// returns "" rather than null when neither is present.
    /// </summary>
    private static string? GetNumberText(XElement marker) =>
        marker.AttributeValue(DR.numberingValue) ?? marker.AttributeValue(DR.cachedValue) ?? "";

    /// <summary>
    /// Reads the change type that the comparison attached to the element under DR.changeType.
    /// </summary>
    private static ChangeType GetChangeType(XElement markerPart) =>
        ChangeTypeAnnotations.Read(markerPart, DR.changeType);

    /// <summary>
    /// A null revision returns the content unwrapped; otherwise it is wrapped in the given revision
    /// element, which carries the configured revision attributes.
    /// </summary>
    private XElement WrapRevision(XElement content, XName? revision) =>
        revision is not null
            ? new XElement(revision, _docxCompareConfigHelper.GetRevisionAttributes(), content)
            : content;
}
