/*
 * Turns the root element of a numbering part into a NumberingRoot model, resolving each concrete
 * list to the abstract definition whose levels it uses. ParseNumberingRoot first indexes picture
 * bullets and abstract definitions by id, then maps every num to its abstract id before any num is
 * parsed, so ResolveAbstractNumbering can follow numStyleLink hops through the styles part to nums
 * anywhere in the document. Levels, both in abstract definitions and in level overrides, go
 * through ParseLevel, which derives an OrdinalFormat from numFmt, including a custom numFmt
 * wrapped in mc:AlternateContent. Required ids are checked with AssertNotNull, and a repeated id
 * makes ToDictionary throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Model.Content;
using Lornetec.Docx.Model.Ids;
using Lornetec.Docx.Model.Numbering;
using Lornetec.Docx.Model.Numbering.Ordinals;
using Lornetec.Docx.Model.Packaging;
using Lornetec.Docx.Model.Styles;
using Lornetec.Docx.Model.Styles.Properties;
using Lornetec.Docx.Model.Styles.PropertyContainers;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;
using Lornetec.Docx.Schema.XNames;

namespace Lornetec.Docx.Model.Parsers;

internal static class NumberingParser
{
    /// <summary>
    /// The styles part is used only to follow numStyleLink chains, and the part context is only
    /// handed to the content parser for picture bullet drawings.
    /// </summary>
    public static NumberingRoot ParseNumberingRoot(
        IReadOnlyXElement root,
        StylesPart stylesPart,
        IModelPartContext openXmlNumberingPart)
    {
        var namespaceDeclarations = NamespaceDeclarations.From(root);

        var numPicBullets = root.Elements(W.numPicBullet)
            .Select(n => ParseNumPicBullet(n, openXmlNumberingPart))
            .ToDictionary(n => n.Id);

        var abstractNums = root.Elements(W.abstractNum)
            .Select(ParseAbstractNum)
            .ToDictionary(a => a.AbstractNumId);
        // The complete num-to-abstract map is built before any num is parsed, because a style link
        // may name a num that appears later in the element; a repeated numId throws here.
        var nums = root.Elements(W.num).ToDictionary(GetNumIdFromNum, GetAbstractNumIdFromNum);
        var numberingDefinitions = root.Elements(W.num)
            .Select(num => ParseNum(num, abstractNums, nums, stylesPart))
            .ToDictionary(n => n.NumId);

        var numIdMacAtCleanup = Conversions.FromCtDecimal(root.Element(W.numIdMacAtCleanup));

        return new NumberingRoot(
            namespaceDeclarations,
            numPicBullets,
            abstractNums,
            numberingDefinitions,
            numIdMacAtCleanup);

        // Local static helper, so it captures nothing from the enclosing method and depends only
        // on the element passed in.
        static AbstractNumberingDefinition ParseAbstractNum(IReadOnlyXElement abstractNum)
        {
            Assert.That(abstractNum.Name == W.abstractNum, "abstractNum.Name == W.abstractNum");
            var abstractNumId = GetAbstractNumIdFromAbstractNum(abstractNum);
            string? nsid = Conversions.FromCtString(abstractNum.Element(W.nsid));
            // A missing multiLevelType element or value falls back to the enum's default (zero)
            // value rather than null.
            MultiLevelType multiLevelType = Conversions.ParseEnumOrNull<MultiLevelType>(abstractNum.Element(W.multiLevelType)?.Attribute(W.val)) ?? default;
            string? tmpl = Conversions.FromCtString(abstractNum.Element(W.tmpl));
            string? name = Conversions.FromCtString(abstractNum.Element(W.name));
            string? styleLink = Conversions.FromCtString(abstractNum.Element(W.styleLink));
            string? numStyleLink = Conversions.FromCtString(abstractNum.Element(W.numStyleLink));
            // Read from a w15 attribute on abstractNum itself, not from a child element.
            bool? restartNumberingAfterBreak = Conversions.StOnOffToBool(
                abstractNum.Attribute(W15.restartNumberingAfterBreak));
            IEnumerable<NumberingLevel> enumerable = abstractNum.Elements(W.lvl).Select(ParseLevel);

            return new AbstractNumberingDefinition(
                abstractNumId,
                nsid,
                multiLevelType,
                tmpl,
                name,
                styleLink,
                numStyleLink,
                restartNumberingAfterBreak,
                NumberingLevels.From(enumerable));
        }
    }

    private static NumPicBullet ParseNumPicBullet(IReadOnlyXElement numPicBullet, IModelPartContext openXmlStylesPart)
    {
        Assert.That(numPicBullet.Name == W.numPicBullet, "numPicBullet.Name == W.numPicBullet");

        var id = NumPicBulletId.From(numPicBullet.Attribute(W.numPicBulletId).AssertNotNull().Value);
        // A picture bullet must have exactly one child element; Single throws on zero or several.
        var drawingElement = numPicBullet.Elements().Single();
        Assert.That(drawingElement.Name.IsAnyOf(W.drawing, W.pict, MC.AlternateContent),
            "drawingElement.Name.IsAnyOf(W.drawing, W.pict, MC.AlternateContent)");
        // The content parser must produce exactly one item for that child, and it must be a
        // DocxContent or the cast throws.
        var drawing = (DocxContent)new DocxContentParser().Parse(drawingElement, openXmlStylesPart).Single();

        return new NumPicBullet(id, drawing);
    }

    private static NumberingDefinition ParseNum(
        IReadOnlyXElement num,
        Dictionary<AbstractNumId, AbstractNumberingDefinition> abstractNumberingById,
        Dictionary<NumId, AbstractNumId> numIdToAbstractNumId,
        StylesPart stylesPart)
    {
        Assert.That(num.Name == W.num, "num.Name == W.num");
        NumId numId = GetNumIdFromNum(num);
        var durableId = DurableId.FromW16Cid(num);
        // Level overrides below are always read from this num element, even when the levels
        // themselves come from a linked definition.
        var abstractNumberingDefinition = ResolveAbstractNumbering(num, abstractNumberingById, numIdToAbstractNumId, stylesPart);
        NumberingLevelOverrides numberingLevelOverrides = NumberingLevelOverrides.From(num.Elements(W.lvlOverride).Select(ParseLevelOverride));
        return new NumberingDefinition(numId, durableId, abstractNumberingDefinition, numberingLevelOverrides);
    }

    /// <summary>
    /// Example: num 5 names abstract 2, whose numStyleLink is "MyList"; that style's numPr gives
    /// num 3, mapped to abstract 7 with no numStyleLink, so the loop ends and abstract 7's
    /// definition is returned relabelled with id 2 and abstract 2's nsid.
    /// </summary>
    private static AbstractNumberingDefinition ResolveAbstractNumbering(
        IReadOnlyXElement num,
        Dictionary<AbstractNumId, AbstractNumberingDefinition> abstractNumberingById,
        Dictionary<NumId, AbstractNumId> numIdToAbstractNumId,
        StylesPart stylesPart)
    {
        var abstractNumId = GetAbstractNumIdFromNum(num);
        // The indexer throws KeyNotFoundException when the num names an abstract id with no
        // matching abstractNum.
        AbstractNumberingDefinition abstractNumberingDefinition = abstractNumberingById[abstractNumId];

        // The id and nsid of the definition the num named are kept so the result keeps that
        // identity whatever definition the chain ends on.
        AbstractNumId originalAbstractNumId = abstractNumberingDefinition.AbstractNumId;
        string? nsid = abstractNumberingDefinition.Nsid;
        var visitedAbstractNumIds = new HashSet<AbstractNumId> { abstractNumId };

        // Follows numStyleLink hops until a style has no numPr or the chain repeats; each hop
        // replaces the definition whose levels are returned, so the caller gets the levels of the
        // list actually used.
        while (abstractNumberingDefinition.NumStyleLink is { } styleLink)
        {
            var styleDefinition = stylesPart.GetValueOrDefault(styleLink, null);
            // A missing style or a style whose paragraph properties carry no numPr ends the chain,
            // returning the current definition.
            if (styleDefinition is null || !styleDefinition.ParagraphStyle.Properties.TryGet(out NumPr? numPr))
            {
                break;
            }

            // A linked numPr must carry a num id, and that num must exist in the map, or the next
            // line throws.
            NumId linkedNum = numPr.NumId.AssertNotNull();
            AbstractNumId linkedAbstractNumId = numIdToAbstractNumId[linkedNum];
            abstractNumberingDefinition = abstractNumberingById[linkedAbstractNumId];
            // The definition has already been replaced before this check, so when a loop is found
            // the returned levels are those of the repeated definition.
            if (!visitedAbstractNumIds.Add(linkedAbstractNumId))
            {
                // Abort if we encounter a loop in the styleLink/numStyleLink style chain.
                break;
            }

            abstractNumId = linkedAbstractNumId;
        }

        return abstractNumberingDefinition.WithId(originalAbstractNumId, nsid);
    }

    private static AbstractNumId GetAbstractNumIdFromAbstractNum(IReadOnlyXElement num)
    {
        Assert.That(num.Name == W.abstractNum, "num.Name == W.abstractNum");

        // On abstractNum the id is an attribute, whereas a num holds it in a child element's val.
        return AbstractNumId.From(num.Attribute(W.abstractNumId).AssertNotNull().Value);
    }

    private static AbstractNumId GetAbstractNumIdFromNum(IReadOnlyXElement num)
    {
        Assert.That(num.Name == W.num, "num.Name == W.num");

        // Both the abstractNumId child and its val attribute are required.
        return AbstractNumId.From(num.Element(W.abstractNumId).AssertNotNull().Attribute(W.val).AssertNotNull().Value);
    }

    private static NumId GetNumIdFromNum(IReadOnlyXElement num)
    {
        Assert.That(num.Name == W.num, "num.Name == W.num");

        return NumId.From(num.Attribute(W.numId).AssertNotNull().Value);
    }

    private static NumberingLevel ParseLevel(IReadOnlyXElement lvl)
    {
        Assert.That(lvl.Name == W.lvl, "lvl.Name == W.lvl");
        int level = Conversions.ParseInt(lvl.Attribute(W.ilvl));
        var tplc = lvl.Attribute(W.tplc)?.Value;
        bool? tentative = Conversions.StOnOffToBool(lvl.Attribute(W.tentative));
        int? start = Conversions.FromCtDecimal(lvl.Element(W.start));
        int? restart = Conversions.FromCtDecimal(lvl.Element(W.lvlRestart));
        string? pStyle = Conversions.FromCtString(lvl.Element(W.pStyle));
        bool? isLgl = Conversions.CtOnOffToBool(lvl.Element(W.isLgl));
        NumberingLevelSuffix? suffix = Conversions.ParseEnumOrNull<NumberingLevelSuffix>(lvl.Element(W.suff)?.Attribute(W.val));
        // A missing lvlText becomes an empty string, so levelText is never null.
        string levelText = Conversions.FromCtString(lvl.Element(W.lvlText)) ?? string.Empty;
        NumPicBulletId? picBulletId = NumPicBulletId.From(lvl.Element(W.lvlPicBulletId)?.Attribute(W.val));
        LevelLegacy? legacy = ParseLegacy(lvl.Element(W.legacy));
        string? justification = Conversions.FromCtString(lvl.Element(W.lvlJc));
        // The pPr and rPr are run through the shared style property parsers, and only the
        // resulting property sets are kept.
        ParagraphProperties paragraphProperties = StylePropertyContainerParser.ParseParagraphProperties(lvl.Element(W.pPr)).ParagraphStyle.Properties;
        RunProperties runProperties = StylePropertyContainerParser.ParseRunProperties(lvl.Element(W.rPr)).Properties;

        OrdinalFormat ordinalFormat = GetOrdinalFormat(lvl);

        return new NumberingLevel(level, tplc, tentative, start, ordinalFormat, restart, pStyle, isLgl, suffix, levelText, picBulletId, legacy, justification, paragraphProperties, runProperties);
    }

    private static LevelLegacy? ParseLegacy(IReadOnlyXElement? legacyElement)
    {
        // An absent legacy element yields null; when present, its three attributes are kept as raw
        // strings without conversion.
        if (legacyElement is null) return null;

        Assert.That(legacyElement.Name == W.legacy, "legacy.Name == W.legacy");

        string? legacy = legacyElement.Attribute(W.legacy)?.Value;
        string? space = legacyElement.Attribute(W.legacySpace)?.Value;
        string? indent = legacyElement.Attribute(W.legacyIndent)?.Value;

        return new LevelLegacy(legacy, space, indent);
    }

    private static NumberingLevelOverride ParseLevelOverride(IReadOnlyXElement lvlOverride)
    {
        Assert.That(lvlOverride.Name == W.lvlOverride, "lvlOverride.Name == W.lvlOverride");
        int level = Conversions.ParseInt(lvlOverride.Attribute(W.ilvl));
        bool? tentative = Conversions.StOnOffToBool(lvlOverride.Attribute(W.tentative));
        // The start override is optional and stays null when the element or its val is missing.
        int? startOverride = Conversions.ParseIntOrNull(lvlOverride.Element(W.startOverride)?.Attribute(W.val));
        var lvl = lvlOverride.Element(W.lvl);
        // An override may carry a complete replacement level, parsed the same way as an abstract
        // definition's level.
        NumberingLevel? numberingLevel = lvl is null ? null : ParseLevel(lvl);

        return new NumberingLevelOverride(level, tentative, startOverride, numberingLevel);
    }

    /// <summary>
    /// Resolves a level's numbering format either from its direct numFmt child or from a custom
    /// format inside mc:AlternateContent.
    /// </summary>
    static OrdinalFormat GetOrdinalFormat(IReadOnlyXElement lvl)
    {
        var numFmt = lvl.Element(W.numFmt);

        // Without a direct numFmt, the first child that has a numFmt anywhere below it must be
        // mc:AlternateContent; First throws when no child has one.
        if (numFmt is null)
        {
            // Look for an mc:AlternateContent element that wraps the numFmt element.
            var mc = lvl.Elements().First(c => c.Descendants(W.numFmt).Any());
            Assert.That(mc.Name == MC.AlternateContent, "altContent.Name == MC.AlternateContent");
            // Only the Choice branch is read, and its numFmt must have the value "custom".
            numFmt = mc.Element(MC.Choice).AssertNotNull().Element(W.numFmt);
            Assert.That(Conversions.FromCtString(numFmt) == "custom", "Conversions.FromCtString(numFmt) == \"custom\"");
            var format = numFmt?.Attribute(W.Namespace + "format")?.Value ?? "";
            // Commas, periods and spaces are stripped before matching, so a format such as "α, β,
            // γ, ..." becomes "αβγ".
            switch (string.Join(string.Empty, format.Split([',', '.', ' '])))
            {
                case "ΑΒΓ":
                    return OrdinalFormat.CustomGreekUpper;
                case "αβγ":
                    return OrdinalFormat.CustomGreekLower;
                case "АБВ":
                    return OrdinalFormat.RussianUpper;
                case "абв":
                    return OrdinalFormat.RussianLower;
            }
        }

        // Reached for a direct numFmt and for a custom format that matched no case; the val is
        // matched to an OrdinalFormat member by name, ignoring case.
        if (!Enum.TryParse(Conversions.FromCtString(numFmt), ignoreCase: true, out OrdinalFormat ret))
        {
            // An unrecognised format value stops parsing of the whole numbering part with this
            // exception.
            throw new ArgumentOutOfRangeException(paramName: null!, actualValue: null, "unknown numbering format");
        }

        return ret;
    }
}
