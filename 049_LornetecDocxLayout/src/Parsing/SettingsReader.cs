/*
 * Reads document-wide layout settings from a Word package and turns each one into a plain value or
 * a small options record for the layout engine. The sources are the settings part and the
 * docDefaults run properties of the styles part. Most readers take the main document part, which
 * may be null, and walk a null-conditional chain of parts and child elements, so a missing link
 * yields that reader's default rather than an exception. On/off elements count as enabled only
 * when they are present and OoxmlToken.IsOn accepts them, and enumerated or numeric values are
 * mapped with fallbacks. The footnote and endnote readers layer section-level properties over the
 * settings-level ones and add unsupported values to the caller's diagnostics list. The only state
 * shared between calls is the read-only font-name set.
 */
using Lornetec.Docx.Layout.Model;
using Lornetec.Docx.Layout.Units;

using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;

using M = DocumentFormat.OpenXml.Math;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Lornetec.Docx.Layout.Parsing;

/// <summary>
/// Reads the slice of settings.xml (and the docDefaults of styles.xml) that this engine consumes.
/// </summary>
internal static class SettingsReader
{
    /// <summary>
    /// Case-insensitive set of font names that count as Chinese or Japanese even though they are
    /// spelled in Latin letters. IsChineseOrJapaneseFontName checks it only after its code-point
    /// scan finds no CJK character, and looks up the trimmed name, so " SimSun " with spaces also
    /// matches.
    /// </summary>
    private static readonly HashSet<string> CuratedCjkFontNames = new(StringComparer.OrdinalIgnoreCase)
    {
        "SimSun",
        "NSimSun",
        "SimHei",
        "FangSong",
        "KaiTi",
        "FangSong_GB2312",
        "KaiTi_GB2312",
        "Microsoft YaHei",
        "Microsoft YaHei UI",
        "DengXian",
        "DengXian Light",
        "MingLiU",
        "PMingLiU",
        "MingLiU_HKSCS",
        "DFKai-SB",
        "Microsoft JhengHei",
        "Microsoft JhengHei UI",
        "MS Mincho",
        "MS PMincho",
        "MS Gothic",
        "MS PGothic",
        "MS UI Gothic",
        "Meiryo",
        "Meiryo UI",
        "Yu Gothic",
        "Yu Gothic UI",
        "Yu Mincho",
        "HGSoeiKakugothicUB"
    };

    /// <summary>
    /// Builds the per-run hyphenation policy from w:settings (§17.15.1.64 autoHyphenation, §17.15.1.60 hyphenationZone, §17.15.1.62 consecutiveHyphenLimit) and the default language. With auto-hyphenation absent the policy is <see cref="HyphenationOptions.Disabled"/>.
    /// </summary>
    public static HyphenationOptions ReadHyphenationOptions(MainDocumentPart? mainPart)
    {
        // Every step is null-conditional, so a missing main part, settings part or settings root
        // leaves settings null and the method returns Disabled below.
        W.Settings? settings = mainPart?.DocumentSettingsPart?.Settings;
        W.AutoHyphenation? auto = settings?.GetFirstChild<W.AutoHyphenation>();
        // An autoHyphenation element that is present but switched off is handled the same as an
        // absent one, so none of the other hyphenation settings are read in either case.
        if (auto is null || !OoxmlToken.IsOn(auto))
        {
            return HyphenationOptions.Disabled;
        }

        // The zone stays raw text here; UniversalMeasureToPoints converts it to points and
        // receives 18.0 as the fallback for a missing value.
        string? zone = settings?.GetFirstChild<W.HyphenationZone>()?.Val?.InnerText;
        // A missing or non-numeric limit becomes 0 through the ??, and Math.Max clamps negatives,
        // so the limit is never below 0. For example, if LenientInt yields -3 the limit is 0, and
        // "2" gives 2.
        int limit = Math.Max(0, OoxmlToken.LenientInt(settings?.GetFirstChild<W.ConsecutiveHyphenLimit>()?.Val?.InnerText) ?? 0);
        // Like autoHyphenation above, this flag is true only when the element exists and is
        // switched on.
        W.DoNotHyphenateCaps? doNotHyphenateCaps = settings?.GetFirstChild<W.DoNotHyphenateCaps>();

        return new HyphenationOptions
        {
            AutoHyphenation = true,
            HyphenationZone = OoxmlMeasure.UniversalMeasureToPoints(zone, 18.0),
            ConsecutiveHyphenLimit = limit,
            DoNotHyphenateCaps = doNotHyphenateCaps is not null && OoxmlToken.IsOn(doNotHyphenateCaps),
            Language = DefaultLanguage(mainPart)
        };
    }

    /// <summary>The default language from docDefaults' rPrDefault (§17.7.5): the effective language for runs with no run-level w:lang, and the per-language resolution base.</summary>
    internal static string? ReadDefaultLanguage(W.Styles? styles)
    {
        // Only the val attribute of w:lang is read; the eastAsia and bidi attributes of the same
        // element are ignored. Null comes back when styles, docDefaults, rPrDefault, its rPr or
        // w:lang is missing, or when val is unset.
        return styles?.DocDefaults?.RunPropertiesDefault?.GetFirstChild<W.RunPropertiesBaseStyle>()?.GetFirstChild<W.Languages>()?.Val?.Value;
    }

    private static string? DefaultLanguage(MainDocumentPart? mainPart)
    {
        // Resolves the styles root from the package so ReadHyphenationOptions can use the same
        // lookup that ReadDefaultLanguage exposes for an already-loaded styles element.
        return ReadDefaultLanguage(mainPart?.StyleDefinitionsPart?.Styles);
    }

    /// <summary>Whether the document exercises East Asian context: docDefaults carries a <c>w:eastAsia</c> font (or East Asian theme font) and a CJK East Asian language tag.</summary>
    public static bool ReadEastAsianDefaultContext(MainDocumentPart? mainPart)
    {
        // Only docDefaults is inspected, so fonts or languages set in named styles or directly on
        // runs do not change the result.
        W.RunPropertiesBaseStyle? rpr = mainPart?.StyleDefinitionsPart?.Styles?.DocDefaults?.RunPropertiesDefault?.GetFirstChild<W.RunPropertiesBaseStyle>();
        if (rpr is null)
        {
            return false;
        }

        W.RunFonts? fonts = rpr.GetFirstChild<W.RunFonts>();
        // Either an explicit eastAsia font name or an eastAsiaTheme reference is enough here.
        // Unlike ReadEastAsianDefaultFont, the name is not checked with
        // IsChineseOrJapaneseFontName.
        bool eastAsianFont = fonts is not null && (fonts.EastAsia?.Value is not null || fonts.EastAsiaTheme is not null);
        string? eaLang = rpr.GetFirstChild<W.Languages>()?.EastAsia?.Value;
        // Both tests must pass. An eastAsia font together with w:lang eastAsia="ja-JP" gives true,
        // but the same font with no eastAsia language gives false.
        return eastAsianFont && IsEastAsianLanguageTag(eaLang);
    }

    /// <summary>Whether w:characterSpacingControl is compressPunctuation or compressPunctuationAndJapaneseKana (§17.15.1.91). Absent, it is off.</summary>
    public static bool ReadCompressPunctuationSpacing(MainDocumentPart? mainPart)
    {
        // A missing element leaves mode null and gives false. Any value other than the two
        // compress modes, such as DoNotCompress, also gives false.
        EnumValue<W.CharacterSpacingValues>? mode = mainPart?.DocumentSettingsPart?.Settings?.GetFirstChild<W.CharacterSpacingControl>()?.Val;
        return mode is not null && (mode.Value == W.CharacterSpacingValues.CompressPunctuation || mode.Value == W.CharacterSpacingValues.CompressPunctuationAndJapaneseKana);
    }

    /// <summary>Whether docDefaults declares an East Asian default font: any <c>w:eastAsiaTheme</c> reference (§17.3.2.26), or a <c>w:eastAsia</c> name that <see cref="IsChineseOrJapaneseFontName"/> accepts.</summary>
    public static bool ReadEastAsianDefaultFont(MainDocumentPart? mainPart)
    {
        // Uses the same docDefaults path as ReadEastAsianDefaultContext but ignores the language
        // tags completely.
        W.RunFonts? fonts = mainPart?.StyleDefinitionsPart?.Styles?.DocDefaults?.RunPropertiesDefault?.GetFirstChild<W.RunPropertiesBaseStyle>()?.GetFirstChild<W.RunFonts>();
        if (fonts is null)
        {
            return false;
        }

        // Any theme reference counts, whichever slot it names;
        // ReadEastAsianDefaultFontIsLatinThemeReference is the method that tells those slots
        // apart. Without a theme reference, the explicit eastAsia name must pass the CJK name
        // test, and a missing name fails it.
        return fonts.EastAsiaTheme is null
            ? IsChineseOrJapaneseFontName(fonts.EastAsia?.Value)
            : true;
    }

    /// <summary>Whether docDefaults' East Asian font is a <c>w:eastAsiaTheme</c> reference to a non-East-Asian (Latin) theme slot.</summary>
    public static bool ReadEastAsianDefaultFontIsLatinThemeReference(MainDocumentPart? mainPart)
    {
        W.RunFonts? fonts = mainPart?.StyleDefinitionsPart?.Styles?.DocDefaults?.RunPropertiesDefault?.GetFirstChild<W.RunPropertiesBaseStyle>()?.GetFirstChild<W.RunFonts>();
        // This is null when either the fonts element or its eastAsiaTheme attribute is absent, and
        // in that case the result is false.
        EnumValue<W.ThemeFontValues>? eastAsiaTheme = fonts?.EastAsiaTheme;
        // ThemeFonts.IsEastAsianToken classifies the attribute's raw text. The result is true only
        // for a reference that is present and that this test rejects as East Asian.
        return eastAsiaTheme is not null && !ThemeFonts.IsEastAsianToken(OoxmlToken.RawText(eastAsiaTheme));
    }

    /// <summary>Whether <paramref name="name"/> is a Chinese or Japanese font name: it contains a CJK code point (CJK symbols and punctuation, kana, Extension A, unified and compatibility ideographs, fullwidth forms) or is one of the curated Chinese/Japanese font names (case-insensitive, trimmed).</summary>
    internal static bool IsChineseOrJapaneseFontName(string? name)
    {
        // Null, empty and whitespace-only names are rejected first, so neither the scan nor the
        // set lookup sees them.
        if (string.IsNullOrWhiteSpace(name))
        {
            return false;
        }

        // One matching character anywhere in the name is enough; a name mixing Latin letters with
        // a single kana returns true at that character. The loop examines UTF-16 code units, so
        // ideographs outside the Basic Multilingual Plane arrive as surrogates and fall outside
        // every range below.
        foreach (char c in name)
        {
            if (c is >= '\u3000' and <= '\u30FF' // CJK symbols and punctuation, hiragana, katakana
                or >= '\u3400' and <= '\u4DBF' // CJK unified ideographs extension A
                or >= '\u4E00' and <= '\u9FFF' // CJK unified ideographs
                or >= '\uF900' and <= '\uFAFF' // CJK compatibility ideographs
                or >= '\uFF00' and <= '\uFF60') // fullwidth forms
            {
                return true;
            }
        }

        // Reached only when no CJK code unit was found. Trimming removes the effect of surrounding
        // spaces, and the set's comparer removes the effect of case.
        return CuratedCjkFontNames.Contains(name.Trim());
    }

    /// <summary>Whether a lang tag names a CJK locale (zh-*/ja-*/ko-*).</summary>
    private static bool IsEastAsianLanguageTag(string? tag)
    {
        // The match uses only the leading letters, compared case-insensitively, so "zh-CN",
        // "ja-JP", "ko-KR" and "ZH-tw" all match. A null tag gives false.
        return tag is not null
            && (tag.StartsWith("zh", StringComparison.OrdinalIgnoreCase)
                || tag.StartsWith("ja", StringComparison.OrdinalIgnoreCase)
                || tag.StartsWith("ko", StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>Whether w:evenAndOddHeaders is enabled (§17.15.1.37): even pages select the even header/footer reference, odd pages the default.</summary>
    public static bool ReadEvenAndOddHeaders(MainDocumentPart? mainPart)
    {
        // This and the other settings-level flags below share one pattern: true only when the
        // element is present under w:settings and IsOn accepts it.
        W.EvenAndOddHeaders? element = mainPart?.DocumentSettingsPart?.Settings?.GetFirstChild<W.EvenAndOddHeaders>();
        return element is not null && OoxmlToken.IsOn(element);
    }

    /// <summary>Whether w:bordersDoNotSurroundHeader is enabled (§17.15.1.9): page borders do not enclose the header.</summary>
    public static bool ReadBordersDoNotSurroundHeader(MainDocumentPart? mainPart)
    {
        // A missing settings part or element gives false, the same as an explicit off value.
        W.BordersDoNotSurroundHeader? element = mainPart?.DocumentSettingsPart?.Settings?.GetFirstChild<W.BordersDoNotSurroundHeader>();
        return element is not null && OoxmlToken.IsOn(element);
    }

    /// <summary>Whether w:bordersDoNotSurroundFooter is enabled (§17.15.1.8): page borders do not enclose the footer.</summary>
    public static bool ReadBordersDoNotSurroundFooter(MainDocumentPart? mainPart)
    {
        // Same presence-and-on test as the header flag above, applied to the footer element.
        W.BordersDoNotSurroundFooter? element = mainPart?.DocumentSettingsPart?.Settings?.GetFirstChild<W.BordersDoNotSurroundFooter>();
        return element is not null && OoxmlToken.IsOn(element);
    }

    /// <summary>Whether w:embedTrueTypeFonts is on (§17.15.1.28): TrueType fonts are embedded in the document.</summary>
    public static bool ReadEmbedTrueTypeFonts(MainDocumentPart? mainPart)
    {
        // Only the flag is read; which fonts are actually embedded is not examined here.
        W.EmbedTrueTypeFonts? element = mainPart?.DocumentSettingsPart?.Settings?.GetFirstChild<W.EmbedTrueTypeFonts>();
        return element is not null && OoxmlToken.IsOn(element);
    }

    /// <summary>Reads the table compatibility flags from w:compat (§17.15.1.18).</summary>
    public static TableCompatibilityOptions ReadTableCompatibilityOptions(MainDocumentPart? mainPart)
    {
        // Without w:compat, every table flag is off through TableCompatibilityOptions.None.
        W.Compatibility? compat = mainPart?.DocumentSettingsPart?.Settings?.GetFirstChild<W.Compatibility>();
        if (compat is null)
        {
            return TableCompatibilityOptions.None;
        }
        // This local helper captures compat, so each flag is taken as the first child of that one
        // compat element. A flag that is present but switched off reads as false.
        bool IsSet<T>() where T : W.OnOffType
        {
            T? el = compat.GetFirstChild<T>();
            return el is not null && OoxmlToken.IsOn(el);
        }
        return new TableCompatibilityOptions
        {
            GrowAutofit = IsSet<W.GrowAutofit>(),
            LayoutRawTableWidth = IsSet<W.LayoutRawTableWidth>(),
            DoNotAutofitConstrainedTables = IsSet<W.DoNotAutofitConstrainedTables>()
        };
    }

    /// <summary>
    /// Reads the document's compatibility mode (the compatibilityMode compat setting in w:compat). The raw value (e.g. "15" for Word 2013+) is returned, or an empty string when absent.
    /// </summary>
    public static string ReadCompatibilityMode(MainDocumentPart? mainPart)
    {
        W.Compatibility? compatibility = mainPart?.DocumentSettingsPart?.Settings?.GetFirstChild<W.Compatibility>();
        // The compatSetting is found by an exact, case-sensitive comparison of its name
        // attribute's raw text, and its uri attribute is not checked. When names repeat, only the
        // first match is used.
        W.CompatibilitySetting? setting = compatibility?.Elements<W.CompatibilitySetting>().FirstOrDefault(cs => OoxmlToken.RawText(cs.Name) == "compatibilityMode");
        // A missing setting, or one with no val, returns the empty string instead of null.
        return OoxmlToken.RawText(setting?.Val) ?? string.Empty;
    }

    /// <summary>
    /// Reads the enableOpenTypeFeatures compat setting. Absent → null (caller defaults); 1/true/on → true; any other value → false.
    /// </summary>
    public static bool? ReadEnableOpenTypeFeatures(MainDocumentPart? mainPart)
    {
        W.Compatibility? compatibility = mainPart?.DocumentSettingsPart?.Settings?.GetFirstChild<W.Compatibility>();
        // The lookup matches ReadCompatibilityMode: an exact name match, and only the first such
        // setting is used.
        W.CompatibilitySetting? setting = compatibility?.Elements<W.CompatibilitySetting>().FirstOrDefault(cs => OoxmlToken.RawText(cs.Name) == "enableOpenTypeFeatures");
        string? value = OoxmlToken.RawText(setting?.Val);
        // The comparison is case-sensitive. "1", "true" and "on" give true; "0", "false" or "TRUE"
        // give false; null comes back only when no setting supplied a value.
        switch (value)
        {
            case null:
                return null;
            case "1":
            case "true":
            case "on":
                return true;
            default:
                return false;
        }
    }

    /// <summary>Whether w:doNotUseHTMLParagraphAutoSpacing is enabled in w:compat.</summary>
    public static bool ReadDoNotUseHtmlParagraphAutoSpacing(MainDocumentPart? mainPart)
    {
        // The flags from here on are looked up only inside w:compat; the same element placed
        // directly under w:settings is not seen.
        W.DoNotUseHTMLParagraphAutoSpacing? el = mainPart?.DocumentSettingsPart?.Settings?.GetFirstChild<W.Compatibility>()?.GetFirstChild<W.DoNotUseHTMLParagraphAutoSpacing>();
        return el is not null && OoxmlToken.IsOn(el);
    }

    /// <summary>Whether w:doNotExpandShiftReturn is enabled in w:compat: lines ending in a shift-return are not expanded when justified.</summary>
    public static bool ReadDoNotExpandShiftReturn(MainDocumentPart? mainPart)
    {
        // true only when the element is present inside w:compat and switched on; an explicit off
        // value reads like absence.
        W.DoNotExpandShiftReturn? el = mainPart?.DocumentSettingsPart?.Settings?.GetFirstChild<W.Compatibility>()?.GetFirstChild<W.DoNotExpandShiftReturn>();
        return el is not null && OoxmlToken.IsOn(el);
    }

    /// <summary>Whether w:wordPerfectJustification is enabled in w:compat: justification follows WordPerfect's variant.</summary>
    public static bool ReadWordPerfectJustification(MainDocumentPart? mainPart)
    {
        // Same compat-child pattern: absence or an off value gives false.
        W.WordPerfectJustification? el = mainPart?.DocumentSettingsPart?.Settings?.GetFirstChild<W.Compatibility>()?.GetFirstChild<W.WordPerfectJustification>();
        return el is not null && OoxmlToken.IsOn(el);
    }

    /// <summary>Whether w:useFELayout is enabled in w:compat (East Asian layout).</summary>
    public static bool ReadUseEastAsianLayout(MainDocumentPart? mainPart)
    {
        // The SDK type UseFarEastLayout is the class for w:useFELayout.
        W.UseFarEastLayout? el = mainPart?.DocumentSettingsPart?.Settings?.GetFirstChild<W.Compatibility>()?.GetFirstChild<W.UseFarEastLayout>();
        return el is not null && OoxmlToken.IsOn(el);
    }

    /// <summary>Whether w:balanceSingleByteDoubleByteWidth is enabled in w:compat.</summary>
    public static bool ReadBalanceSingleByteDoubleByteWidth(MainDocumentPart? mainPart)
    {
        // Same compat-child pattern; neither the settings part nor compat is required to exist.
        W.BalanceSingleByteDoubleByteWidth? el = mainPart?.DocumentSettingsPart?.Settings?.GetFirstChild<W.Compatibility>()?.GetFirstChild<W.BalanceSingleByteDoubleByteWidth>();
        return el is not null && OoxmlToken.IsOn(el);
    }

    /// <summary>Whether w:adjustLineHeightInTable is enabled in w:compat: paragraphs in table cells snap to the line grid.</summary>
    public static bool ReadAdjustLineHeightInTable(MainDocumentPart? mainPart)
    {
        // Same compat-child pattern; a missing compat element gives false.
        W.AdjustLineHeightInTable? el = mainPart?.DocumentSettingsPart?.Settings?.GetFirstChild<W.Compatibility>()?.GetFirstChild<W.AdjustLineHeightInTable>();
        return el is not null && OoxmlToken.IsOn(el);
    }

    /// <summary>Whether w:noColumnBalance is enabled in w:compat: columns before a continuous section break are not balanced.</summary>
    public static bool ReadNoColumnBalance(MainDocumentPart? mainPart)
    {
        // Same compat-child pattern; any null link in the chain gives false.
        W.NoColumnBalance? el = mainPart?.DocumentSettingsPart?.Settings?.GetFirstChild<W.Compatibility>()?.GetFirstChild<W.NoColumnBalance>();
        return el is not null && OoxmlToken.IsOn(el);
    }

    /// <summary>Whether w:mirrorMargins is enabled (§17.15.1.56): even pages use the mirrored inner/outer margin placement.</summary>
    public static bool ReadMirrorMargins(MainDocumentPart? mainPart)
    {
        // Settings-level flag, read with the same presence-and-on test as evenAndOddHeaders.
        W.MirrorMargins? element = mainPart?.DocumentSettingsPart?.Settings?.GetFirstChild<W.MirrorMargins>();
        return element is not null && OoxmlToken.IsOn(element);
    }

    /// <summary>Whether w:gutterAtTop is enabled (§17.15.1.39): the gutter is placed at the top of the page.</summary>
    public static bool ReadGutterAtTop(MainDocumentPart? mainPart)
    {
        // Settings-level flag: absence or an off value gives false.
        W.GutterAtTop? element = mainPart?.DocumentSettingsPart?.Settings?.GetFirstChild<W.GutterAtTop>();
        return element is not null && OoxmlToken.IsOn(element);
    }

    /// <summary>
    /// Reads the document's OMML typesetting controls. Every parameter is optional in OOXML and its absence selects the documented Word default.
    /// </summary>
    public static MathProperties ReadMathProperties(MainDocumentPart? mainPart)
    {
        // Without m:mathPr in settings, the defaults record is returned unchanged.
        M.MathProperties? props = mainPart?.DocumentSettingsPart?.Settings?.GetFirstChild<M.MathProperties>();
        if (props is null)
        {
            return MathProperties.Default;
        }

        string? mathFont = props.GetFirstChild<M.MathFont>()?.Val?.Value;
        // Starts from the defaults with a with-expression, so each property assigned below carries
        // its own fallback for a missing child. A blank or whitespace mathFont keeps the default
        // font instead of an empty name. Wrap indent falls back to 1440 twips, which is one inch.
        // The margins fall back to 0. The on/off children are passed as elements, possibly null,
        // so OmmlOnOff decides both whether they are present and their value.
        MathProperties result = MathProperties.Default with
        {
            MathFont = string.IsNullOrWhiteSpace(mathFont) ? MathProperties.Default.MathFont : mathFont,
            BreakBinary = MapMathBreakBinary(props.GetFirstChild<M.BreakBinary>()?.Val?.InnerText),
            SmallFraction = OoxmlToken.OmmlOnOff(props.GetFirstChild<M.SmallFraction>()),
            LeftMarginTwips = TwipsOr(props.GetFirstChild<M.LeftMargin>()?.Val?.InnerText, 0),
            RightMarginTwips = TwipsOr(props.GetFirstChild<M.RightMargin>()?.Val?.InnerText, 0),
            DefaultJustification = MapMathJustification(props.GetFirstChild<M.DefaultJustification>()?.Val?.InnerText, MathJustification.CenterGroup),
            WrapIndentTwips = TwipsOr(props.GetFirstChild<M.WrapIndent>()?.Val?.InnerText, 1440),
            WrapRight = OoxmlToken.OmmlOnOff(props.GetFirstChild<M.WrapRight>()),
            IntegralLimit = MapLimitLocation(props.GetFirstChild<M.IntegralLimitLocation>()?.Val?.InnerText, LimitLocation.SubSup),
            NaryLimit = MapLimitLocation(props.GetFirstChild<M.NaryLimitLocation>()?.Val?.InnerText, LimitLocation.UnderOver)
        };
        return result;
    }

    private static int TwipsOr(string? value, int fallback)
    {
        // The parsed number is rounded with Math.Round's default banker's rounding: "2.5" gives 2,
        // "3.5" gives 4 and "720" gives 720. Text that is missing or that TryParseNumber rejects
        // gives the fallback.
        return OoxmlMeasure.TryParseNumber(value, out double n) ? (int)Math.Round(n) : fallback;
    }

    private static MathBreakBinary MapMathBreakBinary(string? value)
    {
        // This mapping takes no fallback parameter. Any token other than the three listed,
        // including a missing one, becomes Before.
        return value switch
        {
            "before" => MathBreakBinary.Before,
            "after" => MathBreakBinary.After,
            "repeat" => MathBreakBinary.Repeat,
            _ => MathBreakBinary.Before
        };
    }

    internal static MathJustification MapMathJustification(string? value, MathJustification fallback)
    {
        // Tokens are matched case-sensitively. An unknown or missing token returns the caller's
        // fallback, which ReadMathProperties sets to CenterGroup.
        return value switch
        {
            "left" => MathJustification.Left,
            "right" => MathJustification.Right,
            "center" => MathJustification.Center,
            "centerGroup" => MathJustification.CenterGroup,
            _ => fallback
        };
    }

    private static LimitLocation MapLimitLocation(string? value, LimitLocation fallback)
    {
        // Only "undOvr" and "subSup" are recognised. For a missing or unknown token,
        // ReadMathProperties falls back to SubSup for integrals and to UnderOver for other n-ary
        // operators.
        return value switch
        {
            "undOvr" => LimitLocation.UnderOver,
            "subSup" => LimitLocation.SubSup,
            _ => fallback
        };
    }

    /// <summary>The document-level default tab interval (§17.15.1.25 <c>w:defaultTabStop</c>), default 0.5in = 36.0pt.</summary>
    public static double ReadDefaultTabStop(MainDocumentPart? mainPart)
    {
        // A missing settings part, element or value reaches the 36.0 fallback, because the whole
        // chain is null-conditional.
        return OoxmlMeasure.UniversalMeasureToPoints(mainPart?.DocumentSettingsPart?.Settings?.GetFirstChild<W.DefaultTabStop>()?.Val?.InnerText, 36.0);
    }

    /// <summary>Footnote properties: the section-level values win over the document-level ones from settings.</summary>
    public static NoteProperties ReadFootnoteProperties(MainDocumentPart? mainPart, IReadOnlyList<W.SectionProperties> sectionProperties, List<Diagnostic> diagnostics)
    {
        // The document-wide footnotePr in settings supplies a property only when no section
        // declares it.
        W.FootnoteDocumentWideProperties? settingsProps = mainPart?.DocumentSettingsPart?.Settings?.GetFirstChild<W.FootnoteDocumentWideProperties>();
        // The list holds the last section first and then the others in order, so the final
        // section's value beats earlier sections.
        IReadOnlyList<W.FootnoteProperties> sections = ExtractFootnoteProperties(sectionProperties);

        // Each property is resolved separately. If the last section sets only numFmt, an earlier
        // section sets numStart to 5 and settings sets pos, the result uses the last section's
        // format, start 5 and the settings position.
        string? positionValue = sections
                                    .Select(fp => fp.FootnotePosition?.Val?.InnerText)
                                    .FirstOrDefault(value => value is not null)
                                ?? settingsProps?.FootnotePosition?.Val?.InnerText;
        NotePosition position = ParseFootnotePosition(positionValue, diagnostics);
        string? formatValue = sections
                                  .Select(fp => fp.NumberingFormat?.Val?.InnerText)
                                  .FirstOrDefault(value => value is not null)
                              ?? settingsProps?.NumberingFormat?.Val?.InnerText;
        NumberFormat format = ParseNumberFormat(formatValue, diagnostics);
        string? startValue = sections
                                 .Select(fp => fp.NumberingStart?.Val?.InnerText)
                                 .FirstOrDefault(value => value is not null)
                             ?? settingsProps?.NumberingStart?.Val?.InnerText;
        // A missing start, or one LenientInt cannot read, becomes 1. No range check follows, so
        // whatever integer LenientInt returns is used as it is.
        int start = ParseStart(startValue);
        string? restartValue = sections
                                   .Select(fp => fp.NumberingRestart?.Val?.InnerText)
                                   .FirstOrDefault(value => value is not null)
                               ?? settingsProps?.NumberingRestart?.Val?.InnerText;
        // false selects the footnote diagnostic codes and messages.
        NoteRestart restart = ParseNoteRestart(restartValue, diagnostics, false);
        return new NoteProperties
        {
            Position = position,
            NumberFormat = format,
            NumberStart = start,
            Restart = restart
        };
    }

    private static IReadOnlyList<W.FootnoteProperties> ExtractFootnoteProperties(IReadOnlyList<W.SectionProperties> sectionProperties)
    {
        // Typed wrapper that fixes the generic ordering helper to footnotePr.
        return ExtractNoteProperties<W.FootnoteProperties>(sectionProperties);
    }

    /// <summary>Per-section footnote numbering-format override: null = the section declares none.</summary>
    public static IReadOnlyList<NumberFormat?> ReadPerSectionFootnoteNumberFormats(IReadOnlyList<W.SectionProperties> sectionProperties, List<Diagnostic> diagnostics)
    {
        // false keeps a missing format on the decimal path and makes diagnostics use footnote
        // codes.
        return PerSectionNumberFormats<W.FootnoteProperties>(sectionProperties, diagnostics, false);
    }

    /// <summary>Per-section endnote numbering-format override: null = the section declares none.</summary>
    public static IReadOnlyList<NumberFormat?> ReadPerSectionEndnoteNumberFormats(IReadOnlyList<W.SectionProperties> sectionProperties, List<Diagnostic> diagnostics)
    {
        // true makes diagnostics use endnote codes and paths.
        return PerSectionNumberFormats<W.EndnoteProperties>(sectionProperties, diagnostics, true);
    }

    private static IReadOnlyList<NumberFormat?> PerSectionNumberFormats<TNoteProperties>(IReadOnlyList<W.SectionProperties> sectionProperties, List<Diagnostic> diagnostics, bool isEndnote)
        where TNoteProperties : OpenXmlElement
    {
        // One slot per section, aligned by index with sectionProperties; an empty input gives an
        // empty array.
        NumberFormat?[] result = new NumberFormat?[sectionProperties.Count];
        for (int i = 0; i < sectionProperties.Count; i++)
        {
            // Unlike ExtractNoteProperties, each section is read alone, with no fallback to other
            // sections or to settings. A null entry in the list yields null for its slot.
            string? formatValue = sectionProperties[i]?.GetFirstChild<TNoteProperties>()?.GetFirstChild<W.NumberingFormat>()?.Val?.InnerText;
            // Only a declared format is parsed, so an unknown format still adds an Info diagnostic
            // and maps to Decimal. An absent one stays null.
            result[i] = formatValue is null ? null : ParseNumberFormat(formatValue, diagnostics, isEndnote);
        }

        return result;
    }

    /// <summary>
    /// Note properties visible to a section: the current (last) section's element first, so its value wins, then those of the other sections in order.
    /// </summary>
    private static IReadOnlyList<TNoteProperties> ExtractNoteProperties<TNoteProperties>(IReadOnlyList<W.SectionProperties> sectionProperties)
        where TNoteProperties : OpenXmlElement
    {
        // The last entry is taken as the current section. With an empty list there is no current
        // section, and the loop below adds nothing.
        W.SectionProperties? current = sectionProperties.Count == 0 ? null : sectionProperties[^1];
        List<TNoteProperties> props = new();
        TNoteProperties? currentProps = current?.GetFirstChild<TNoteProperties>();
        if (currentProps is not null)
        {
            props.Add(currentProps);
        }

        foreach (W.SectionProperties section in sectionProperties)
        {
            // The reference comparison skips only the instance already added, so the current
            // section's properties appear once. Null entries are handled by the ?. below.
            if (!ReferenceEquals(section, current))
            {
                TNoteProperties? sectionProps = section?.GetFirstChild<TNoteProperties>();
                if (sectionProps is not null)
                {
                    props.Add(sectionProps);
                }
            }
        }

        return props;
    }

    /// <summary>Endnote properties: the section-level values win over the document-level ones from settings.</summary>
    public static NoteProperties ReadEndnoteProperties(MainDocumentPart? mainPart, IReadOnlyList<W.SectionProperties> sectionProperties, List<Diagnostic> diagnostics)
    {
        // Mirrors ReadFootnoteProperties with endnotePr. The differences are docEnd as the default
        // position, lowerRoman as the default format and endnote diagnostic codes.
        W.EndnoteDocumentWideProperties? settingsProps = mainPart?.DocumentSettingsPart?.Settings?.GetFirstChild<W.EndnoteDocumentWideProperties>();
        // Ordered last section first, then the rest, so the final section's values take
        // precedence.
        IReadOnlyList<W.EndnoteProperties> sections = ExtractEndnoteProperties(sectionProperties);

        string? positionValue = sections
                                    .Select(ep => ep.EndnotePosition?.Val?.InnerText)
                                    .FirstOrDefault(value => value is not null)
                                ?? settingsProps?.EndnotePosition?.Val?.InnerText;
        NotePosition position = ParseEndnotePosition(positionValue, diagnostics);
        string? formatValue = sections
                                  .Select(ep => ep.NumberingFormat?.Val?.InnerText)
                                  .FirstOrDefault(value => value is not null)
                              ?? settingsProps?.NumberingFormat?.Val?.InnerText;
        // true makes a missing format lowerRoman instead of decimal.
        NumberFormat format = ParseNumberFormat(formatValue, diagnostics, true);
        string? startValue = sections
                                 .Select(ep => ep.NumberingStart?.Val?.InnerText)
                                 .FirstOrDefault(value => value is not null)
                             ?? settingsProps?.NumberingStart?.Val?.InnerText;
        int start = ParseStart(startValue);
        string? restartValue = sections
                                   .Select(ep => ep.NumberingRestart?.Val?.InnerText)
                                   .FirstOrDefault(value => value is not null)
                               ?? settingsProps?.NumberingRestart?.Val?.InnerText;
        // true selects the endnote diagnostic codes and the settings/endnotePr path.
        NoteRestart restart = ParseNoteRestart(restartValue, diagnostics, true);
        return new NoteProperties
        {
            Position = position,
            NumberFormat = format,
            NumberStart = start,
            Restart = restart
        };
    }

    private static IReadOnlyList<W.EndnoteProperties> ExtractEndnoteProperties(IReadOnlyList<W.SectionProperties> sectionProperties)
    {
        // Typed wrapper that fixes the generic ordering helper to endnotePr.
        return ExtractNoteProperties<W.EndnoteProperties>(sectionProperties);
    }

    private static int ParseStart(string? value)
    {
        // A null or unreadable value gives 1, the numbering start used when nothing is declared.
        return OoxmlToken.LenientInt(value) ?? 1;
    }

    private static NotePosition ParseFootnotePosition(string? value, List<Diagnostic> diagnostics)
    {
        // Missing and pageBottom both give PageBottom with no diagnostic. Any other value, such as
        // beneathText, is reported at Info level and still placed at the page bottom.
        if (value is null || value == "pageBottom")
        {
            return NotePosition.PageBottom;
        }

        diagnostics.Add(new Diagnostic(
            "footnote-position-unsupported",
            DiagnosticSeverity.Info,
            $"Footnote position '{value}' is not yet supported; footnotes are placed at the page bottom.",
            "settings/footnotePr"));
        return NotePosition.PageBottom;
    }

    private static NotePosition ParseEndnotePosition(string? value, List<Diagnostic> diagnostics)
    {
        // Missing and docEnd both give DocumentEnd with no diagnostic. Any other value, such as
        // sectEnd, is reported and still placed at the document end.
        if (value is null || value == "docEnd")
        {
            return NotePosition.DocumentEnd;
        }

        diagnostics.Add(new Diagnostic(
            "endnote-position-unsupported",
            DiagnosticSeverity.Info,
            $"Endnote position '{value}' is not yet supported; endnotes are placed at the document end.",
            "settings/endnotePr"));
        return NotePosition.DocumentEnd;
    }

    private static NumberFormat ParseNumberFormat(string? value, List<Diagnostic> diagnostics, bool isEndnote = false)
    {
        // A missing format gets the default for the note kind: lowerRoman for endnotes, decimal
        // for footnotes.
        if (value is null)
        {
            return isEndnote ? NumberFormat.LowerRoman : NumberFormat.Decimal;
        }

        // Matching is case-sensitive, and chineseCounting shares the JapaneseCounting format.
        NumberFormat? format = value switch
        {
            "decimal" => NumberFormat.Decimal,
            "lowerRoman" => NumberFormat.LowerRoman,
            "upperRoman" => NumberFormat.UpperRoman,
            "lowerLetter" => NumberFormat.LowerLetter,
            "upperLetter" => NumberFormat.UpperLetter,
            "japaneseCounting" or "chineseCounting" => NumberFormat.JapaneseCounting,
            "ideographDigital" => NumberFormat.IdeographDigital,
            "ideographTraditional" => NumberFormat.IdeographTraditional,
            "ideographZodiac" => NumberFormat.IdeographZodiac,
            _ => null
        };
        if (format is not null)
        {
            return format.Value;
        }

        // Unsupported formats fall back to Decimal for both note kinds, unlike the lowerRoman
        // default for a missing endnote format. For example, "cardinalText" on an endnote gives
        // Decimal and an endnote-numfmt-unsupported entry.
        diagnostics.Add(new Diagnostic(
            isEndnote ? "endnote-numfmt-unsupported" : "footnote-numfmt-unsupported",
            DiagnosticSeverity.Info,
            $"{(isEndnote ? "Endnote" : "Footnote")} number format '{value}' is not yet supported; using decimal.",
            isEndnote ? "settings/endnotePr" : "settings/footnotePr"));
        return NumberFormat.Decimal;

    }

    private static NoteRestart ParseNoteRestart(string? value, List<Diagnostic> diagnostics, bool isEndnote)
    {
        // Missing and continuous both give Continuous, and eachSect below returns without a
        // diagnostic.
        if (value is null || value == "continuous")
        {
            return NoteRestart.Continuous;
        }

        if (value == "eachSect")
        {
            return NoteRestart.EachSection;
        }

        // Every remaining value adds an Info diagnostic tagged with the note kind.
        diagnostics.Add(new Diagnostic(
            isEndnote ? "endnote-restart-unsupported" : "footnote-restart-unsupported",
            DiagnosticSeverity.Info,
            $"{(isEndnote ? "Endnote" : "Footnote")} number restart '{value}' is not yet supported; numbering document-wide and continuous.",
            isEndnote ? "settings/endnotePr" : "settings/footnotePr"));
        // After the diagnostic, "eachPage" maps to EachPage and any other value to Continuous.
        return value switch
        {
            "eachPage" => NoteRestart.EachPage,
            _ => NoteRestart.Continuous
        };

    }
}
