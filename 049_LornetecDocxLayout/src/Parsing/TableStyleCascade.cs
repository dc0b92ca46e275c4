using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;
using Lornetec.Docx.Layout.Model;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Lornetec.Docx.Layout.Parsing;

/// <summary>
/// Resolves a table style's cascade into a single
/// <see cref="TableStyleDefinition"/>. A custom style inherits from a built-in
/// style through <c>w:basedOn</c>, so the cascade walks the chain root first —
/// each link's <c>w:tblStylePr</c> blocks overlay the links above it — and then
/// this style's own <c>w:tblStylePr</c> blocks land on top. All of it is keyed
/// by <c>w:styleId</c>, i.e. localisation-stable.
/// </summary>
/// <remarks>
/// Borders, shading, the header and keep-together flags, cell margins and the
/// paragraph and run properties overlay link by link; band sizes, table
/// alignment, left indent and cell spacing take the last value declared along
/// the chain.
/// </remarks>
internal sealed class TableStyleCascade
{
    private readonly StyleTable _styles;
    private readonly ThemeFonts _theme;
    private readonly ThemeColors _themeColors;
    private readonly bool _openTypeFeatures;

    public TableStyleCascade(StyleTable styles, ThemeFonts theme, ThemeColors themeColors, bool openTypeFeatures)
    {
        _styles = styles;
        _theme = theme;
        _themeColors = themeColors;
        _openTypeFeatures = openTypeFeatures;
    }

    public TableStyleDefinition? Resolve(string? styleId)
    {
        if (styleId is null)
        {
            return null;
        }

        // An id that is not a table style yields null rather than an empty definition.
        var root = _styles.Find(styleId, StyleKind.Table);
        if (root is null)
        {
            return null;
        }

        // Walk the basedOn chain from the style itself toward the root, then
        // reverse it so the root comes first. basedOn targets another styleId,
        // and the walk guards against a cyclic chain.
        var chain = new List<Style>();
        var seen = new HashSet<string>(StringComparer.Ordinal);
        var currentId = styleId;
        // The loop ends when the chain runs out or when a styleId repeats; a basedOn naming a
        // missing or non-table style ends the chain at the last style found, which then counts as
        // the root.
        for (Style? style = root; style is not null && seen.Add(currentId); )
        {
            chain.Add(style);

            var baseId = style.BasedOn?.Val?.Value;
            style = baseId is null ? null : _styles.Find(baseId, StyleKind.Table);
            // When basedOn is absent the id is left unchanged, but style is already null, so the
            // loop stops on the null check before the seen test.
            currentId = baseId ?? currentId;
        }

        // Reversing makes overlays run root first, so each later link, and finally the style
        // itself, wins over what its bases declared.
        chain.Reverse();

        // Starts empty so a chain with no declarations still yields a definition with every field
        // unset.
        var conditionals = TableStyleBlock.Empty;
        var bandBlocks = new Dictionary<TableStyleOverrideValues, TableStyleBlock>();
        var rowBand = 1;
        var columnBand = 1;
        var hasBanding = false;
        var hasConditionalSelection = false;
        CellMarginOverride marginOverrides = default;
        ParagraphPropertiesDelta paragraphDelta = new();
        RunPropertiesDelta runDelta = new();
        Model.TableJustification? justification = null;
        double? leftIndent = null;
        double? spacing = null;

        foreach (var link in chain)
        {
            // Base-level table, row and cell properties of each link form an unconditional block
            // overlaid in chain order, before that link's own conditional blocks.
            var (linkBlock, linkInsideBorders) = Overlay(link.StyleTableProperties,
                link.TableStyleConditionalFormattingTableRowProperties,
                link.StyleTableCellProperties);

            conditionals = conditionals.Overlay(linkBlock);
            // Inside borders anywhere in the chain, unconditional or conditional, turn this on,
            // and it never turns off again.
            hasConditionalSelection |= linkInsideBorders;

            // Table-level default margins are overlaid first and cell-level margins after, so a
            // cell margin in the same link wins on the same side.
            marginOverrides = marginOverrides.Overlay(TableFormatReader.ReadCellMargins(
                link.StyleTableProperties?.GetFirstChild<TableCellMarginDefault>()));
            marginOverrides = marginOverrides.Overlay(TableFormatReader.ReadCellMargins(
                link.StyleTableCellProperties?.GetFirstChild<TableCellMargin>()));
            paragraphDelta.Overlay(ParagraphPropertiesDelta.Read(link.StyleParagraphProperties));
            runDelta.Overlay(RunPropertiesDelta.Read(link.StyleRunProperties, _theme, _themeColors,
                _openTypeFeatures));

            var tablePr = link.StyleTableProperties;

            // Non-positive or unparsable sizes are skipped, keeping the earlier value; with none
            // declared anywhere the band size stays 1.
            var band1 = OoxmlToken.LenientInt(tablePr?.TableStyleRowBandSize?.Val?.InnerText);
            if (band1 is > 0)
            {
                rowBand = band1.Value;
            }

            var band2 = OoxmlToken.LenientInt(tablePr?.TableStyleColumnBandSize?.Val?.InnerText);
            if (band2 is > 0)
            {
                columnBand = band2.Value;
            }

            ReadTablePropertyOverrides(tablePr, ref justification, ref leftIndent, ref spacing);

            foreach (var block in link.Elements<TableStyleProperties>())
            {
                // An unrecognised or missing type skips the whole block instead of failing the
                // resolve.
                var type = ParseType(OoxmlToken.RawText(block.Type));
                if (type is null)
                {
                    continue;
                }

                var (condBlock, condInsideBorders) = Overlay(block.TableStyleConditionalFormattingTableProperties,
                    block.TableStyleConditionalFormattingTableRowProperties,
                    block.TableStyleConditionalFormattingTableCellProperties);
                hasConditionalSelection |= condInsideBorders;

                // Only wholeTable reaches the unconditional paragraph, run, margin and
                // table-property state; every other type stays in its own block.
                if (type.Value == TableStyleOverrideValues.WholeTable)
                {
                    // A wholeTable conditional is the table's base appearance,
                    // so it applies unconditionally — every region falls back to
                    // it. It is the one block that also overwrites the
                    // unconditional cell margins and table properties.
                    conditionals = conditionals.Overlay(condBlock);
                    paragraphDelta.Overlay(ParagraphPropertiesDelta.Read(block.StyleParagraphProperties));
                    runDelta.Overlay(RunPropertiesDelta.Read(block.RunPropertiesBaseStyle, _theme,
                        _themeColors, _openTypeFeatures));
                    marginOverrides = marginOverrides.Overlay(TableFormatReader.ReadCellMargins(block
                        .TableStyleConditionalFormattingTableProperties?.GetFirstChild<TableCellMarginDefault>()));
                    marginOverrides = marginOverrides.Overlay(TableFormatReader.ReadCellMargins(block
                        .TableStyleConditionalFormattingTableCellProperties?.GetFirstChild<TableCellMargin>()));
                    ReadTablePropertyOverrides(
                        block.TableStyleConditionalFormattingTableProperties,
                        ref justification, ref leftIndent, ref spacing);
                }
                else
                {
                    // Every other type is a conditional block of its own, kept
                    // per type and overlaid along the chain.
                    var bandParagraph = block.StyleParagraphProperties is { } pPr
                        ? ParagraphPropertiesDelta.Read(pPr)
                        : null;
                    var bandRun = block.RunPropertiesBaseStyle is { } rPr
                        ? RunPropertiesDelta.Read(rPr, _theme, _themeColors, _openTypeFeatures)
                        : null;
                    var bandMargins = TableFormatReader.ReadCellMargins(block
                            .TableStyleConditionalFormattingTableProperties?.GetFirstChild<TableCellMarginDefault>())
                        .Overlay(TableFormatReader.ReadCellMargins(block
                            .TableStyleConditionalFormattingTableCellProperties?.GetFirstChild<TableCellMargin>()));
                    var bandVerticalAlignment = TableFormatReader.ReadCellVerticalAlignment(
                        block.TableStyleConditionalFormattingTableCellProperties
                            ?.GetFirstChild<W.TableCellVerticalAlignment>());

                    // Paragraph, run, margins and vertical alignment are replaced from the block
                    // itself, so a conditional block never carries these from the unconditional
                    // state.
                    var bandBlock = condBlock with
                    {
                        Paragraph = bandParagraph,
                        Run = bandRun,
                        CellMargins = bandMargins,
                        VerticalAlignment = bandVerticalAlignment,
                    };

                    // Banding counts as present only when some conditional block declares
                    // paragraph or run properties; borders, shading and margins alone leave this
                    // flag false.
                    hasBanding |= bandParagraph is not null || bandRun is not null;

                    // A type repeated along the chain, or within one link, overlays the earlier
                    // block, so the later declaration wins field by field.
                    bandBlocks[type.Value] = bandBlocks.TryGetValue(type.Value, out var prior)
                        ? prior.Overlay(bandBlock)
                        : bandBlock;
                }
            }
        }

        return new TableStyleDefinition(
            styleId,
            conditionals,
            bandBlocks,
            rowBand,
            columnBand,
            hasBanding,
            hasConditionalSelection,
            paragraphDelta,
            runDelta,
            marginOverrides,
            justification,
            leftIndent,
            spacing);
    }

    /// <summary>
    /// Reads one element's table, row and cell property blocks into a style
    /// block of borders, shading and the repeating-header and keep-together
    /// flags, and reports whether its cell borders declare inside borders.
    /// </summary>
    private (TableStyleBlock Block, bool HasInsideCellBorders) Overlay(
        OpenXmlElement? tableProperties,
        OpenXmlElement? rowProperties,
        OpenXmlElement? cellProperties)
    {
        var cellBorders = cellProperties?.GetFirstChild<W.TableCellBorders>();
        var tableBorders = TableFormatReader.ReadTableBorders(tableProperties?.GetFirstChild<W.TableBorders>(), _themeColors);
        var cellBordersValue = TableFormatReader.ReadCellBorders(cellBorders, _themeColors);
        var cellFill = TableFormatReader.ReadShadingFill(cellProperties?.GetFirstChild<Shading>(), _themeColors);
        var tableFill = TableFormatReader.ReadShadingFill(tableProperties?.GetFirstChild<Shading>(), _themeColors);

        var header = TableValueReader.ReadOptionalOnOffToggle(rowProperties?.GetFirstChild<TableHeader>());
        var keepRowTogether = TableValueReader.ReadOptionalOnOffToggle(rowProperties?.GetFirstChild<CantSplit>());

        // The paragraph, run, margin and vertical-alignment slots are left empty here; callers
        // fill them when needed.
        var block = new TableStyleBlock(tableBorders, cellBordersValue, cellFill, tableFill,
            null, null, default, null, header, keepRowTogether);
        return (block, TableFormatReader.HasInsideCellBorders(cellBorders));
    }

    /// <summary>
    /// Matches the OOXML type tokens exactly and case-sensitively; any other text maps to null.
    /// </summary>
    private static TableStyleOverrideValues? ParseType(string? type) => type switch
    {
        "wholeTable" => TableStyleOverrideValues.WholeTable,
        "firstRow" => TableStyleOverrideValues.FirstRow,
        "lastRow" => TableStyleOverrideValues.LastRow,
        "firstCol" => TableStyleOverrideValues.FirstColumn,
        "lastCol" => TableStyleOverrideValues.LastColumn,
        "band1Vert" => TableStyleOverrideValues.Band1Vertical,
        "band2Vert" => TableStyleOverrideValues.Band2Vertical,
        "band1Horz" => TableStyleOverrideValues.Band1Horizontal,
        "band2Horz" => TableStyleOverrideValues.Band2Horizontal,
        "neCell" => TableStyleOverrideValues.NorthEastCell,
        "nwCell" => TableStyleOverrideValues.NorthWestCell,
        "seCell" => TableStyleOverrideValues.SouthEastCell,
        "swCell" => TableStyleOverrideValues.SouthWestCell,
        _ => null,
    };

    /// <summary>
    /// The table alignment, left indent and cell spacing an element's table
    /// property blocks declare, overwriting what is already there.
    /// </summary>
    private static void ReadTablePropertyOverrides(OpenXmlElement? tableProperties,
        ref Model.TableJustification? justification, ref double? leftIndent, ref double? spacing)
    {
        // A link with no table properties leaves all three values as they were.
        if (tableProperties is null)
        {
            return;
        }

        if (TableValueReader.ReadJustification(tableProperties.GetFirstChild<W.TableJustification>()) is { } value)
        {
            justification = value;
        }

        if (TableValueReader.ReadIndentPoints(tableProperties.GetFirstChild<TableIndentation>()) is { } indent)
        {
            leftIndent = indent;
        }

        if (TableValueReader.ParseCellSpacing(tableProperties.GetFirstChild<TableCellSpacing>()) is { } gap)
        {
            spacing = gap;
        }
    }
}
