
namespace Lornetec.Docx.Layout.Model;

/// <summary>
/// The format-neutral document tree. This is the seam between the WordprocessingML reader
/// and the layout engine: the reader produces it from XML; the engine consumes it and never sees XML.
/// </summary>
public sealed record DocumentModel
{
    /// <summary>
    /// Builds the model the reader hands to the layout engine; every property not taken here keeps
    /// its initializer default and is set through object initializers or with-expressions.
    /// </summary>
    public DocumentModel(
        string sourceName,
        IReadOnlyList<SectionModel> sections,
        IReadOnlyList<Diagnostic>? diagnostics = null)
    {
        // Rejects null, empty and whitespace-only names with an ArgumentException, so SourceName
        // is never blank on a model built through this constructor.
        ArgumentException.ThrowIfNullOrWhiteSpace(sourceName);
        // Checked before Count is read below, so a null list fails as ArgumentNullException naming
        // the parameter rather than as a NullReferenceException.
        ArgumentNullException.ThrowIfNull(sections);
        // Stored as given, without trimming; a name with surrounding spaces passes the check above
        // and is kept as it is.
        SourceName = sourceName;
        // A document with no sections would have nothing to draw; the engine treats that as a
        // malformed model, so an empty list is replaced with one default section.
        Sections = sections.Count == 0 ? [new SectionModel(PageSetup.DefaultPage, [])] : sections;
        // Null means "no diagnostics" and is equivalent to an empty list.
        Diagnostics = diagnostics ?? [];
    }

    /// <summary>
    /// The name of the package <see cref="Sections"/> and <see cref="Diagnostics"/> were read from.
    /// Must not be <see langword="null"/> or blank.
    /// </summary>
    public string SourceName { get; init; }

    /// <summary>
    /// The document split at section-property boundaries, in document order: each section
    /// holds its own blocks and its own <see cref="SectionModel.PageSetup"/>. The constructor replaces an
    /// empty list with one default section.
    /// </summary>
    public IReadOnlyList<SectionModel> Sections { get; init; }

    /// <summary>
    /// Tolerant-mode diagnostics recorded while reading <see cref="SourceName"/>, in document order.
    /// An empty list is the clean-load case.
    /// </summary>
    public IReadOnlyList<Diagnostic> Diagnostics { get; init; }

    /// <summary>
    /// The resolved numbering for the document's list marks, parsed from
    /// word/numbering.xml. A document without a numbering part keeps <see cref="NumberingDefinitions.Empty"/>.
    /// </summary>
    public NumberingDefinitions Numbering { get; init; } = NumberingDefinitions.Empty;

    /// <summary>
    /// The document default run, resolved from <c>styles.xml</c> doc defaults plus the normal character
    /// style (default rPr cascade). This is the root of the <c>w:rPr</c> cascade every run
    /// inherits from; a document without <c>styles.xml</c> keeps <see cref="RunProperties.Default"/>.
    /// </summary>
    public RunProperties DefaultRun { get; init; } = RunProperties.Default;

    /// <summary>
    /// The run the body line-number counters are formatted with (<c>w:lnNumType</c>).
    /// Defaults to <see cref="RunProperties.Default"/>.
    /// </summary>
    public RunProperties? LineNumberRun { get; init; } = RunProperties.Default;

    /// <summary>
    /// The document default tab interval in points, resolved from <c>word/settings.xml</c>'s
    /// <c>w:defaultTabStop</c>, defaulting to 36 pt (0.5 in).
    /// </summary>
    public double DefaultTabStop { get; init; } = 36.0;

    /// <summary>
    /// The raw <c>compatibilityMode</c> compatibility setting the document was authored with
    /// (e.g. <c>"14"</c> for Word 2010). Empty when the package carries no such setting. The layout
    /// consumes <see cref="EffectiveCompatibilityMode"/>.
    /// </summary>
    public string? CompatibilityMode { get; init; } = string.Empty;

    /// <summary>
    /// The Word major version in effect for layout: <see cref="CompatibilityMode"/> resolved by
    /// <see cref="ResolveCompatibilityMode"/>, mode 12 (Word 2007) when it is absent or unparsable.
    /// </summary>
    public int EffectiveCompatibilityMode => ResolveCompatibilityMode(CompatibilityMode);

    /// <summary>
    /// Resolves a raw compatibility-mode string to its effective major version: <see langword="null"/>
    /// or unparsable values are mode 12.
    /// </summary>
    internal static int ResolveCompatibilityMode(string? raw) =>
        Units.OoxmlMeasure.TryParseNumber(raw, out double mode) ? (int)mode : 12;

    /// <summary>
    /// The document-level OpenType features override: <see langword="true"/> forces the features on,
    /// <see langword="false"/> forces them off, and <see langword="null"/> leaves the
    /// compatibility-mode default in place.
    /// </summary>
    public bool? EnableOpenTypeFeatures { get; init; }

    /// <summary>
    /// The effective OpenType master switch: <see cref="EnableOpenTypeFeatures"/> when the
    /// document sets it, otherwise whether <see cref="EffectiveCompatibilityMode">this
    /// document's effective compatibility mode</see> is at least 15.
    /// </summary>
    public bool OpenTypeFeaturesEnabled =>
        ResolveOpenTypeFeatures(EnableOpenTypeFeatures, EffectiveCompatibilityMode);

    /// <summary>
    /// Resolves the OpenType features precedence for a given effective compatibility mode: an explicit
    /// <paramref name="enableOpenTypeFeatures"/> decision wins; otherwise mode ≥ 15
    /// defaults ON. Internal so the reader computes the same value before the model object exists.
    /// </summary>
    internal static bool ResolveOpenTypeFeatures(bool? enableOpenTypeFeatures, int effectiveMode) =>
        enableOpenTypeFeatures ?? effectiveMode >= 15;

    /// <summary>
    /// The document <c>w:font</c> table's <c>w:altName</c> groups: canonical
    /// family name to its group's alternate names in document order (the canonical name itself
    /// excluded). Empty when the part or the attribute is absent.
    /// </summary>
    public IReadOnlyDictionary<string, IReadOnlyList<string>> FontAltNames { get; init; } =
        System.Collections.ObjectModel.ReadOnlyDictionary<string, IReadOnlyList<string>>.Empty;

    /// <summary>
    /// The document's <c>word/fontTable.xml</c> font descriptors, keyed by font name.
    /// Empty when the part or the table is absent.
    /// </summary>
    internal IReadOnlyDictionary<string, FontDescriptor> FontDescriptors { get; init; } =
        System.Collections.ObjectModel.ReadOnlyDictionary<string, FontDescriptor>.Empty;

    /// <summary>
    /// The document's embedded <c>w:embedRegular/Bold/Italic/BoldItalic</c> font parts,
    /// one role tuple per embedded font name. Empty when the package carries
    /// no embedded fonts.
    /// </summary>
    internal IReadOnlyDictionary<string, EmbeddedFontFaces> EmbeddedFonts { get; init; } =
        System.Collections.ObjectModel.ReadOnlyDictionary<string, EmbeddedFontFaces>.Empty;

    /// <summary>
    /// The document's regular <c>word/footnotes.xml</c> entries keyed by their <c>w:id</c>.
    /// Separator and continuation-separator entries are excluded. Empty when the
    /// part is absent or carries only separators.
    /// </summary>
    public IReadOnlyDictionary<int, NoteModel> Footnotes { get; init; } =
        System.Collections.ObjectModel.ReadOnlyDictionary<int, NoteModel>.Empty;

    /// <summary>The footnote separator (<c>w:type="separator"</c>) blocks.</summary>
    public IReadOnlyList<DocumentBlock> FootnoteSeparator { get; init; }

    /// <summary>The document-level footnote properties (<c>w:footnotePr</c>).</summary>
    public NoteProperties FootnoteProperties { get; init; } = NoteProperties.Default;

    // The default body paragraph state; null on a minimal model.
    internal ParagraphModel? DefaultBodyParagraph { get; init; }

    /// <summary>
    /// The document's regular <c>word/endnotes.xml</c> entries keyed by <c>w:id</c>.
    /// </summary>
    public IReadOnlyDictionary<int, NoteModel> Endnotes { get; init; } =
        System.Collections.ObjectModel.ReadOnlyDictionary<int, NoteModel>.Empty;

    /// <summary>The endnote separator blocks.</summary>
    public IReadOnlyList<DocumentBlock> EndnoteSeparator { get; init; }

    /// <summary>
    /// True when the endnote separator is spliced into the body flow at the endnote
    /// reference's position.
    /// </summary>
    internal bool EndnoteSeparatorSplicedIntoBody { get; init; }

    /// <summary>
    /// The document-level endnote properties (<c>w:endnotePr</c>); by default placed
    /// at the document end and numbered in lower-case roman numerals.
    /// </summary>
    public NoteProperties EndnoteProperties { get; init; } = NoteProperties.Default with
    {
        Position = NotePosition.DocumentEnd,
        NumberFormat = NumberFormat.LowerRoman,
    };

    /// <summary>
    /// True when the document uses distinct headers and footers on even and odd pages
    /// (<c>w:evenAndOddHeaders</c>).
    /// </summary>
    public bool EvenAndOddHeaders { get; init; }

    /// <summary>
    /// True when page borders do not surround the header (<c>w:bordersDoNotSurroundHeader</c>).
    /// </summary>
    public bool BordersDoNotSurroundHeader { get; init; }

    /// <summary>
    /// True when page borders do not surround the footer (<c>w:bordersDoNotSurroundFooter</c>).
    /// </summary>
    public bool BordersDoNotSurroundFooter { get; init; }

    /// <summary>
    /// The document hyphenation switches.
    /// <see cref="HyphenationOptions.Disabled"/> turns automatic hyphenation off.
    /// </summary>
    public HyphenationOptions Hyphenation { get; init; } = HyphenationOptions.Disabled;

    /// <summary>
    /// Document-level <c>w:doNotUseHTMLParagraphAutoSpacing</c>: suppresses the
    /// web-authored paragraph auto spacing.
    /// </summary>
    public bool DoNotUseHtmlParagraphAutoSpacing { get; init; }

    /// <summary>
    /// Document-level <c>w:doNotExpandShiftReturn</c>: a justified line ending in a
    /// manual line break is not expanded.
    /// </summary>
    public bool DoNotExpandShiftReturn { get; init; }

    /// <summary>
    /// Document-level WordPerfect justification compatibility setting.
    /// </summary>
    public bool WordPerfectJustification { get; init; }

    /// <summary>
    /// Document-level East Asian layout compatibility setting.
    /// </summary>
    public bool UseEastAsianLayout { get; init; }

    /// <summary>
    /// Document-level <c>w:balanceSingleByteDoubleByteWidth</c>.
    /// </summary>
    public bool BalanceSingleByteDoubleByteWidth { get; init; }

    /// <summary>
    /// Document-level <c>w:noColumnBalance</c>: suppresses column-height
    /// equalization for multi-column sections.
    /// </summary>
    public bool NoColumnBalance { get; init; }

    /// <summary>
    /// Document-level <c>w:adjustLineHeightInTable</c>.
    /// </summary>
    public bool AdjustLineHeightInTable { get; init; }

    /// <summary>True when the document defaults to an East Asian layout context.</summary>
    public bool EastAsianDefaultContext { get; init; }

    /// <summary>Document-level punctuation spacing compression.</summary>
    public bool CompressPunctuationSpacing { get; init; }

    /// <summary>True when the document default run names an East Asian font.</summary>
    public bool EastAsianDefaultFont { get; init; }

    /// <summary>True when the document default East Asian font refers to the Latin theme font.</summary>
    internal bool EastAsianDefaultFontIsLatinThemeReference { get; init; }

    /// <summary>The document's table compatibility options.</summary>
    public TableCompatibilityOptions TableCompat { get; init; } = TableCompatibilityOptions.None;

    /// <summary>
    /// The document-scope math properties (<c>w:mathPr</c> in settings.xml).
    /// </summary>
    internal MathProperties Math { get; init; } = MathProperties.Default;

    /// <summary>
    /// The <c>w:background/@w:color</c> fill the document paints before any body content, as RGB.
    /// <see langword="null"/> when the package carries no background — the engine draws no
    /// background then.
    /// </summary>
    public ColorRgb? PageBackground { get; init; }

}
