namespace Lornetec.Docx.Layout.Model;

/// <summary>
/// Compatibility resolver that centralises the divergent geometry decisions controlled by the OOXML 'compatibilityMode'.
/// </summary>
internal sealed class LayoutCompatibility
{
    /// <summary>
    /// Legacy mode never compresses a justified line below its natural width, while modern mode can
    /// take back up to a quarter of it.
    /// </summary>
    public const double LegacyJustificationShrinkLimit = 0.0;

    public const double ModernJustificationShrinkLimit = 0.25;

    /// <summary>
    /// Expanding a justified line costs twice as much as compressing it by the same amount, so the
    /// justifier leans toward compressing.
    /// </summary>
    public const double JustificationExpandVsCompressCostRatio = 2.0;

    /// <summary>
    /// Narrowest gap beside an exclusion that still takes text: 1pt in modern mode, 18pt in legacy,
    /// so legacy leaves thin slivers empty.
    /// </summary>
    public const double ModernMinUsableSegmentWidthPoints = 1.0;

    public const double LegacyMinUsableSegmentWidthPoints = 18.0;

    /// <summary>
    /// Modern mode needs a wider segment for a line carrying a mark (18pt) than legacy does (9pt),
    /// the reverse of the general minimum above.
    /// </summary>
    public const double ModernMinMarkLineSegmentWidthPoints = 18.0;

    public const double LegacyMinMarkLineSegmentWidthPoints = 9.0;

    /// <summary>
    /// Fraction of the line width that expanded-width justification may add; at a 468pt line it
    /// allows about 18.27pt of extra width.
    /// </summary>
    public const double ExpandedJustificationWidthFraction = 0.03902777777777778;

    private LayoutCompatibility(
        int mode,
        bool doNotUseHtmlParagraphAutoSpacing,
        bool doNotExpandShiftReturn,
        bool wordPerfectJustification,
        bool useEastAsianLayout,
        bool compressPunctuationSpacing,
        bool eastAsianDefaultFont,
        bool keepRawTableWidth,
        bool growAutofit,
        bool adjustLineHeightInTable,
        bool eastAsianDefaultContext,
        bool noColumnBalance,
        bool balanceSingleByteDoubleByteWidth)
    {
        Mode = mode;
        // The OOXML flag is a negative switch ("do not use"), so the behaviour is its inverse; a
        // document without the flag keeps auto spacing on.
        HtmlParagraphAutoSpacing = !doNotUseHtmlParagraphAutoSpacing;
        // Provenance records whether the setting came from the document: a set flag is
        // explicit-flag, an absent one falls back to mode-default. Every flag-backed source below
        // follows this rule.
        HtmlParagraphAutoSpacingSource = doNotUseHtmlParagraphAutoSpacing ? CompatProvenance.ExplicitFlag : CompatProvenance.ModeDefault;
        ExpandShiftReturn = !doNotExpandShiftReturn;
        ExpandShiftReturnSource = doNotExpandShiftReturn ? CompatProvenance.ExplicitFlag : CompatProvenance.ModeDefault;
        FitToExpandedWidthJustification = wordPerfectJustification;
        FitToExpandedWidthJustificationSource = wordPerfectJustification
            ? CompatProvenance.ExplicitFlag
            : CompatProvenance.ModeDefault;
        EastAsianLayout = useEastAsianLayout;
        EastAsianLayoutSource = useEastAsianLayout ? CompatProvenance.ExplicitFlag : CompatProvenance.ModeDefault;
        KeepRawTableWidth = keepRawTableWidth;
        KeepRawTableWidthSource = keepRawTableWidth ? CompatProvenance.ExplicitFlag : CompatProvenance.ModeDefault;
        // Gated on mode as well as the flag, so a mode 15 document with growAutofit set still
        // resolves false, while its source reports explicit-flag because provenance follows the
        // flag alone.
        LegacyGrowAutofitOverflow = growAutofit && mode < 15;
        LegacyGrowAutofitOverflowSource = growAutofit ? CompatProvenance.ExplicitFlag : CompatProvenance.ModeDefault;
        AdjustLineHeightInTable = adjustLineHeightInTable;
        AdjustLineHeightInTableSource = adjustLineHeightInTable ? CompatProvenance.ExplicitFlag : CompatProvenance.ModeDefault;
        EastAsianDefaultContext = eastAsianDefaultContext;
        EastAsianDefaultContextSource = eastAsianDefaultContext ? CompatProvenance.ExplicitFlag : CompatProvenance.ModeDefault;
        // noColumnBalance is inverted here as well, so columns balance unless the document opts
        // out.
        BalanceColumns = !noColumnBalance;
        BalanceColumnsSource = noColumnBalance ? CompatProvenance.ExplicitFlag : CompatProvenance.ModeDefault;
        BalanceSingleByteDoubleByteWidth = balanceSingleByteDoubleByteWidth;
        BalanceSingleByteDoubleByteWidthSource = balanceSingleByteDoubleByteWidth
            ? CompatProvenance.ExplicitFlag
            : CompatProvenance.ModeDefault;
        // True only when all three hold: mode below 15, compressPunctuationSpacing and
        // eastAsianDefaultFont. The source tracks only compressPunctuationSpacing, so it can read
        // explicit-flag while the value is false.
        EastAsianTypographyKeepsHyphenatedWordWhole = mode < 15 && compressPunctuationSpacing && eastAsianDefaultFont;
        EastAsianTypographyKeepsHyphenatedWordWholeSource = compressPunctuationSpacing
            ? CompatProvenance.ExplicitFlag
            : CompatProvenance.ModeDefault;
    }

    /// <summary>
    /// Reads every compatibility input from the document model, so callers get one resolved
    /// snapshot that does not change after construction.
    /// </summary>
    public static LayoutCompatibility Resolve(DocumentModel document)
        => Resolve(
            document.EffectiveCompatibilityMode,
            document.DoNotUseHtmlParagraphAutoSpacing,
            document.DoNotExpandShiftReturn,
            document.WordPerfectJustification,
            document.UseEastAsianLayout,
            document.CompressPunctuationSpacing,
            document.EastAsianDefaultFont,
            document.TableCompat.KeepRawTableWidth,
            document.TableCompat.GrowAutofit,
            document.AdjustLineHeightInTable,
            document.EastAsianDefaultContext,
            document.NoColumnBalance,
            document.BalanceSingleByteDoubleByteWidth);

    /// <summary>
    /// Every flag after the first two defaults to false, which resolves to the mode default with
    /// mode-default provenance.
    /// </summary>
    public static LayoutCompatibility Resolve(
        int mode,
        bool doNotUseHtmlParagraphAutoSpacing,
        bool doNotExpandShiftReturn,
        bool wordPerfectJustification = false,
        bool useEastAsianLayout = false,
        bool compressPunctuationSpacing = false,
        bool eastAsianDefaultFont = false,
        bool keepRawTableWidth = false,
        bool growAutofit = false,
        bool adjustLineHeightInTable = false,
        bool eastAsianDefaultContext = false,
        bool noColumnBalance = false,
        bool balanceSingleByteDoubleByteWidth = false)
        => new(
            mode,
            doNotUseHtmlParagraphAutoSpacing,
            doNotExpandShiftReturn,
            wordPerfectJustification,
            useEastAsianLayout,
            compressPunctuationSpacing,
            eastAsianDefaultFont,
            keepRawTableWidth,
            growAutofit,
            adjustLineHeightInTable,
            eastAsianDefaultContext,
            noColumnBalance,
            balanceSingleByteDoubleByteWidth);

    /// <summary>
    /// The effective compatibility mode. Each rule below tests it against 15 (or 14), so any value
    /// of 15 or above follows modern behaviour and any lower value follows legacy.
    /// </summary>
    public int Mode { get; }

    public bool UnicodeDashLineBreaks => Mode >= 15;

    public double JustificationShrinkLimit => Mode >= 15 ? ModernJustificationShrinkLimit : LegacyJustificationShrinkLimit;

    public bool TableIndentAtCellContentEdge => Mode < 15;

    public double MinUsableSegmentWidth => Mode >= 15 ? ModernMinUsableSegmentWidthPoints : LegacyMinUsableSegmentWidthPoints;

    public double MinMarkLineSegmentWidth => Mode >= 15 ? ModernMinMarkLineSegmentWidthPoints : LegacyMinMarkLineSegmentWidthPoints;

    /// <summary>
    /// Modern Word retreats a <c>keepNext</c> paragraph to the previous column/page when following content cannot follow on the same page.
    /// Mode 14 keeps the paragraph where it is and starts the keep chain.
    /// </summary>
    public bool KeepNextBreakRetreat => Mode >= 15;

    /// <summary>
    /// Diverges on the <c>contextualSpacing</c> variant: mode 14 dissolves any <c>keepTogether</c> keep-chain unit the group
    /// boundary crosses; modern Word dissolves only groups tagged <c>contextualSpacing</c>. Shared again for non-CS groups.
    /// </summary>
    public bool KeepGroupDissolvesRowChain => Mode < 15;

    /// <summary>
    /// A footnote mark run - or the enumerator tab that trails it - is charged its advance before the per-page container limit.
    /// </summary>
    public bool FootnoteLimitChargesFullAdvance => Mode >= 15;

    /// <summary>
    /// A float displaced out of a table cell even at column top carries to the next page's floating pass (which admits
    /// the story over again, releasing if still displaced). Mode 14 strands it until the section reflow.
    /// </summary>
    public bool CarriesDisplacedFloatToNextPage => Mode >= 15;

    /// <summary>
    /// A component of a <i>floating</i> (positioned) table is governed by its <c>v-anchor</c>: v-text-anchored
    /// components wrap by rows - a table whose rows don't fit beside the floating object carries those rows to
    /// following pages (rows do not exist before layout), and measurement-only admissions decline them - while
    /// one anchored only to the grid-origin <c>margin</c> locks its full row+ink grid box (the closed world's
    /// anchored-exclusion presumption). Mode 14 locks the whole floating table in every case.
    /// </summary>
    public bool FloatTableAnchorsGridBox => Mode < 15;

    public bool BehindDocRequiresNoWrap => Mode >= 15;

    public bool LeadingBreakMarkerChargesSourceColumn => Mode >= 15;

    public bool SectionMarkLeadingBreakConsumesFirstLine => Mode >= 15;

    public bool BareBreakMarkerAlwaysFires => Mode >= 15;

    public bool BalancedFragmentsKeepTwoLines => Mode >= 15;

    /// <summary>
    /// The threshold here is 14, not 15, so mode 14 already counts as modern for this rule.
    /// </summary>
    public bool RotatedInlineObjectSwapsExtent => Mode >= 14;

    /// <summary>
    /// A vertical wrap-split of a tagged cell paragraph runs through the keep ladder (a small split that fits retreats
    /// with the story pages; an oversized split completes here); mode 14 splits as the shipped split geometry.
    /// </summary>
    public bool CellSplitHonoursKeepRules => Mode >= 15;

    /// <summary>
    /// The threshold here is 14, not 15, so mode 14 already counts as modern for this rule.
    /// </summary>
    public bool NbspGluesAdjacentSpaces => Mode >= 14;

    /// <summary>
    /// <c>autofit</c> and <c>autofitToFirstFixedWidthCell</c> size auto columns from unwrappable word widths up to the
    /// cell's <c>tcW</c>; older modes size them by min-content measures.
    /// </summary>
    public bool AutofitIntrinsicLegacyMeasure => Mode < 15;

    public bool LegacyAutoCompressedGrid => Mode < 15;

    /// <summary>
    /// A footer floats to the page like the body, releasable toward the bottom edge.
    /// </summary>
    public bool FooterStoryFloatWrap => Mode >= 15;

    /// <summary>
    /// A header paragraph's <c>topAndBottom</c> wrap renders the paragraph in the margin with the text pushed off by
    /// the pan (same band reservation, no text reflow). Mode 14 draws the paragraph in a <i>toplevel</i> band excluded
    /// by the text column above the margin edge.
    /// </summary>
    public bool HeaderStoryTopAndBottomWrap => Mode >= 15;

    /// <summary>
    /// Cell floats inside a <c>trHeight</c> exactly row floor the row and confine to its box.
    /// </summary>
    public bool CellFloatWrapFloorsRow => Mode >= 15;

    public bool PageBreakBeforeIsSectionFirst => Mode < 15;

    public bool EastAsianTrailingPunctHangsUnjustified => Mode < 15;

    /// <summary>
    /// Modern Word's floating-vs-fragment keep policy: a following keep unit fitting with the float (and a drop
    /// inside the region) does not strand the host - the host is carried with the story toward the unit, and a
    /// region whose column remainder a float leaves empty drops the float to an adjacent region where the unit stays
    /// whole. Mode 14 keeps the pessimistic hold decomposition.
    /// </summary>
    public bool ModernFloatFitDrop => Mode >= 15;

    /// <summary>
    /// The legacy balanced-squeeze cost of choosing an interior U+002D is a length-independent absolute penalty
    /// (~2187u²): the point-scenario model is calibrated on mode-14 evidence that short-to-short hyphenation is rarely
    /// worth the squeeze, which keeps a centred line's single hyphenated word intact (<c>test16/test17/test18</c>,
    /// semi-detached/dog-cart). Modern mode prices the break by margin consumption like the nonpunctuation branch, so
    /// balance/tighten displacement models genuine hyphenation wrap.
    /// </summary>
    public bool LegacyCentredHyphenKeepsWordWhole => Mode < 15;

    public bool TabStopsExtendPastMargin => Mode < 15;

    /// <summary>
    /// At-pen positional tabs advance no glyph. Mode 14 pushes the threshold into following text (the
    /// at-pen snap is geometrically inert there: the threshold is checked on the positioned lane).
    /// </summary>
    public bool AtPenPositionalTabTakesNullGlyphAdvance => Mode >= 15;

    public bool ForcedBreakLineJustified => Mode < 15;

    /// <summary>
    /// The raised/lowered magnitude applies at the glyph-path level only: a decoration crossing a
    /// subscript/superscript run keeps its pen advance (Word's shaped PDF: 8.4pt/9.25pt for two runs).
    /// </summary>
    public bool DecorationsNeutralForBoundaryKerning => Mode >= 15;

    public bool InsertedImageTakesRunMetrics => Mode >= 15;

    /// <summary>An object line takes the run font's metrics and is clipped to the host line height; mode 14 hovers at native height.</summary>
    public bool ObjectLineUsesRunFont => Mode >= 15;

    /// <summary>
    /// Modern Word suppresses contextual paragraph spacing between adjacent HTML-derived paragraphs when the compatibility setting is off.
    /// </summary>
    public bool HtmlParagraphAutoSpacing { get; }

    public CompatProvenance HtmlParagraphAutoSpacingSource { get; }

    /// <summary>
    /// Modern Word shrinks or expands a shift-return line to reach the paragraph's indent field; Word 2013 suppresses that adjustment.
    /// </summary>
    public bool ExpandShiftReturn { get; }

    public CompatProvenance ExpandShiftReturnSource { get; }

    public bool FitToExpandedWidthJustification { get; }

    public CompatProvenance FitToExpandedWidthJustificationSource { get; }

    public bool EastAsianLayout { get; }

    public CompatProvenance EastAsianLayoutSource { get; }

    public bool BalanceSingleByteDoubleByteWidth { get; }

    public CompatProvenance BalanceSingleByteDoubleByteWidthSource { get; }

    public bool EastAsianTypographyKeepsHyphenatedWordWhole { get; }

    public CompatProvenance EastAsianTypographyKeepsHyphenatedWordWholeSource { get; }

    public bool KeepRawTableWidth { get; }

    public CompatProvenance KeepRawTableWidthSource { get; }

    public bool LegacyGrowAutofitOverflow { get; }

    public CompatProvenance LegacyGrowAutofitOverflowSource { get; }

    public bool AdjustLineHeightInTable { get; }

    public CompatProvenance AdjustLineHeightInTableSource { get; }

    public bool EastAsianDefaultContext { get; }

    public CompatProvenance EastAsianDefaultContextSource { get; }

    public bool BalanceColumns { get; }

    public CompatProvenance BalanceColumnsSource { get; }

    /// <summary>
    /// Lists every resolved decision on one line. Rules derived only from the mode are always
    /// tagged mode-default; flag-backed rules report their recorded provenance.
    /// </summary>
    public string Explain()
        => $"mode={Mode}; " +
           $"UnicodeDashLineBreaks={UnicodeDashLineBreaks} (mode-default); " +
           $"JustificationShrinkLimit={JustificationShrinkLimit} (mode-default); " +
           $"TableIndentAtCellContentEdge={TableIndentAtCellContentEdge} (mode-default); " +
           $"MinUsableSegmentWidth={MinUsableSegmentWidth}pt (mode-default); " +
           $"MinMarkLineSegmentWidth={MinMarkLineSegmentWidth}pt (mode-default); " +
           $"KeepNextBreakRetreat={KeepNextBreakRetreat} (mode-default); " +
           $"KeepGroupDissolvesRowChain={KeepGroupDissolvesRowChain} (mode-default); " +
           $"FootnoteLimitChargesFullAdvance={FootnoteLimitChargesFullAdvance} (mode-default); " +
           $"BehindDocRequiresNoWrap={BehindDocRequiresNoWrap} (mode-default); " +
           $"CarriesDisplacedFloatToNextPage={CarriesDisplacedFloatToNextPage} (mode-default); " +
           $"FloatTableAnchorsGridBox={FloatTableAnchorsGridBox} (mode-default); " +
           $"LeadingBreakMarkerChargesSourceColumn={LeadingBreakMarkerChargesSourceColumn} (mode-default); " +
           $"SectionMarkLeadingBreakConsumesFirstLine={SectionMarkLeadingBreakConsumesFirstLine} (mode-default); " +
           $"BareBreakMarkerAlwaysFires={BareBreakMarkerAlwaysFires} (mode-default); " +
           $"BalancedFragmentsKeepTwoLines={BalancedFragmentsKeepTwoLines} (mode-default); " +
           $"RotatedInlineObjectSwapsExtent={RotatedInlineObjectSwapsExtent} (mode-default); " +
           $"CellSplitHonoursKeepRules={CellSplitHonoursKeepRules} (mode-default); " +
           $"NbspGluesAdjacentSpaces={NbspGluesAdjacentSpaces} (mode-default); " +
           $"AutofitIntrinsicLegacyMeasure={AutofitIntrinsicLegacyMeasure} (mode-default); " +
           $"LegacyAutoCompressedGrid={LegacyAutoCompressedGrid} (mode-default); " +
           $"FooterStoryFloatWrap={FooterStoryFloatWrap} (mode-default); " +
           $"HeaderStoryTopAndBottomWrap={HeaderStoryTopAndBottomWrap} (mode-default); " +
           $"CellFloatWrapFloorsRow={CellFloatWrapFloorsRow} (mode-default); " +
           $"PageBreakBeforeIsSectionFirst={PageBreakBeforeIsSectionFirst} (mode-default); " +
           $"EastAsianTrailingPunctHangsUnjustified={EastAsianTrailingPunctHangsUnjustified} (mode-default); " +
           $"ModernFloatFitDrop={ModernFloatFitDrop} (mode-default); " +
           $"LegacyCentredHyphenKeepsWordWhole={LegacyCentredHyphenKeepsWordWhole} (mode-default); " +
           $"TabStopsExtendPastMargin={TabStopsExtendPastMargin} (mode-default); " +
           $"AtPenPositionalTabTakesNullGlyphAdvance={AtPenPositionalTabTakesNullGlyphAdvance} (mode-default); " +
           $"ForcedBreakLineJustified={ForcedBreakLineJustified} (mode-default); " +
           $"DecorationsNeutralForBoundaryKerning={DecorationsNeutralForBoundaryKerning} (mode-default); " +
           $"InsertedImageTakesRunMetrics={InsertedImageTakesRunMetrics} (mode-default); " +
           $"ObjectLineUsesRunFont={ObjectLineUsesRunFont} (mode-default); " +
           $"HtmlParagraphAutoSpacing={HtmlParagraphAutoSpacing} ({Describe(HtmlParagraphAutoSpacingSource)}); " +
           $"ExpandShiftReturn={ExpandShiftReturn} ({Describe(ExpandShiftReturnSource)}); " +
           $"FitToExpandedWidthJustification={FitToExpandedWidthJustification} ({Describe(FitToExpandedWidthJustificationSource)}); " +
           $"EastAsianLayout={EastAsianLayout} ({Describe(EastAsianLayoutSource)}); " +
           $"EastAsianTypographyKeepsHyphenatedWordWhole={EastAsianTypographyKeepsHyphenatedWordWhole} " +
           $"({Describe(EastAsianTypographyKeepsHyphenatedWordWholeSource)}); " +
           $"KeepRawTableWidth={KeepRawTableWidth} ({Describe(KeepRawTableWidthSource)}); " +
           $"LegacyGrowAutofitOverflow={LegacyGrowAutofitOverflow} ({Describe(LegacyGrowAutofitOverflowSource)}); " +
           $"AdjustLineHeightInTable={AdjustLineHeightInTable} ({Describe(AdjustLineHeightInTableSource)}); " +
           $"EastAsianDefaultContext={EastAsianDefaultContext} ({Describe(EastAsianDefaultContextSource)}); " +
           $"BalanceColumns={BalanceColumns} ({Describe(BalanceColumnsSource)}); " +
           $"BalanceSingleByteDoubleByteWidth={BalanceSingleByteDoubleByteWidth} " +
           $"({Describe(BalanceSingleByteDoubleByteWidthSource)})";

    /// <summary>
    /// Any provenance other than ExplicitFlag is reported as mode-default.
    /// </summary>
    private static string Describe(CompatProvenance provenance)
        => provenance == CompatProvenance.ExplicitFlag ? "explicit-flag" : "mode-default";
}
