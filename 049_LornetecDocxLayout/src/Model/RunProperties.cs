using System;

namespace Lornetec.Docx.Layout.Model;

public sealed record RunProperties
{
    /// <summary>
    /// Producers write this value when a run has no East Asian font, so RealEastAsianFontFamily
    /// treats it as absent.
    /// </summary>
    internal const string LegacyNoEastAsianFontPlaceholder = "Times New Roman";

    /// <summary>
    /// Records are immutable, so one shared default instance is enough; use with-expressions to
    /// derive variants.
    /// </summary>
    public static RunProperties Default { get; } = new();

    public string FontFamily { get; init; } = "Calibri";

    /// <summary>
    /// Raw east-asian font family, including the legacy placeholder value when a producer
    /// wrote it. Code that shapes text should use <see cref="RealEastAsianFontFamily"/>,
    /// which treats the placeholder like an absent attribute.
    /// </summary>
    public string? EastAsianFontFamily { get; init; }

    /// <summary>
    /// The east-asian font family if one is present and is not the legacy placeholder
    /// (compared case-insensitively); otherwise <see langword="null"/>.
    /// </summary>
    internal string? RealEastAsianFontFamily =>
        !string.IsNullOrWhiteSpace(EastAsianFontFamily) &&
        !string.Equals(EastAsianFontFamily, LegacyNoEastAsianFontPlaceholder, StringComparison.OrdinalIgnoreCase)
            ? EastAsianFontFamily
            : null;

    /// <summary>Separate Arabic/Hebrew font from `w:rFonts@w:cs`; null if absent.</summary>
    public string? ComplexScriptFontFamily { get; init; }

    /// <summary>Font hint used when choosing the run's font.</summary>
    public FontHint FontHint { get; init; }

    /// <summary>
    /// Points, the same unit as the other point-valued fields here and the one KerningEnabled
    /// compares against KerningThreshold.
    /// </summary>
    public double FontSize { get; init; } = 10;
    public bool Bold { get; init; }
    public bool Italic { get; init; }
    public bool Rtl { get; init; }

    /// <summary>Separate bold from `w:b@w:cs`; null=absent.</summary>
    public bool? BoldComplexScript { get; init; }
    /// <summary>Separate italic from `w:i@w:cs`; null=absent.</summary>
    public bool? ItalicComplexScript { get; init; }
    /// <summary>Separate size from `w:szCs`; null=absent.</summary>
    public double? FontSizeComplexScript { get; init; }

    public UnderlineStyle Underline { get; init; }
    /// <summary>`w:u@w:color`; null = absent.</summary>
    public ColorRgb? UnderlineColor { get; init; }
    // Derived from Underline != None.
    public bool HasUnderline => Underline != UnderlineStyle.None;

    public bool Strikethrough { get; init; }
    public bool DoubleStrikethrough { get; init; }
    public bool Caps { get; init; }
    public bool SmallCaps { get; init; }

    /// <summary>
    /// Black is only the fallback; AutomaticColor records whether this colour was actually set.
    /// </summary>
    public ColorRgb Color { get; init; } = ColorRgb.Black;

    /// <summary>
    /// True when the run's color is automatic (raw <c>w:val</c> of <c>"auto"</c> or absent).
    /// Defaults <c>true</c>; an explicit color sets it <c>false</c>.
    /// </summary>
    public bool AutomaticColor { get; init; } = true;

    /// <summary>§17.3.2.15; null = absent.</summary>
    public ColorRgb? HighlightColor { get; init; }

    /// <summary>Background shading color (from rPr/shd); null = absent.</summary>
    public ColorRgb? ShadingColor { get; init; }

    public VerticalAlignment VertAlign { get; init; }

    /// <summary>
    /// Extra baseline shift applied to this run on top of its <see cref="VertAlign"/>
    /// superscript/subscript baseline shift, in points. Positive raises the run above the
    /// line; negative lowers it. Sourced from <c>w:position</c>. Defaults to 0 (no extra shift).
    /// </summary>
    public double VerticalPositionPoints { get; init; }

    /// <summary>Additive pt from w:spacing; 0 absent.</summary>
    public double CharacterSpacing { get; init; }

    /// <summary>
    /// This is the backing field so the init accessor can clamp values; it starts at 1.0 so an
    /// unset scale means no stretching.
    /// </summary>
    private readonly double _characterScale = 1.0;

    /// <summary>Horizontal glyph multiplier from w:w; exactly 1.0 when absent.
    /// Non-finite or non-positive values become 1.0; larger values are capped at 6.</summary>
    public double CharacterScale
    {
        get => _characterScale;
        // Zero, negative, NaN and infinite widths fall back to 1.0 so glyph advances never
        // collapse or flip; for example 0 gives 1.0 and 8.5 gives 6.
        init => _characterScale = double.IsFinite(value) && value > 0 ? Math.Min(value, 6) : 1.0;
    }

    /// <summary>Distance (pt) from the run top down to the line used to place shadow text.</summary>
    public double ShadowLineDescentPoints { get; init; }

    /// <summary>
    /// Hidden text, which the run's other settings do not affect.
    /// </summary>
    public bool Vanish { get; init; }

    /// <summary>Visual border around a run; null = absent.</summary>
    public RunBorder? Border { get; init; }

    /// <summary>
    /// Extra line height (pt) a run's shaded/bordered box demands of its line.
    /// </summary>
    public double BorderLineReservationPoints { get; init; }

    /// <summary><c>w:kern@w:val</c>; <c>null</c> = attribute absent.</summary>
    public double? KerningThreshold { get; init; }

    /// <summary>
    /// Derived pair-kerning flag: <c>KerningThreshold &gt; 0</c> and
    /// <c>FontSize &gt;= KerningThreshold</c>.
    /// </summary>
    public bool KerningEnabled =>
        KerningThreshold is { } threshold && threshold > 0 && FontSize >= threshold;

    /// <summary>Ligature sets enabled for the run.</summary>
    public LigatureSets Ligatures { get; init; }

    /// <summary>Derived Ligature-Enable Flag: <c>Ligatures != None</c>.</summary>
    public bool LigaturesEnabled => Ligatures != LigatureSets.None;

    /// <summary>
    /// Returns these properties with the complex-script bold, italic and size overrides
    /// applied, or this instance when the overrides change nothing.
    /// </summary>
    public RunProperties ForComplexScript()
    {
        // Each override applies only when its attribute was present; a null falls back to the
        // plain value, so an explicit false can still clear Bold.
        var bold = BoldComplexScript ?? Bold;
        var italic = ItalicComplexScript ?? Italic;
        var size = FontSizeComplexScript ?? FontSize;

        // Returning the same instance when nothing changes lets callers compare by reference and
        // avoids allocating a copy per run.
        if (Bold == bold && Italic == italic && FontSize == size) return this;
        // The copy keeps the ComplexScript fields, so calling this again on the result changes
        // nothing further and returns that result itself.
        return this with { Bold = bold, Italic = italic, FontSize = size };
    }
}
