/*
 * Turns a WordprocessingML property element into a StyleProperty object by looking up its
 * qualified name in one of nine name-to-creator tables. There is one table for each property
 * context: run, paragraph, table cell, table row, table, table exclusion, section, style
 * definition and content control. The static constructor fills every table once, before any public
 * method can run. Each public TryCreate method picks its table and passes it, with the element, to
 * the shared Create helper. Create calls the matching creator's From method and reports whether
 * the name was known. The same element name can therefore produce different property types
 * depending on which TryCreate method the caller uses.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Styles.Properties;

/// <summary>
/// Factory class for creating style property instances.
/// </summary>
public static class StylePropertyFactory
{
    /// <summary>
    /// Run-level creators, keyed by full qualified name (namespace plus local name), so W.shadow
    /// and W14.shadow resolve to the separate Shadow and Shadow2010 creators.
    /// </summary>
    private static readonly Dictionary<XName, Func<IReadOnlyXElement, StyleProperty>> RunPropertyCreators;
    /// <summary>
    /// Paragraph-level creators. Its spacing key builds ParagraphSpacing, while the run table
    /// builds RunSpacing for an element with the same name, which is why each context keeps its own
    /// table.
    /// </summary>
    private static readonly Dictionary<XName, Func<IReadOnlyXElement, StyleProperty>> ParagraphPropertyCreators;
    /// <summary>
    /// Table cell creators. Several keys, such as shd, textDirection and vAlign, share creators
    /// with other tables.
    /// </summary>
    private static readonly Dictionary<XName, Func<IReadOnlyXElement, StyleProperty>> TableCellPropertyCreators;
    /// <summary>
    /// Table row creators. Here jc builds TblJustification, not the Justification used by the
    /// paragraph table.
    /// </summary>
    private static readonly Dictionary<XName, Func<IReadOnlyXElement, StyleProperty>> TableRowPropertyCreators;
    /// <summary>
    /// Table-level creators, used only by TryCreateTableProperty.
    /// </summary>
    private static readonly Dictionary<XName, Func<IReadOnlyXElement, StyleProperty>> TablePropertyCreators;
    /// <summary>
    /// A subset of the table-level keys with the same creators. Names such as tblpPr, tblCaption or
    /// tblDescription are absent, so they miss here even though the table-level lookup accepts
    /// them.
    /// </summary>
    private static readonly Dictionary<XName, Func<IReadOnlyXElement, StyleProperty>> TableExclusionPropertyCreators;
    /// <summary>
    /// Section-level creators, used only by TryCreateSectionProperty.
    /// </summary>
    private static readonly Dictionary<XName, Func<IReadOnlyXElement, StyleProperty>> SectionPropertyCreators;
    /// <summary>
    /// Style definition creators. The hidden key here uses the same Hidden creator as the row
    /// table.
    /// </summary>
    private static readonly Dictionary<XName, Func<IReadOnlyXElement, StyleProperty>> StyleDefinitionPropertyCreators;
    /// <summary>
    /// Content control creators, all building Sdt-prefixed property types.
    /// </summary>
    private static readonly Dictionary<XName, Func<IReadOnlyXElement, StyleProperty>> SdtPropertyCreators;

    /// <summary>
    /// Try to create a run property.
    /// </summary>
    /// <param name="element">XML element.</param>
    /// <param name="property">The created property.</param>
    /// <returns>True if found.</returns>
    public static bool TryCreateRunProperty(IReadOnlyXElement element,
        [NotNullWhen(true)] out StyleProperty property)
    {
        // Delegates to Create with the run table. An unknown name gives false and a null property
        // rather than an exception.
        return Create(RunPropertyCreators, element, out property);
    }

    /// <summary>
    /// Try to create a paragraph property.
    /// </summary>
    /// <param name="element">XML element.</param>
    /// <param name="property">The created property.</param>
    /// <returns>True if found.</returns>
    public static bool TryCreateParagraphProperty(IReadOnlyXElement element,
        [NotNullWhen(true)] out StyleProperty property)
    {
        // Uses the paragraph table, so a w:jc element becomes Justification here but
        // TblJustification through the row or table methods.
        return Create(ParagraphPropertyCreators, element, out property);
    }

    /// <summary>
    /// Try to create a table cell property.
    /// </summary>
    /// <param name="element">XML element.</param>
    /// <param name="property">The created property.</param>
    /// <returns>True if found.</returns>
    public static bool TryCreateTableCellProperty(IReadOnlyXElement element,
        [NotNullWhen(true)] out StyleProperty property)
    {
        // Uses the cell table. A w:vAlign element resolves through the same VAlign creator as in
        // the section table.
        return Create(TableCellPropertyCreators, element, out property);
    }

    /// <summary>
    /// Try to create a table row property.
    /// </summary>
    /// <param name="element">XML element.</param>
    /// <param name="property">The created property.</param>
    /// <returns>True if found.</returns>
    public static bool TryCreateTableRowProperty(IReadOnlyXElement element,
        [NotNullWhen(true)] out StyleProperty property)
    {
        // Uses the row table. A w:hidden element resolves through the same Hidden creator as in
        // the style definition table.
        return Create(TableRowPropertyCreators, element, out property);
    }

    /// <summary>
    /// Try to create a table exclusion property.
    /// </summary>
    /// <param name="element">XML element.</param>
    /// <param name="property">The created property.</param>
    /// <returns>True if found.</returns>
    public static bool TryCreateTableExclusionProperty(IReadOnlyXElement element,
        [NotNullWhen(true)] out StyleProperty property)
    {
        // Uses the exclusion table. An element such as w:tblCaption returns false here, although
        // TryCreateTableProperty accepts it.
        return Create(TableExclusionPropertyCreators, element, out property);
    }

    /// <summary>
    /// Try to create a table property.
    /// </summary>
    /// <param name="element">XML element.</param>
    /// <param name="property">The created property.</param>
    /// <returns>True if found.</returns>
    public static bool TryCreateTableProperty(IReadOnlyXElement element,
        [NotNullWhen(true)] out StyleProperty property)
    {
        // Uses the full table-level table, which holds every key of the exclusion table plus the
        // positioning, overlap, banding, caption and description keys.
        return Create(TablePropertyCreators, element, out property);
    }

    /// <summary>
    /// Try to create a section property.
    /// </summary>
    /// <param name="element">XML element.</param>
    /// <param name="property">The created property.</param>
    /// <returns>True if found.</returns>
    public static bool TryCreateSectionProperty(IReadOnlyXElement element,
        [NotNullWhen(true)] out StyleProperty property)
    {
        // Uses the section table. A w:bidi element here resolves through the same Bidi creator as
        // in the paragraph table.
        return Create(SectionPropertyCreators, element, out property);
    }

    /// <summary>
    /// Try to create a style definition property.
    /// </summary>
    /// <param name="element">XML element.</param>
    /// <param name="property">The created property.</param>
    /// <returns>True if found.</returns>
    public static bool TryCreateStyleDefinitionProperty(IReadOnlyXElement element,
        [NotNullWhen(true)] out StyleProperty property)
    {
        // Uses the style definition table, whose keys describe the style itself, such as name,
        // basedOn and uiPriority.
        return Create(StyleDefinitionPropertyCreators, element, out property);
    }

    /// <summary>
    /// Try to create a structured document tag property.
    /// </summary>
    /// <param name="element">XML element.</param>
    /// <param name="property">The created property.</param>
    /// <returns>True if found.</returns>
    public static bool TryCreateSdtProperty(IReadOnlyXElement element,
        [NotNullWhen(true)] out StyleProperty property)
    {
        // Uses the content control table. Names from any other context return false.
        return Create(SdtPropertyCreators, element, out property);
    }

    /// <summary>
    /// Runs once, before the first access to any member of the class, so every table is populated
    /// before a TryCreate call can reach Create. The tables are only read afterwards in this class.
    /// </summary>
    static StylePropertyFactory()
    {
        // Index initializers assign through the dictionary's setter, so a repeated key would
        // replace the earlier creator instead of throwing. Method groups such as Bold.From become
        // delegates that Create invokes later, once per element; no property is built here.
        RunPropertyCreators = new Dictionary<XName, Func<IReadOnlyXElement, StyleProperty>>
        {
            [XNames.W.rFonts] = RFonts.From,
            [XNames.W.b] = Bold.From,
            [XNames.W.bCs] = BoldComplexScript.From,
            [XNames.W.i] = Italic.From,
            [XNames.W.iCs] = ItalicComplexScript.From,
            [XNames.W.caps] = Caps.From,
            [XNames.W.smallCaps] = SmallCaps.From,
            [XNames.W.strike] = Strike.From,
            [XNames.W.dstrike] = Dstrike.From,
            [XNames.W.outline] = Outline.From,
            [XNames.W.shadow] = Shadow.From,
            [XNames.W.emboss] = Emboss.From,
            [XNames.W.imprint] = Imprint.From,
            [XNames.W.noProof] = NoProof.From,
            [XNames.W.snapToGrid] = SnapToGrid.From,
            [XNames.W.vanish] = Vanish.From,
            [XNames.W.webHidden] = WebHidden.From,
            [XNames.W.color] = Color.From,
            [XNames.W.spacing] = RunSpacing.From,
            [XNames.W.w] = Width.From,
            [XNames.W.kern] = Kern.From,
            [XNames.W.position] = Position.From,
            [XNames.W.sz] = Sz.From,
            [XNames.W.szCs] = SzCs.From,
            [XNames.W.highlight] = Highlight.From,
            [XNames.W.u] = Underline.From,
            [XNames.W.effect] = Effect.From,
            [XNames.W.bdr] = Bdr.From,
            [XNames.W.shd] = Shd.From,
            [XNames.W.fitText] = FitText.From,
            [XNames.W.vertAlign] = VertAlign.From,
            [XNames.W.rtl] = Rtl.From,
            [XNames.W.cs] = ComplexScript.From,
            [XNames.W.em] = Em.From,
            [XNames.W.lang] = Lang.From,
            [XNames.W.eastAsianLayout] = EastAsianLayout.From,
            [XNames.W.specVanish] = SpecVanish.From,
            [XNames.W.oMath] = OMath.From,

            // Word 2010 namespace
            [XNames.W14.glow] = Glow.From,
            [XNames.W14.shadow] = Shadow2010.From,
            [XNames.W14.reflection] = Reflection.From,
            [XNames.W14.textOutline] = TextOutline.From,
            [XNames.W14.textFill] = TextFill.From,
            [XNames.W14.scene3d] = Scene3d.From,
            [XNames.W14.props3d] = Props3d.From,
            [XNames.W14.ligatures] = Ligatures.From,
            [XNames.W14.numForm] = NumForm.From,
            [XNames.W14.numSpacing] = NumSpacing.From,
            [XNames.W14.stylisticSets] = StylisticSets.From,
            [XNames.W14.cntxtAlts] = CntxtAlts.From
        };

        // Several keys here share creators with other tables: shd, snapToGrid, textDirection,
        // cnfStyle, divId and bidi. Only spacing and jc get paragraph-specific types.
        ParagraphPropertyCreators = new Dictionary<XName, Func<IReadOnlyXElement, StyleProperty>>
        {
            [XNames.W.keepNext] = KeepNext.From,
            [XNames.W.keepLines] = KeepLines.From,
            [XNames.W.pageBreakBefore] = PageBreakBefore.From,
            [XNames.W.framePr] = FramePr.From,
            [XNames.W.widowControl] = WidowControl.From,
            [XNames.W.numPr] = NumPr.From,
            [XNames.W.suppressLineNumbers] = SuppressLineNumbers.From,
            [XNames.W.pBdr] = PBdr.From,
            [XNames.W.shd] = Shd.From,
            [XNames.W.tabs] = Tabs.From,
            [XNames.W.suppressAutoHyphens] = SuppressAutoHyphens.From,
            [XNames.W.kinsoku] = Kinsoku.From,
            [XNames.W.wordWrap] = WordWrap.From,
            [XNames.W.overflowPunct] = OverflowPunct.From,
            [XNames.W.topLinePunct] = TopLinePunct.From,
            [XNames.W.autoSpaceDE] = AutoSpaceDe.From,
            [XNames.W.autoSpaceDN] = AutoSpaceDn.From,
            [XNames.W.bidi] = Bidi.From,
            [XNames.W.adjustRightInd] = AdjustRightInd.From,
            [XNames.W.snapToGrid] = SnapToGrid.From,
            [XNames.W.spacing] = ParagraphSpacing.From,
            [XNames.W.ind] = Indent.From,
            [XNames.W.contextualSpacing] = ContextualSpacing.From,
            [XNames.W.mirrorIndents] = MirrorIndents.From,
            [XNames.W.suppressOverlap] = SuppressOverlap.From,
            [XNames.W.jc] = Justification.From,
            [XNames.W.textDirection] = TextDirection.From,
            [XNames.W.textAlignment] = TextAlignment.From,
            [XNames.W.textboxTightWrap] = TextboxTightWrap.From,
            [XNames.W.outlineLvl] = OutlineLvl.From,
            [XNames.W.divId] = DivId.From,
            [XNames.W.cnfStyle] = CnfStyle.From,

            // Word 2013 namespace
            [XNames.W15.collapsed] = Collapsed.From
        };

        // cnfStyle appears in the paragraph, cell and row tables, each mapped to CnfStyle.From, so
        // the result type does not depend on which of those methods is used.
        TableCellPropertyCreators = new Dictionary<XName, Func<IReadOnlyXElement, StyleProperty>>
        {
            [XNames.W.cnfStyle] = CnfStyle.From,
            [XNames.W.tcW] = TcWidth.From,
            [XNames.W.gridSpan] = GridSpan.From,
            [XNames.W.hMerge] = HMerge.From,
            [XNames.W.vMerge] = VMerge.From,
            [XNames.W.tcBorders] = TcBorders.From,
            [XNames.W.shd] = Shd.From,
            [XNames.W.noWrap] = NoWrap.From,
            [XNames.W.tcMar] = TcMar.From,
            [XNames.W.textDirection] = TextDirection.From,
            [XNames.W.tcFitText] = TcFitText.From,
            [XNames.W.vAlign] = VAlign.From,
            [XNames.W.hideMark] = HideMark.From,
            [XNames.W.headers] = Headers.From
        };

        // Row-specific sizing and grid keys, such as gridBefore, wAfter and trHeight, live only in
        // this table. tblCellSpacing and jc are shared with the table-level table.
        TableRowPropertyCreators = new Dictionary<XName, Func<IReadOnlyXElement, StyleProperty>>
        {
            [XNames.W.cnfStyle] = CnfStyle.From,
            [XNames.W.divId] = DivId.From,
            [XNames.W.gridBefore] = GridBefore.From,
            [XNames.W.gridAfter] = GridAfter.From,
            [XNames.W.wBefore] = WBefore.From,
            [XNames.W.wAfter] = WAfter.From,
            [XNames.W.cantSplit] = CantSplit.From,
            [XNames.W.trHeight] = TrHeight.From,
            [XNames.W.tblHeader] = TblHeader.From,
            [XNames.W.tblCellSpacing] = TblCellSpacing.From,
            [XNames.W.jc] = TblJustification.From,
            [XNames.W.hidden] = Hidden.From
        };

        // tblW, jc, tblInd, tblBorders, shd, tblLayout, tblCellMar and tblLook are repeated with
        // the same creators in the exclusion table below. A new shared key must be added to both
        // tables to be accepted by both methods.
        TablePropertyCreators = new Dictionary<XName, Func<IReadOnlyXElement, StyleProperty>>
        {
            [XNames.W.tblpPr] = TblPPr.From,
            [XNames.W.tblOverlap] = TblOverlap.From,
            [XNames.W.bidiVisual] = BidiVisual.From,
            [XNames.W.tblStyleRowBandSize] = TblStyleRowBandSize.From,
            [XNames.W.tblStyleColBandSize] = TblStyleColBandSize.From,
            [XNames.W.tblW] = TblW.From,
            [XNames.W.jc] = TblJustification.From,
            [XNames.W.tblCellSpacing] = TblCellSpacing.From,
            [XNames.W.tblInd] = TblInd.From,
            [XNames.W.tblBorders] = TblBorders.From,
            [XNames.W.shd] = Shd.From,
            [XNames.W.tblLayout] = TblLayout.From,
            [XNames.W.tblCellMar] = TblCellMar.From,
            [XNames.W.tblLook] = TblLook.From,
            [XNames.W.tblCaption] = TblCaption.From,
            [XNames.W.tblDescription] = TblDescription.From
        };

        // Each entry matches the creator used for the same key in the table-level table.
        TableExclusionPropertyCreators = new Dictionary<XName, Func<IReadOnlyXElement, StyleProperty>>
        {
            [XNames.W.tblW] = TblW.From,
            [XNames.W.jc] = TblJustification.From,
            [XNames.W.tblInd] = TblInd.From,
            [XNames.W.tblBorders] = TblBorders.From,
            [XNames.W.shd] = Shd.From,
            [XNames.W.tblLayout] = TblLayout.From,
            [XNames.W.tblCellMar] = TblCellMar.From,
            [XNames.W.tblLook] = TblLook.From
        };

        // w:type maps to SectionType. vAlign, textDirection and bidi reuse the creators registered
        // in the cell and paragraph tables.
        SectionPropertyCreators = new Dictionary<XName, Func<IReadOnlyXElement, StyleProperty>>
        {
            [XNames.W.footnotePr] = FootnotePr.From,
            [XNames.W.endnotePr] = EndnotePr.From,
            [XNames.W.type] = SectionType.From,
            [XNames.W.pgSz] = PgSz.From,
            [XNames.W.pgMar] = PgMar.From,
            [XNames.W.paperSrc] = PaperSrc.From,
            [XNames.W.pgBorders] = PgBorders.From,
            [XNames.W.lnNumType] = LnNumType.From,
            [XNames.W.pgNumType] = PgNumType.From,
            [XNames.W.cols] = Cols.From,
            [XNames.W.formProt] = FormProt.From,
            [XNames.W.vAlign] = VAlign.From,
            [XNames.W.noEndnote] = NoEndnote.From,
            [XNames.W.titlePg] = TitlePg.From,
            [XNames.W.textDirection] = TextDirection.From,
            [XNames.W.bidi] = Bidi.From,
            [XNames.W.rtlGutter] = RtlGutter.From,
            [XNames.W.docGrid] = DocGrid.From,
            [XNames.W.printerSettings] = PrinterSettings.From
        };

        // hidden is the only key here that also appears in another table, the row table, with the
        // same Hidden creator.
        StyleDefinitionPropertyCreators = new Dictionary<XName, Func<IReadOnlyXElement, StyleProperty>>
        {
            [XNames.W.name] = Name.From,
            [XNames.W.aliases] = Aliases.From,
            [XNames.W.basedOn] = BasedOn.From,
            [XNames.W.next] = Next.From,
            [XNames.W.link] = Link.From,
            [XNames.W.autoRedefine] = AutoRedefine.From,
            [XNames.W.hidden] = Hidden.From,
            [XNames.W.uiPriority] = UiPriority.From,
            [XNames.W.semiHidden] = SemiHidden.From,
            [XNames.W.unhideWhenUsed] = UnhideWhenUsed.From,
            [XNames.W.qFormat] = QFormat.From,
            [XNames.W.locked] = Locked.From,
            [XNames.W.personal] = Personal.From,
            [XNames.W.personalCompose] = PersonalCompose.From,
            [XNames.W.personalReply] = PersonalReply.From,
            [XNames.W.rsid] = Rsid.From
        };

        // W.@lock uses the C# verbatim prefix because lock is a keyword; it refers to the XNames.W
        // member named lock.
        SdtPropertyCreators = new Dictionary<XName, Func<IReadOnlyXElement, StyleProperty>>
        {
            [XNames.W.alias] = SdtAlias.From,
            [XNames.W.tag] = SdtTag.From,
            [XNames.W.id] = SdtId.From,
            [XNames.W.@lock] = SdtLock.From,
            [XNames.W.placeholder] = SdtPlaceholder.From,
            [XNames.W.temporary] = SdtTemporary.From,
            [XNames.W.showingPlcHdr] = SdtShowingPlaceholder.From,
            [XNames.W.dataBinding] = SdtDataBinding.From,
            [XNames.W.label] = SdtLabel.From,
            [XNames.W.tabIndex] = SdtTabIndex.From
        };
    }

    /// <summary>
    /// Shared lookup behind every TryCreate method. It keeps no state and only reads the table it
    /// is given, so the table chosen by the caller fully decides the outcome.
    /// </summary>
    private static bool Create(Dictionary<XName, Func<IReadOnlyXElement, StyleProperty>> creators,
        IReadOnlyXElement element, [NotNullWhen(true)] out StyleProperty property)
    {
        // XName equality compares both namespace and local name, so an element with a known local
        // name in another namespace misses. Reading Name on a null element throws before the
        // lookup.
        if (creators.TryGetValue(element.Name, out Func<IReadOnlyXElement, StyleProperty> propertyCreator))
        {
            // Any exception from the creator propagates to the caller instead of becoming a false
            // return. True is reached only after the creator has returned.
            property = propertyCreator(element);
            return true;
        }

        // The out parameter must be assigned on every path, so a miss sets it to null. For
        // example, an unrecognised run child yields false with a null property.
        property = null;
        return false;
    }
}
