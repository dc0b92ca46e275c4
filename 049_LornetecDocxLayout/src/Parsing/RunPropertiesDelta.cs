/*
 * Holds run formatting as optional per-layer overrides, and merges and resolves those layers into
 * final run properties. Read hands parsing to RunPropertiesDeltaReader. Merge folds two layers
 * into a new delta and consults defaults only under AcrossStyleChain, while Overlay changes the
 * receiver in place so that a later layer replaces what it sets. Build turns the final delta into
 * a RunProperties, filling gaps from RunProperties.Default. Nulls mean "not set here", but the
 * three colour values carry separate Specified flags because a null colour can itself be an
 * explicit setting. Clone gives a separate copy, which matters because Overlay changes the
 * instance it is called on.
 */
using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Parsing;

/// <summary>
/// A sparse set of run-property overrides: each field is <c>null</c> when the
/// xml element that contributes it was absent (meaning "defer to the parent in
/// the chain"). Materialised onto a concrete <see cref="RunProperties"/> instance
/// when a run is built, applying the defaults for anything left unspecified.
/// </summary>
internal sealed class RunPropertiesDelta {
    /// <summary>
    /// Of the three family names, only FontFamily falls back to a default in Build. The east-asian
    /// and complex-script families stay null when no layer sets them.
    /// </summary>
    public string?                FontFamily;
    public string?                EastAsianFontFamily;
    public string?                ComplexScriptFontFamily;
    public FontHint?              FontHint;
    public double?                FontSize;                                       // null means "no w:sz in this layer"
    /// <summary>
    /// Bold, Italic, their complex-script forms, Strikethrough, Caps, SmallCaps and Vanish are
    /// combined by mergeToggle in Merge. The remaining bools, Rtl and DoubleStrikethrough, go
    /// through Pick instead.
    /// </summary>
    public bool?                  Bold;
    public bool?                  Italic;
    public bool?                  Rtl;
    public bool?                  BoldComplexScript;
    public bool?                  ItalicComplexScript;
    public double?                FontSizeComplexScript;
    public UnderlineStyle?        Underline;
    public ColorRgb?              UnderlineColor;
    /// <summary>
    /// Set when the underline colour was given, even as null. Overlay, Merge and Build rely on it
    /// to tell an explicit null from absence, which UnderlineColor alone cannot show.
    /// </summary>
    public bool                   UnderlineColorSpecified;
    public bool?                  Strikethrough;
    public bool?                  DoubleStrikethrough;
    public bool?                  Caps;
    public bool?                  SmallCaps;
    public bool?                  Vanish;
    public ColorRgb?              Color;
    public bool                   ColorSpecified;                                 // distinguishes "absent" from "auto"
    public ColorRgb?              HighlightColor;
    /// <summary>
    /// Plays the same role for HighlightColor that UnderlineColorSpecified plays for
    /// UnderlineColor.
    /// </summary>
    public bool                   HighlightSpecified;
    public ColorRgb?              ShadingColor;                                   // from w:shd
    public VerticalAlignment?     VertAlign;
    public double?                VerticalPositionPoints;                         // signed
    public double?                CharacterSpacing;                               // signed
    public double?                CharacterScale;                                 // ratio
    public double?                KerningThreshold;
    public LigatureSets?          Ligatures;
    public double?                ShadowLineDescentPoints;
    public RunBorder?             Border;

    /// <summary>
    /// Copies every field one to one. Each field is a string or a nullable value type, since every
    /// non-string type passes through the struct-constrained Pick, so assigning fields on the copy
    /// never changes the original. Clone before Overlay when the source layer must stay as it was.
    /// </summary>
    public RunPropertiesDelta Clone() => new() {
        FontFamily                = FontFamily,
        EastAsianFontFamily       = EastAsianFontFamily,
        ComplexScriptFontFamily   = ComplexScriptFontFamily,
        FontHint                  = FontHint,
        FontSize                  = FontSize,
        Bold                      = Bold,
        Italic                    = Italic,
        Rtl                       = Rtl,
        BoldComplexScript         = BoldComplexScript,
        ItalicComplexScript       = ItalicComplexScript,
        FontSizeComplexScript     = FontSizeComplexScript,
        Underline                 = Underline,
        UnderlineColor            = UnderlineColor,
        UnderlineColorSpecified   = UnderlineColorSpecified,
        Strikethrough             = Strikethrough,
        DoubleStrikethrough       = DoubleStrikethrough,
        Caps                      = Caps,
        SmallCaps                 = SmallCaps,
        Vanish                    = Vanish,
        Color                     = Color,
        ColorSpecified            = ColorSpecified,
        HighlightColor            = HighlightColor,
        HighlightSpecified        = HighlightSpecified,
        ShadingColor              = ShadingColor,
        VertAlign                 = VertAlign,
        VerticalPositionPoints    = VerticalPositionPoints,
        CharacterSpacing          = CharacterSpacing,
        CharacterScale            = CharacterScale,
        KerningThreshold          = KerningThreshold,
        Ligatures                 = Ligatures,
        ShadowLineDescentPoints   = ShadowLineDescentPoints,
        Border                    = Border,
    };

    /// <summary>
    /// Apply <paramref name="other"/> as an opaque outer layer over this delta,
    /// replacing every property it specifies.
    /// </summary>
    public void Overlay(RunPropertiesDelta other) {
        // Each plain field takes other's value only when that value is non-null, so a layer can
        // never clear an inherited setting. An explicit false in other still replaces a true here,
        // and toggles are replaced outright rather than XORed as in Merge.
        FontFamily                = other.FontFamily                ?? FontFamily;
        EastAsianFontFamily       = other.EastAsianFontFamily       ?? EastAsianFontFamily;
        ComplexScriptFontFamily   = other.ComplexScriptFontFamily   ?? ComplexScriptFontFamily;
        FontHint                  = other.FontHint                  ?? FontHint;
        FontSize                  = other.FontSize                  ?? FontSize;
        Bold                      = other.Bold                      ?? Bold;
        Italic                    = other.Italic                    ?? Italic;
        Rtl                       = other.Rtl                       ?? Rtl;
        BoldComplexScript         = other.BoldComplexScript         ?? BoldComplexScript;
        ItalicComplexScript       = other.ItalicComplexScript       ?? ItalicComplexScript;
        FontSizeComplexScript     = other.FontSizeComplexScript     ?? FontSizeComplexScript;
        Underline                 = other.Underline                 ?? Underline;
        // Colour values go by the Specified flag instead of ??. If other specified auto (a null
        // colour), that null replaces a concrete colour here.
        if (other.UnderlineColorSpecified) {
            UnderlineColor = other.UnderlineColor;
            UnderlineColorSpecified = true;
        }
        Strikethrough             = other.Strikethrough             ?? Strikethrough;
        DoubleStrikethrough       = other.DoubleStrikethrough       ?? DoubleStrikethrough;
        Caps                      = other.Caps                      ?? Caps;
        SmallCaps                 = other.SmallCaps                 ?? SmallCaps;
        Vanish                    = other.Vanish                    ?? Vanish;
        // Example: this Color red with ColorSpecified true, overlaid by other with ColorSpecified
        // true and Color null, ends as null with the flag set. Build then renders that as
        // AutomaticColor.
        if (other.ColorSpecified) {
            Color = other.Color;
            ColorSpecified = true;
        }
        // The same flag rule applies here. A specified null highlight replaces an inherited one,
        // and Build then yields null rather than the default highlight.
        if (other.HighlightSpecified) {
            HighlightColor     = other.HighlightColor;
            HighlightSpecified = true;
        }
        ShadingColor              = other.ShadingColor              ?? ShadingColor;
        VertAlign                 = other.VertAlign                 ?? VertAlign;
        VerticalPositionPoints    = other.VerticalPositionPoints    ?? VerticalPositionPoints;
        CharacterSpacing          = other.CharacterSpacing          ?? CharacterSpacing;
        CharacterScale            = other.CharacterScale            ?? CharacterScale;
        KerningThreshold          = other.KerningThreshold          ?? KerningThreshold;
        Ligatures                 = other.Ligatures                 ?? Ligatures;
        ShadowLineDescentPoints   = other.ShadowLineDescentPoints   ?? ShadowLineDescentPoints;
        Border                    = other.Border                    ?? Border;
    }

    /// <summary>
    /// Merge run-property layers with the active merge method. OpenXML falls
    /// back to the document defaults and combines toggle properties by XOR,
    /// except that a toggle switched on in the defaults stays on. Any other
    /// method lets the right delta win, falling back to the left one.
    /// </summary>
    public static RunPropertiesDelta Merge(
        RunPropertiesDelta left,
        RunPropertiesDelta right,
        RunPropertiesDelta? defaults,
        StyleMergeMethod method
    ) {
        // With any method other than AcrossStyleChain the right value wins and the left is the
        // fallback. Under AcrossStyleChain a true default forces true. When both sides are null
        // the result is null, so the toggle stays unset. Otherwise the XOR treats null as false. A
        // false or null default is never used as a fallback.
        bool? mergeToggle(bool? left, bool? right, bool? toggleDefault)
            => method != StyleMergeMethod.AcrossStyleChain ? (right ?? left)
                : toggleDefault == true ? true
                  : left == null && right == null ? null
                    : (left == true) ^ (right == true);

        // Starts from a fresh delta whose Specified flags are all false, so a colour that no layer
        // specifies stays unspecified. Neither input nor defaults is modified.
        var merged = new RunPropertiesDelta {
            FontFamily = Pick(left.FontFamily, right.FontFamily, defaults?.FontFamily,
                              method),
            EastAsianFontFamily = Pick(left.EastAsianFontFamily, right.EastAsianFontFamily,
                                       defaults?.EastAsianFontFamily, method),
            ComplexScriptFontFamily = Pick(left.ComplexScriptFontFamily,
                                           right.ComplexScriptFontFamily,
                                           defaults?.ComplexScriptFontFamily, method),
        };
        merged.FontHint = Pick(left.FontHint, right.FontHint, defaults?.FontHint, method);
        merged.FontSize = Pick(left.FontSize, right.FontSize, defaults?.FontSize, method);
        merged.FontSizeComplexScript = Pick(left.FontSizeComplexScript,
                                            right.FontSizeComplexScript,
                                            defaults?.FontSizeComplexScript, method);
        merged.KerningThreshold = Pick(left.KerningThreshold, right.KerningThreshold,
                                       defaults?.KerningThreshold, method);
        merged.Ligatures = Pick(left.Ligatures, right.Ligatures,
                                defaults?.Ligatures, method);
        merged.Underline = Pick(left.Underline, right.Underline, defaults?.Underline,
                                method);
        merged.ShadingColor = Pick(left.ShadingColor, right.ShadingColor,
                                   defaults?.ShadingColor, method);
        merged.VertAlign = Pick(left.VertAlign, right.VertAlign, defaults?.VertAlign,
                                method);
        merged.VerticalPositionPoints =
            Pick(left.VerticalPositionPoints, right.VerticalPositionPoints,
                 defaults?.VerticalPositionPoints, method);
        merged.CharacterSpacing = Pick(left.CharacterSpacing, right.CharacterSpacing,
                                       defaults?.CharacterSpacing, method);
        merged.CharacterScale = Pick(left.CharacterScale, right.CharacterScale,
                                     defaults?.CharacterScale, method);
        merged.ShadowLineDescentPoints =
            Pick(left.ShadowLineDescentPoints, right.ShadowLineDescentPoints,
                 defaults?.ShadowLineDescentPoints, method);
        merged.Border = Pick(left.Border, right.Border, defaults?.Border, method);
        // Rtl and DoubleStrikethrough use Pick rather than mergeToggle. Under AcrossStyleChain the
        // right layer's value therefore wins outright instead of being XORed with the left.
        merged.Rtl = Pick(left.Rtl, right.Rtl, defaults?.Rtl, method);
        merged.DoubleStrikethrough = Pick(left.DoubleStrikethrough,
                                          right.DoubleStrikethrough,
                                          defaults?.DoubleStrikethrough, method);
        // Toggle examples under AcrossStyleChain: left true and right true gives false, left true
        // and right null gives true, and a defaults Bold of true gives true even when right is
        // false.
        merged.Bold = mergeToggle(left.Bold, right.Bold, defaults?.Bold);
        merged.Italic = mergeToggle(left.Italic, right.Italic, defaults?.Italic);
        merged.BoldComplexScript = mergeToggle(left.BoldComplexScript,
                                               right.BoldComplexScript,
                                               defaults?.BoldComplexScript);
        merged.ItalicComplexScript = mergeToggle(left.ItalicComplexScript,
                                                 right.ItalicComplexScript,
                                                 defaults?.ItalicComplexScript);
        merged.Strikethrough = mergeToggle(left.Strikethrough, right.Strikethrough,
                                           defaults?.Strikethrough);
        merged.Caps = mergeToggle(left.Caps, right.Caps, defaults?.Caps);
        merged.SmallCaps = mergeToggle(left.SmallCaps, right.SmallCaps,
                                       defaults?.SmallCaps);
        merged.Vanish = mergeToggle(left.Vanish, right.Vanish, defaults?.Vanish);

        // The whole source layer is chosen by its flag before its Color is copied, so a right
        // layer that specified auto (null) hides a concrete left colour. Defaults count only under
        // AcrossStyleChain. When defaults is null, the ?. comparison is false and the colour stays
        // unspecified.
        var colorSource = right.ColorSpecified ? right
                        : left.ColorSpecified  ? left
                        : method == StyleMergeMethod.AcrossStyleChain && defaults?.ColorSpecified == true
                            ? defaults : null;
        if (colorSource != null) {
            merged.Color = colorSource.Color;
            merged.ColorSpecified = true;
        }
        // Highlight follows the same order, right then left then defaults, decided by its flag
        // alone.
        var highlightSource = right.HighlightSpecified ? right
                            : left.HighlightSpecified  ? left
                            : method == StyleMergeMethod.AcrossStyleChain && defaults?.HighlightSpecified == true
                                ? defaults : null;
        if (highlightSource != null) {
            merged.HighlightColor = highlightSource.HighlightColor;
            merged.HighlightSpecified = true;
        }
        // Underline colour uses the same flag-driven order, so an explicit null underline colour
        // on the right also beats a concrete one on the left.
        var underlineColorSource = right.UnderlineColorSpecified ? right
                                 : left.UnderlineColorSpecified ? left
                                 : method == StyleMergeMethod.AcrossStyleChain && defaults?.UnderlineColorSpecified == true
                                     ? defaults : null;
        if (underlineColorSource != null) {
            merged.UnderlineColor = underlineColorSource.UnderlineColor;
            merged.UnderlineColorSpecified = true;
        }

        return merged;
    }

    /// <summary>Materialise the chain onto a concrete <see cref="RunProperties"/> instance, applying defaults.</summary>
    public RunProperties Build() {
        // Unset values fall back to RunProperties.Default, with these exceptions. The east-asian
        // and complex-script fonts, complex-script bold, italic and size, and shading pass through
        // as nullable and stay null. Rtl falls back to false.
        bool bold = Bold ?? RunProperties.Default.Bold;
        bool italic = Italic ?? RunProperties.Default.Italic;
        var fontSize = FontSize ?? RunProperties.Default.FontSize;
        // A border is kept only when IsVisible is true. An invisible border becomes null, which
        // makes BorderLineReservationPoints 0 below.
        var border = Border is { } b && b.IsVisible ? b : (RunBorder?)null;

        // Color has three cases. Unspecified gives Default.Color with AutomaticColor true.
        // Specified null (auto) gives Default.Color with AutomaticColor true. Specified concrete
        // gives that colour with AutomaticColor false. Highlight and underline colour take the
        // stored value whenever specified, even when it is null.
        var result = new RunProperties {
            FontFamily = FontFamily ?? RunProperties.Default.FontFamily,
            EastAsianFontFamily = EastAsianFontFamily,
            ComplexScriptFontFamily = ComplexScriptFontFamily,
            FontHint = FontHint ?? RunProperties.Default.FontHint,
            FontSize = fontSize,
            Bold = bold,
            Italic = italic,
            Rtl = Rtl ?? false,
            BoldComplexScript = BoldComplexScript,
            ItalicComplexScript = ItalicComplexScript,
            FontSizeComplexScript = FontSizeComplexScript,
            Underline = Underline ?? RunProperties.Default.Underline,
            UnderlineColor = UnderlineColorSpecified ? UnderlineColor : RunProperties.Default.UnderlineColor,
            Strikethrough = Strikethrough ?? RunProperties.Default.Strikethrough,
            DoubleStrikethrough = DoubleStrikethrough ?? RunProperties.Default.DoubleStrikethrough,
            Caps = Caps ?? RunProperties.Default.Caps,
            SmallCaps = SmallCaps ?? RunProperties.Default.SmallCaps,
            Vanish = Vanish ?? RunProperties.Default.Vanish,
            Color = ColorSpecified ? Color ?? RunProperties.Default.Color : RunProperties.Default.Color,
            AutomaticColor = !ColorSpecified || Color == null,
            HighlightColor = HighlightSpecified ? HighlightColor : RunProperties.Default.HighlightColor,
            ShadingColor = ShadingColor,
            VertAlign = VertAlign ?? RunProperties.Default.VertAlign,
            VerticalPositionPoints = VerticalPositionPoints ?? RunProperties.Default.VerticalPositionPoints,
            CharacterSpacing = CharacterSpacing ?? RunProperties.Default.CharacterSpacing,
            CharacterScale = CharacterScale ?? RunProperties.Default.CharacterScale,
            KerningThreshold = KerningThreshold ?? RunProperties.Default.KerningThreshold,
            Ligatures = Ligatures ?? RunProperties.Default.Ligatures,
            ShadowLineDescentPoints = ShadowLineDescentPoints ?? RunProperties.Default.ShadowLineDescentPoints,
            Border = border,
            BorderLineReservationPoints = border is { } resolvedBorder
                ? RunBorderReader.BorderLineReservation(resolvedBorder) : 0,
        };

        return result;
    }

    /// <summary>
    /// Forwards unchanged to RunPropertiesDeltaReader.Read. The theme font and colour tables are
    /// optional, and the nullable result comes straight from that reader.
    /// </summary>
    public static RunPropertiesDelta? Read(
        DocumentFormat.OpenXml.OpenXmlElement? properties,
        ThemeFonts? theme = null, ThemeColors? themeColors = null, bool openTypeFeatures = true
    ) => RunPropertiesDeltaReader.Read(properties, theme, themeColors, openTypeFeatures);

    /// <summary>
    /// <paramref name="right"/> wins when it specifies; otherwise inherit from <paramref name="left"/>.
    /// Under OpenXML, fall back to the document <paramref name="defaults"/> after that.
    /// </summary>
    private static T? Pick<T>(T? left, T? right, T? defaults, StyleMergeMethod method) where T : struct
        => method != StyleMergeMethod.AcrossStyleChain
            ? right ?? left
            : right ?? left ?? defaults;

    /// <summary>
    /// String overload of Pick, needed because the generic version requires a value type, and it
    /// resolves in the same order. Example: with left and right null and defaults "X",
    /// AcrossStyleChain yields "X", while any other method yields null.
    /// </summary>
    private static string? Pick(string? left, string? right, string? defaults,
                                StyleMergeMethod method)
        => method != StyleMergeMethod.AcrossStyleChain
            ? right ?? left
            : right ?? left ?? defaults;
}
