/*
 * Turns WordprocessingML property elements into the model's property containers: paragraph, run,
 * table, row, cell, table exception, section, structured document tag and style definitions, up to
 * the whole styles root. Each public Parse method checks the element name, detaches the
 * tracked-change child from a clone, and parses it through ParseStyleRevision with the matching
 * Core parser. It then runs that same Core parser on what remains of the clone. Core parsers walk
 * the children, keep style-name references aside, pass every other child to StylePropertyFactory,
 * and log a warning for any child nothing accepts. ParseStyleDefinitionsRoot drives these parsers
 * for every style in a styles part.
 */
using Lornetec.Docx.Model.Content;
using Lornetec.Docx.Model.Ids;
using Lornetec.Docx.Model.Runners;
using Lornetec.Docx.Model.Styles;
using Lornetec.Docx.Model.Styles.Properties;
using Lornetec.Docx.Model.Styles.PropertyContainers;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Collections;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;

namespace Lornetec.Docx.Model.Parsers;

/// <summary>
/// Static and stateless apart from the logger, so every method can be called in any order and from
/// any caller in the assembly.
/// </summary>
internal static class StylePropertyContainerParser
{
    /// <summary>
    /// Receives one warning per child element that no branch of a Core parser accepts; such
    /// elements are dropped from the model, not kept raw.
    /// </summary>
    private static readonly ILog Logger = LogManager.GetLogger(typeof(StylePropertyContainerParser));

    #region Parsing

    /// <summary>
    /// Splits a pPr into three results, because a pPr carries the paragraph mark's run properties
    /// and an optional sectPr besides the paragraph's own properties. A null pPr gives empty
    /// paragraph and mark styles and a null SectionStyle.
    /// </summary>
    public static ParagraphPropertiesParseResult ParseParagraphProperties(IReadOnlyXElement? pPr)
    {
        if (pPr == null)
        {
            return new ParagraphPropertiesParseResult();
        }

        // Only the caller can get this wrong. Nested pPr elements reach
        // ParseParagraphPropertiesCore directly and are checked there.
        Assert.That(pPr.Name == XNames.W.pPr, $"{nameof(pPr)}.{nameof(pPr.Name)} == {nameof(XNames.W)}.{nameof(XNames.W.pPr)}");

        // although this returns "Properties", and technically this "pPr" element contains properties, they are
        // paragraph "style" properties

        // the paragraph mark run properties, section properties and the paragraph property change are removed
        // from a clone before the remaining children are parsed into `StyleProperty` instances
        
        var pPrClone = pPr.Clone();

        // Each special child is detached from the clone before ParseParagraphPropertiesCore runs,
        // so that loop never meets rPr, sectPr or pPrChange among the ordinary properties. The
        // removals act on the result of Clone(), not on pPr itself.
        var rPr = pPrClone.Element(XNames.W.rPr);
        rPr?.Remove();
        // Called even when rPr is null, in which case it returns a style with RunProperties.Empty
        // and no revision, so ParagraphMarkerStyle is never null here.
        var paragraphMarkerStyle = ParseRunProperties(rPr);

        var sectPr = pPrClone.Element(XNames.W.sectPr);
        sectPr?.Remove();
        // Unlike the mark style, this stays null when the pPr has no sectPr.
        var sectionProperties = ParseSectionProperties(sectPr);

        var pPrChange = pPrClone.Element(XNames.W.pPrChange);
        pPrChange?.Remove();
        // The pPr inside pPrChange holds the properties as they were before the change. It is
        // parsed with the Core parser only, so that old pPr keeps its own rPr or sectPr children
        // in the generic loop.
        var paragraphStyleRevision = ParseStyleRevision(pPrChange, XNames.W.pPr, ParseParagraphPropertiesCore);

        var paragraphStyle = new Style<ParagraphProperties>
        {
            Properties = ParseParagraphPropertiesCore(pPrClone),
            Revision = paragraphStyleRevision
        };

        return new ParagraphPropertiesParseResult
        {
            ParagraphStyle = paragraphStyle,
            ParagraphMarkerStyle = paragraphMarkerStyle,
            SectionStyle = sectionProperties
        };
    }

    /// <summary>
    /// Shared by ParseParagraphProperties, revision parsing and tblStylePr parsing. The null check
    /// is reached when a pPrChange or tblStylePr has no pPr child, and it yields
    /// ParagraphProperties.Empty.
    /// </summary>
    private static ParagraphProperties ParseParagraphPropertiesCore(IReadOnlyXElement pPr)
    {
        if (pPr == null)
        {
            return ParagraphProperties.Empty;
        }
        
        Assert.That(pPr.Name == XNames.W.pPr, $"{nameof(pPr)}.{nameof(pPr.Name)} == {nameof(XNames.W)}.{nameof(XNames.W.pPr)}");

        string? paragraphStyleName = null;
        var properties = new List<StyleProperty>();

        foreach (var child in pPr.Elements())
        {
            if (child.Name == XNames.W.pStyle)
            {
                // pStyle is a reference to a named style, not a property, so it goes into the
                // container's style name. If pStyle appears twice the last one wins, and a pStyle
                // without val sets the name to null.
                paragraphStyleName = child.Attribute(XNames.W.val)?.Value;
            }
            else if (StylePropertyFactory.TryCreateParagraphProperty(child, out var paragraphProperty))
            {
                properties.Add(paragraphProperty);
            }
            else
            {
                // The unrecognised child is only logged; parsing carries on with the next sibling.
                Logger.Warn($"Unhandled paragraph property: {child.Name}");
            }
        }

        return new ParagraphProperties(properties, paragraphStyleName);
    }

    /// <summary>
    /// Same clone, detach and parse sequence as for paragraphs, but a run has only the rPrChange
    /// child to separate out. A null rPr yields an empty style with no revision.
    /// </summary>
    public static Style<RunProperties> ParseRunProperties(IReadOnlyXElement? rPr)
    {
        if (rPr == null)
        {
            return new Style<RunProperties> { Properties = RunProperties.Empty };
        }
        
        Assert.That(rPr.Name == XNames.W.rPr, $"{nameof(rPr)}.{nameof(rPr.Name)} == {nameof(XNames.W)}.{nameof(XNames.W.rPr)}");

        var rPrClone = rPr.Clone();

        var runPropertiesChange = rPrClone.Element(XNames.W.rPrChange);
        runPropertiesChange?.Remove();
        var styleRevision = ParseStyleRevision(runPropertiesChange, XNames.W.rPr, ParseRunPropertiesCore);

        return new Style<RunProperties>
        {
            Properties = ParseRunPropertiesCore(rPrClone),
            Revision = styleRevision
        };
    }

    /// <summary>
    /// Handles rStyle like pStyle: the last one wins, and a missing val gives null. Children in
    /// IgnoredRunProperties are skipped before the factory is tried, so they produce no warning.
    /// </summary>
    private static RunProperties ParseRunPropertiesCore(IReadOnlyXElement rPr)
    {
        if (rPr == null)
        {
            return RunProperties.Empty;
        }
        
        Assert.That(rPr.Name == XNames.W.rPr, $"{nameof(rPr)}.{nameof(rPr.Name)} == {nameof(XNames.W)}.{nameof(XNames.W.rPr)}");

        var properties = new List<StyleProperty>();
        string? styleName = null;

        foreach (var child in rPr.Elements())
        {
            if (child.Name == XNames.W.rStyle)
            {
                styleName = child.Attribute(XNames.W.val)?.Value;
            }
            else if (IgnoredRunProperties.Contains(child.Name))
            {
                // these are explicity ignored; but other unknown properties will create the warning below
            }
            else if (StylePropertyFactory.TryCreateRunProperty(child, out var runProperty))
            {
                properties.Add(runProperty);
            }
            else
            {
                Logger.Warn($"Unhandled run property: {child.Name}");
            }
        }

        return new RunProperties(properties, styleName);
    }

    /// <summary>
    /// Element names the run-property parser drops without a warning. Adding a name here silences
    /// the warning for it, and the element still never reaches StylePropertyFactory.
    /// </summary>
    internal static readonly HashSet<XName> IgnoredRunProperties = new()
    {
        XNames.W.permStart, XNames.W.permEnd, XNames.W.proofErr, XNames.W.noProof, XNames.W.spelling, XNames.W.grammar,
        XNames.W.lastRenderedPageBreak, XNames.W.webHidden
    };

    /// <summary>
    /// Cell properties carry no style reference, so apart from tcPrChange every child goes to
    /// StylePropertyFactory.TryCreateTableCellProperty.
    /// </summary>
    public static Style<TableCellProperties> ParseTableCellProperties(IReadOnlyXElement? tcPr)
    {
        if (tcPr == null)
        {
            return new Style<TableCellProperties> { Properties = TableCellProperties.Empty };
        }
        
        Assert.That(tcPr.Name == XNames.W.tcPr, $"{nameof(tcPr)}.{nameof(tcPr.Name)} == {nameof(XNames.W)}.{nameof(XNames.W.tcPr)}");

        var tcPrClone = tcPr.Clone();

        var tableCellPropertiesChange = tcPrClone.Element(XNames.W.tcPrChange);
        tableCellPropertiesChange?.Remove();
        var styleRevision = ParseStyleRevision(tableCellPropertiesChange, XNames.W.tcPr, ParseTableCellPropertiesCore);

        return new Style<TableCellProperties>
        {
            Properties = ParseTableCellPropertiesCore(tcPrClone),

            Revision = styleRevision
        };
    }

    /// <summary>
    /// Also used directly for tcPr inside tblStylePr and inside tcPrChange; a missing element
    /// yields TableCellProperties.Empty.
    /// </summary>
    private static TableCellProperties ParseTableCellPropertiesCore(IReadOnlyXElement tcPr)
    {
        if (tcPr == null)
        {
            return TableCellProperties.Empty;
        }
        
        Assert.That(tcPr.Name == XNames.W.tcPr, $"{nameof(tcPr)}.{nameof(tcPr.Name)} == {nameof(XNames.W)}.{nameof(XNames.W.tcPr)}");

        var properties = new List<StyleProperty>();

        foreach (var child in tcPr.Elements())
        {
            if (StylePropertyFactory.TryCreateTableCellProperty(child, out var tableCellProperty))
            {
                properties.Add(tableCellProperty);
            }
            else
            {
                Logger.Warn($"Unhandled table cell property: {child.Name}");
            }
        }

        return new TableCellProperties(properties);
    }

    /// <summary>
    /// Same pattern as cell properties, with trPrChange holding the earlier row properties.
    /// </summary>
    public static Style<TableRowProperties> ParseTableRowProperties(IReadOnlyXElement? trPr)
    {
        if (trPr == null)
        {
            return new Style<TableRowProperties> { Properties = TableRowProperties.Empty };
        }

        Assert.That(trPr.Name == XNames.W.trPr, $"{nameof(trPr)}.{nameof(trPr.Name)} == {nameof(XNames.W)}.{nameof(XNames.W.trPr)}");

        var trPrClone = trPr.Clone();

        var trPrChange = trPrClone.Element(XNames.W.trPrChange);
        trPrChange?.Remove();
        var styleRevision = ParseStyleRevision(trPrChange, XNames.W.trPr, ParseTableRowPropertiesCore);

        return new Style<TableRowProperties>
        {
            Properties = ParseTableRowPropertiesCore(trPrClone),
            Revision = styleRevision
        };
    }

    /// <summary>
    /// Null input, for example a trPrChange without trPr, returns TableRowProperties.Empty.
    /// </summary>
    private static TableRowProperties ParseTableRowPropertiesCore(IReadOnlyXElement trPr)
    {
        if (trPr == null)
        {
            return TableRowProperties.Empty;
        }

        Assert.That(trPr.Name == XNames.W.trPr, $"{nameof(trPr)}.{nameof(trPr.Name)} == {nameof(XNames.W)}.{nameof(XNames.W.trPr)}");

        var properties = new List<StyleProperty>();
        foreach (var child in trPr.Elements())
        {
            if( StylePropertyFactory.TryCreateTableRowProperty( child, out var tableRowProperty))
            {
                properties.Add(tableRowProperty);
            }
            else
            {
                Logger.Warn($"Unhandled table row property: {child.Name}");
            }
        }

        return new TableRowProperties(properties);
    }

    /// <summary>
    /// Same pattern, with tblPrChange holding the earlier table properties.
    /// </summary>
    public static Style<TableProperties> ParseTableProperties(IReadOnlyXElement? tblPr)
    {
        if (tblPr == null)
        {
            return new Style<TableProperties> { Properties = TableProperties.Empty };
        }
        
        Assert.That(tblPr.Name == XNames.W.tblPr, $"{nameof(tblPr)}.{nameof(tblPr.Name)} == {nameof(XNames.W)}.{nameof(XNames.W.tblPr)}");

        var tblPrClone = tblPr.Clone();

        var tblPrChange = tblPrClone.Element(XNames.W.tblPrChange);
        tblPrChange?.Remove();
        var styleRevision = ParseStyleRevision(tblPrChange, XNames.W.tblPr, ParseTablePropertiesCore);

        return new Style<TableProperties>
        {
            Properties = ParseTablePropertiesCore(tblPrClone),
            
            Revision = styleRevision
        };
    }

    /// <summary>
    /// tblStyle is pulled out as the table's style name, with the last one winning, and the
    /// remaining children go to TryCreateTableProperty.
    /// </summary>
    private static TableProperties ParseTablePropertiesCore(IReadOnlyXElement tblPr)
    {
        if (tblPr == null)
        {
            return TableProperties.Empty;
        }
        
        Assert.That(tblPr.Name == XNames.W.tblPr, $"{nameof(tblPr)}.{nameof(tblPr.Name)} == {nameof(XNames.W)}.{nameof(XNames.W.tblPr)}");

        string? tableStyleName = null;
        var properties = new List<StyleProperty>();

        foreach (var child in tblPr.Elements())
        {
            if (child.Name == XNames.W.tblStyle)
            {
                tableStyleName = child.Attribute(XNames.W.val)?.Value;
            }
            else if( StylePropertyFactory.TryCreateTableProperty(child, out var tableProperty))
            {
                properties.Add(tableProperty);
            }
            else
            {
                Logger.Warn($"Unhandled table row property: {child.Name}");
            }
        }

        return new TableProperties(properties, tableStyleName);
    }

    /// <summary>
    /// Parses a row-level tblPrEx the same way, with tblPrExChange as its revision.
    /// </summary>
    public static Style<TablePropertiesExclusion> ParseTablePropertiesExclusion(IReadOnlyXElement? tblPrEx)
    {
        if (tblPrEx == null)
        {
            return new Style<TablePropertiesExclusion> { Properties = TablePropertiesExclusion.Empty };
        }
        
        Assert.That(tblPrEx.Name == XNames.W.tblPrEx, $"{nameof(tblPrEx)}.{nameof(tblPrEx.Name)} == {nameof(XNames.W)}.{nameof(XNames.W.tblPrEx)}");

        var tcPrClone = tblPrEx.Clone();

        var tableCellPropertiesChange = tcPrClone.Element(XNames.W.tblPrExChange);
        tableCellPropertiesChange?.Remove();
        var styleRevision = ParseStyleRevision(tableCellPropertiesChange, XNames.W.tblPrEx, ParseTablePropertiesExclusionCore);

        return new Style<TablePropertiesExclusion>
        {
            Properties = ParseTablePropertiesExclusionCore(tcPrClone),

            Revision = styleRevision
        };
    }

    /// <summary>
    /// Every child goes to TryCreateTableExclusionProperty; there is no style-name child here.
    /// </summary>
    private static TablePropertiesExclusion ParseTablePropertiesExclusionCore(IReadOnlyXElement tcPr)
    {
        if (tcPr == null)
        {
            return TablePropertiesExclusion.Empty;
        }
        
        Assert.That(tcPr.Name == XNames.W.tblPrEx, $"{nameof(tcPr)}.{nameof(tcPr.Name)} == {nameof(XNames.W)}.{nameof(XNames.W.tblPrEx)}");

        var properties = new List<StyleProperty>();

        foreach (var child in tcPr.Elements())
        {
            if (StylePropertyFactory.TryCreateTableExclusionProperty(child, out var styleTableProperty))
            {
                properties.Add(styleTableProperty);
            }
            else
            {
                Logger.Warn($"Unhandled table row property: {child.Name}");
            }
        }

        return new TablePropertiesExclusion(properties);
    }

    /// <summary>
    /// Returns null for a null tblGrid instead of an empty grid. There is no name assertion, so any
    /// element's gridCol children are read.
    /// </summary>
    public static TableGrid? ParseTableGrid(IReadOnlyXElement? tblGrid)
    {
        if (tblGrid == null)
        {
            return null;
        }

        // Each gridCol contributes its w attribute when it parses as an integer, and a gridCol
        // without a usable value is left out. For example, w="2000", a gridCol with no w, and
        // w="3000" give the columns 2000 and 3000.
        var columns = tblGrid.Elements(XNames.W.gridCol)
            .Select(g => Conversions.ParseIntOrNull(g.Attribute(XNames.W.w)))
            .WhereNotNull()
            .Cast<int>();

        // The grid as it was before a tracked change sits in tblGridChange/tblGrid, and the
        // recursion builds it into PreviousGrid. A tblGridChange without a tblGrid makes the
        // recursive call return null.
        var previousGridElement = tblGrid.Element(XNames.W.tblGridChange);
        TableGrid? previousGrid = previousGridElement == null ? null : ParseTableGrid(previousGridElement.Element(XNames.W.tblGrid));

        return new TableGrid(columns)
        {
            PreviousGrid = previousGrid
        };
    }

    /// <summary>
    /// Returns null for a missing sectPr, and also whenever ParseSectionPropertiesCore returns
    /// null.
    /// </summary>
    private static Style<SectionProperties>? ParseSectionProperties(IReadOnlyXElement? sectPr)
    {
        if (sectPr == null)
        {
            return null;
        }

        Assert.That(sectPr.Name == XNames.W.sectPr, $"{nameof(sectPr)}.{nameof(sectPr.Name)} == {nameof(XNames.W)}.{nameof(XNames.W.sectPr)}");

        // `sectPrChange` isn't handled by ParseSectionPropertiesCore(), so remove it before parsing
        var sectPrClone = sectPr.Clone();
        var sectPrChange = sectPrClone.Element(XNames.W.sectPrChange);
        sectPrChange?.Remove();

        var sectProperties = ParseSectionPropertiesCore(sectPrClone);
        if(sectProperties == null)
        {
            return null;
        }

        // The parser passed to ParseStyleRevision must return a container, so when the old sectPr
        // is missing the lambda substitutes a SectionProperties with no properties.
        var styleRevision = ParseStyleRevision(sectPrChange, XNames.W.sectPr,
            element => ParseSectionPropertiesCore(element) ?? new SectionProperties(new List<StyleProperty>()));

        return new Style<SectionProperties>
        {
            Properties = sectProperties,

            Revision = styleRevision
        };
    }

    /// <summary>
    /// Header and footer references are relationship ids, not style properties, so they are
    /// gathered per kind into dictionaries and exposed as the six id members.
    /// </summary>
    private static SectionProperties? ParseSectionPropertiesCore(IReadOnlyXElement sectPr)
    {
        if (sectPr == null)
        {
            return null;
        }

        Assert.That(sectPr.Name == XNames.W.sectPr, $"{nameof(sectPr)}.{nameof(sectPr.Name)} == {nameof(XNames.W)}.{nameof(XNames.W.sectPr)}");

        var properties = new List<StyleProperty>();

        Dictionary<RunnerType, HeaderId> headerIds = new();
        Dictionary<RunnerType, FooterId> footerIds = new();

        foreach (var child in sectPr.Elements())
        {
            if (child.Name == XNames.W.headerReference)
            {
                // A missing type or r:id attribute fails AssertNotNull. The type text is mapped to
                // a RunnerType by StringEnumeration.Parse.
                var runType = StringEnumeration.Parse<RunnerType>(child.Attribute(XNames.W.type).AssertNotNull().Value, true);
                var headerId = HeaderId.From(child.Attribute(XNames.R.id).AssertNotNull().Value);

                // Dictionary.Add throws ArgumentException when two headerReference elements share
                // a type, so a duplicate stops the whole section parse.
                headerIds.Add(runType, headerId);
            }
            else if (child.Name == XNames.W.footerReference)
            {
                var runType = StringEnumeration.Parse<RunnerType>(child.Attribute(XNames.W.type).AssertNotNull().Value, true);
                var footerId = FooterId.From(child.Attribute(XNames.R.id).AssertNotNull().Value);

                footerIds.Add(runType, footerId);
            }
            else if (StylePropertyFactory.TryCreateSectionProperty(child, out var sectionProperty))
            {
                properties.Add(sectionProperty);
            }
            else
            {
                Logger.Warn($"Unhandled section property: {child.Name}");
            }
        }

        // Kinds without a reference get the default HeaderId or FooterId value. For example, a
        // sectPr with only default and first headers leaves EvenHeaderId at default.
        return new SectionProperties(properties)
        {
            DefaultHeaderId = headerIds.GetValueOrDefault(RunnerType.Default),
            FirstHeaderId = headerIds.GetValueOrDefault(RunnerType.First),
            EvenHeaderId = headerIds.GetValueOrDefault(RunnerType.Even),

            DefaultFooterId = footerIds.GetValueOrDefault(RunnerType.Default),
            FirstFooterId = footerIds.GetValueOrDefault(RunnerType.First),
            EvenFooterId = footerIds.GetValueOrDefault(RunnerType.Even),
        };
    }

    /// <summary>
    /// A null sdtPr returns SdtProperties.Empty. Every other case returns a new container whose
    /// RunProperties and Type stay null unless the matching children appear.
    /// </summary>
    public static SdtProperties ParseSdtProperties(IReadOnlyXElement? sdtPr)
    {
        if (sdtPr == null)
        {
            return SdtProperties.Empty;
        }

        Assert.That(sdtPr.Name == XNames.W.sdtPr, $"{nameof(sdtPr)}.{nameof(sdtPr.Name)} == {nameof(XNames.W)}.{nameof(XNames.W.sdtPr)}");

        var properties = new List<StyleProperty>();
        RunProperties? runProperties = null;
        ISdtType? sdtType = null;

        foreach (var child in sdtPr.Elements())
        {
            // The rPr is parsed with the Core parser, so an rPrChange inside it is handed to the
            // factory like any other child rather than becoming a revision.
            if (child.Name == XNames.W.rPr)
            {
                runProperties = ParseRunPropertiesCore(child);
            }
            else if (SdtTypeFactory.TryCreate(child, out var parsedSdtType))
            {
                sdtType = parsedSdtType;
            }
            else
            {
                if (StylePropertyFactory.TryCreateSdtProperty(child, out var sectionProperty))
                {
                    properties.Add(sectionProperty);
                }
                else
                {
                    Logger.Warn($"Unhandled sdt property: {child.Name}");
                }
            }
        }

        return new SdtProperties(properties)
        {
            RunProperties = runProperties,
            Type = sdtType
        };
    }

    /// <summary>
    /// A null element returns SdtEndProperties.Empty.
    /// </summary>
    public static SdtEndProperties ParseSdtEndProperties(IReadOnlyXElement element)
    {
        if (element == null)
        {
            return SdtEndProperties.Empty;
        }
        
        Assert.That(element.Name == XNames.W.sdtEndPr, $"{nameof(element)}.{nameof(element.Name)} == {nameof(XNames.W)}.{nameof(XNames.W.sdtEndPr)}");

        // Each rPr is parsed with the public ParseRunProperties, and only its Properties are kept,
        // so any revision parsed from an rPrChange is discarded. The order of the rPr elements is
        // preserved.
        var runPropertyElements = element.Elements(XNames.W.rPr).Select(ParseRunProperties).Select(_ => _.Properties);

        return new SdtEndProperties(new ImmutableList<RunProperties>(runPropertyElements));
    }

    /// <summary>
    /// Builds one w:style. Its pPr, rPr, tblPr, trPr and tcPr go through the public parsers, so
    /// their revisions are kept, while each tblStylePr goes through the Core parsers only.
    /// </summary>
    private static StyleDefinition ParseStyleDefinition(IReadOnlyXElement style)
    {
        Assert.That(style.Name == XNames.W.style, $"{nameof(style)}.{nameof(style.Name)} == {nameof(XNames.W)}.{nameof(XNames.W.style)}");

        // on entry we do not know the StyleDefinitionType, so cannot use it to determine which styles are important to keep;
        // also it is considered acceptable to omit styleId for styles we do not care about (there are cases where autoCorrect
        // can reference a non-existent styleId and renders correclty in Word)
        var styleId = style.Attribute(XNames.W.styleId).AssertNotNull().Value;
        // StOnOffToBool yields null when the attribute is absent, and ?? false turns that null
        // into false. The same applies to customStyle on the next line.
        var isDefault = Conversions.StOnOffToBool(style.Attribute(XNames.W.@default)) ?? false;
        var isCustom = Conversions.StOnOffToBool(style.Attribute(XNames.W.customStyle)) ?? false;

        // A style without a type attribute is treated as a paragraph style. Any value other than
        // the four listed throws ArgumentOutOfRangeException and aborts the parse of the entire
        // styles root.
        var styleType = style.Attribute(XNames.W.type)?.Value switch
        {
            "character" => StyleDefinitionType.Character,
            "paragraph" => StyleDefinitionType.Paragraph,
            "table" => StyleDefinitionType.Table,
            "numbering" => StyleDefinitionType.Numbering,
            null => StyleDefinitionType.Paragraph,
            _ => throw new ArgumentOutOfRangeException(null, null, "unhandled style definition type")
        };

        var tableStyles = new List<TableStylePr>();
        var properties = new List<StyleProperty>();

        foreach (var child in style.Elements())
        {
            if (child.Name.IsAnyOf(XNames.W.pPr, XNames.W.rPr, XNames.W.tblPr, XNames.W.trPr, XNames.W.tcPr))
            {
                // handled below when the style definition is created
                continue;
            }

            // as per the spec, there can be more than one tblStylePr for a given type, and they are
            // applied in the order they are specified within the tblStyle
            if (child.Name == XNames.W.tblStylePr)
            {
                // The list keeps document order, which is the order in which the overrides are
                // applied.
                var tableStyleOverrideType = Conversions.ParseEnum<TableStyleOverrideType>(child.Attribute(XNames.W.type));

                tableStyles.Add(new TableStylePr(tableStyleOverrideType,
                    ParseParagraphPropertiesCore(child.Element(XNames.W.pPr)), // paragraph properties relevant only within text-based tables
                    ParseRunPropertiesCore(child.Element(XNames.W.rPr)),
                    ParseTablePropertiesCore(child.Element(XNames.W.tblPr)),
                    ParseTableRowPropertiesCore(child.Element(XNames.W.trPr)),
                    ParseTableCellPropertiesCore(child.Element(XNames.W.tcPr))));
            }
            else if (StylePropertyFactory.TryCreateStyleDefinitionProperty(child, out var styleProperty))
            {
                properties.Add(styleProperty);
            }
            else
            {
                Logger.Warn($"Unhandled style definition property: {child.Name}");
            }
        }

        return new StyleDefinition(properties)
        {
            StyleId = styleId,
            Type = styleType,
            IsDefault = isDefault,
            IsCustom = isCustom,
            ParagraphStyle = ParseParagraphProperties(style.Element(XNames.W.pPr)).ParagraphStyle,
            RunStyle = ParseRunProperties(style.Element(XNames.W.rPr)),
            TableStyle = ParseTableProperties(style.Element(XNames.W.tblPr)),
            TableRowStyle = ParseTableRowProperties(style.Element(XNames.W.trPr)),
            TableCellStyle = ParseTableCellProperties(style.Element(XNames.W.tcPr)),
            TableStylePrs = tableStyles
        };
    }

    /// <summary>
    /// Returns null when there is no change element, and callers store that null in Revision.
    /// Otherwise it combines the revision metadata from StyleRevisionFactory with the earlier
    /// properties. Those come from the first child named propertiesElementName, and when that child
    /// is missing the parser receives null, which is why each Core parser starts with a null check.
    /// </summary>
    private static StyleRevision<TPropertyContainer> ParseStyleRevision<TPropertyContainer>(IReadOnlyXElement? prChange, XName propertiesElementName, Func<IReadOnlyXElement, TPropertyContainer> propertiesParser
        ) where TPropertyContainer : StylePropertyContainer
    {
        if( prChange == null)
        {
            return null;
        }

        return new StyleRevision<TPropertyContainer>
        {
            Revision = StyleRevisionFactory.ParseRevision(prChange),
            PreviousProperties = propertiesParser(prChange.Element(propertiesElementName)),
        };
    }

    /// <summary>
    /// A null root gives StylesRoot.Empty. Otherwise namespaces, document defaults, all style
    /// definitions, the default style of each kind and the raw latentStyles element are gathered
    /// into one StylesRoot.
    /// </summary>
    public static StylesRoot ParseStyleDefinitionsRoot(IReadOnlyXElement root)
    {
        if (root == null)
        {
            return StylesRoot.Empty;
        }

        var rootNamespaceDeclarations = NamespaceDeclarations.From(root);

        var docDefaults = root.Element(XNames.W.docDefaults);
        var rPrDefault = docDefaults?.Element(XNames.W.rPrDefault)?.Element(XNames.W.rPr);
        var pPrDefault = docDefaults?.Element(XNames.W.pPrDefault)?.Element(XNames.W.pPr);

        var styles = root.Elements(XNames.W.style);
        // A missing rPrDefault/rPr or pPrDefault/pPr leaves the corresponding default null rather
        // than empty.
        var documentDefaultRunProperties = rPrDefault == null ? null : ParseRunProperties(rPrDefault).Properties;
        var documentDefaultParagraphProperties = pPrDefault == null ? null : ParseParagraphProperties(pPrDefault).ParagraphStyle.Properties;
        // Styles without a styleId are filtered out before ParseStyleDefinition, whose
        // AssertNotNull on styleId is therefore not hit from here. The dictionary is built with
        // ToDictionaryIgnoringDoubles, keyed by styleId.
        var styleDefinitions = styles.Select(_ => (style: _, styleId: _.Attribute(XNames.W.styleId)?.Value)).Where(_ => _.styleId != null).ToDictionaryIgnoringDoubles(_ => _.styleId, _ => ParseStyleDefinition(_.style));

        // see 17.3.1.19 rStyle and 17.7.2 Latent Styles
        var defaultRunStyle = styleDefinitions.Values.FirstOrDefault(style => style.Type == StyleDefinitionType.Character && style.IsDefault);
        // Each default is the first style of that type flagged as default, in the dictionary's
        // enumeration order; if none is flagged, it is null.
        var defaultParagraphStyle = styleDefinitions.Values.FirstOrDefault(style => style.Type == StyleDefinitionType.Paragraph && style.IsDefault);
        var defaultTableStyle = styleDefinitions.Values.FirstOrDefault(style => style.Type == StyleDefinitionType.Table && style.IsDefault);

        // latentStyles is handed to StylesRoot as the element itself, with no parsing here.
        var latentStyles = root.Element(XNames.W.latentStyles);

        return new StylesRoot(
            namespaceDeclarations: rootNamespaceDeclarations,
            docDefaultRunProperties: documentDefaultRunProperties,
            docDefaultParagraphProperties: documentDefaultParagraphProperties,
            styleDefinitions: styleDefinitions,

            defaultCharacterStyle: defaultRunStyle,
            defaultParagraphStyle: defaultParagraphStyle,
            defaultTableStyle: defaultTableStyle,
            latentStyles: latentStyles
        );
    }

    /// <summary>
    /// Result of ParseParagraphProperties. Without initialisers, the two style properties default
    /// to empty containers.
    /// </summary>
    public class ParagraphPropertiesParseResult
    {
        public Style<ParagraphProperties> ParagraphStyle { get; init; } =
            new()
            {
                Properties = ParagraphProperties.Empty
            };

        public Style<RunProperties> ParagraphMarkerStyle { get; init; } =
            new()
            {
                Properties = RunProperties.Empty
            };

        /// <summary>
        /// Has no initialiser, so it stays null unless the parsed pPr had a sectPr.
        /// </summary>
        public Style<SectionProperties> SectionStyle { get; init; }
    }

    #endregion
}
