using Lornetec.Docx.Layout.Drawing;

namespace Lornetec.Docx.Layout.Parsing;

/// <summary>
/// The part's resolved color scheme (ECMA-376 §20.1.6.2 <c>a:clrScheme</c>), keyed by slot name
/// (<c>dk1</c>/<c>lt1</c>/<c>dk2</c>/<c>lt2</c>/<c>accent1…6</c>/<c>hlink</c>/<c>folHlink</c>) with
/// uppercase 6-hex values, plus the theme's 1-based fillStyleLst entry kinds
/// (ECMA-376 §20.1.4.1.16). Whatever the theme lacks falls back to the Office 2013+
/// default theme (the one Word applies to a document that has no theme part at all).
/// </summary>
internal sealed class ThemeColors
{
    private readonly IReadOnlyDictionary<string, string> _scheme;
    private readonly IReadOnlyList<string> _fillStyleKinds;
    private readonly IReadOnlyDictionary<string, string> _schemeAlias;

    private ThemeColors(IReadOnlyDictionary<string, string> scheme, IReadOnlyList<string> fillStyleKinds, IReadOnlyDictionary<string, string> schemeAlias)
    {
        _scheme = scheme;
        _fillStyleKinds = fillStyleKinds;
        _schemeAlias = schemeAlias;
    }

    /// <summary>The theme of a package. Slots the theme doesn't pick a color for keep the default Office colors.</summary>
    public static ThemeColors From(DocumentFormat.OpenXml.Packaging.ThemePart? themePart, DocumentFormat.OpenXml.Wordprocessing.Settings? settings = null)
    {
        var schemeAlias = SchemeAliases(settings?.ChildElements.FirstOrDefault(e => e.LocalName == "clrSchemeMapping"));
        var themeElements = themePart?.Theme?.ThemeElements;
        var fillStyleKinds = FillStyleKinds(themeElements?.FormatScheme?.FillStyleList);
        var colorScheme = themeElements?.ColorScheme;
        if (colorScheme is null)
        {
            // The shared instance is returned only when both the aliases and fill kinds are the
            // default objects themselves; a reference check works because those paths hand back
            // the static instances.
            return ReferenceEquals(schemeAlias, OfficeDefaultAliases) && ReferenceEquals(fillStyleKinds, OfficeDefaultFillStyles)
                ? OfficeDefault
                : new ThemeColors(OfficeDefaultScheme, fillStyleKinds, schemeAlias);
        }
        // ECMA-376 §20.1.6.2: every slot the scheme picks a color for overrides the default.
        var scheme = new Dictionary<string, string>(OfficeDefaultScheme, StringComparer.Ordinal);
        foreach (var child in colorScheme.ChildElements)
        {
            if (PickedColorOf(child) is { } hex)
            {
                // Keyed by element local name, so only children whose names match the default keys
                // (dk1, accent1 …) take part in aliased lookups.
                scheme[child.LocalName] = hex;
            }
        }
        return new ThemeColors(scheme, fillStyleKinds, schemeAlias);
    }

    // ECMA-376 §17.15.1.20: the settings part's clrSchemeMapping; without one, the default mapping.
    private static IReadOnlyDictionary<string, string> SchemeAliases(DocumentFormat.OpenXml.OpenXmlElement? clrSchemeMapping)
    {
        // Without a mapping element the shared default alias table is returned, which From relies
        // on for its reference check.
        if (clrSchemeMapping is null) return OfficeDefaultAliases;
        return MapSchemeAliases(clrSchemeMapping);
    }

    // Each slot maps to the theme slot its attribute names, or to its default when absent or invalid.
    private static IReadOnlyDictionary<string, string> MapSchemeAliases(DocumentFormat.OpenXml.OpenXmlElement? clrSchemeMapping)
    {
        var aliases = new Dictionary<string, string>(StringComparer.Ordinal);
        foreach (var (slot, (attribute, fallback)) in SlotAliases)
        {
            var mapped = DrawingXml.Attr(clrSchemeMapping, attribute);
            // An attribute value outside the known theme slot names falls back too; for example
            // t1="bogus" maps tx1 to dk1.
            aliases[slot] = SchemeAlias(mapped is not null && SchemeSlots.Contains(mapped) ? mapped : fallback);
        }
        return aliases;
    }

    private static string SchemeAlias(string localName) => localName switch
    {
        "dark1" => "dk1", "light1" => "lt1", "dark2" => "dk2", "light2" => "lt2",
        "hyperlink" => "hlink", "followedHyperlink" => "folHlink",
        _ => localName,
    };

    /// <summary>The scheme slot key a <c>themeColor</c> token names, or null.</summary>
    internal static string? SlotKeyForThemeColor(string token) => token switch
    {
        null => null,
        "dark1" => "dk1", "light1" => "lt1", "dark2" => "dk2", "light2" => "lt2",
        "text1" => "tx1", "text2" => "tx2", "background1" => "bg1", "background2" => "bg2",
        "hyperlink" => "hlink", "followedHyperlink" => "folHlink",
        _ when token.StartsWith("accent", StringComparison.Ordinal) => token,
        _ => null,
    };

    // ECMA-376 §20.1.4.1.16: the fill-style list's child element kinds (solidFill/gradFill/blipFill…).
    private static IReadOnlyList<string> FillStyleKinds(DocumentFormat.OpenXml.OpenXmlElement? fillStyleList)
    {
        if (fillStyleList is null) return OfficeDefaultFillStyles;
        var kinds = fillStyleList.ChildElements
            .Where(e => e is not DocumentFormat.OpenXml.OpenXmlMiscNode)
            .Select(e => e.LocalName)
            .ToList();
        // An empty list is treated like a missing one, so FillStyleKind never sees an empty table
        // from a present theme.
        return kinds.Count > 0 ? kinds : OfficeDefaultFillStyles;
    }

    /// <summary>The 1-based fillStyleLst entry's element kind (<c>solidFill</c>/<c>gradFill</c>/<c>blipFill</c>), or null out of range.</summary>
    public string? FillStyleKind(int oneBasedIndex) =>
        oneBasedIndex < 1 || oneBasedIndex > _fillStyleKinds.Count ? null : _fillStyleKinds[oneBasedIndex - 1];

    /// <summary>Resolves one scheme slot through the settings part's clrSchemeMapping (aliases first, then the slot table); null when the value picks no color.</summary>
    public string? Resolve(string schemeVal)
    {
        if (string.IsNullOrEmpty(schemeVal)) return null;
        // Names not in the alias table, such as dk1 or accent3, are looked up directly.
        var slot = _schemeAlias.TryGetValue(schemeVal, out var mapped) ? mapped : schemeVal;
        return _scheme.TryGetValue(slot, out var hex) ? hex : null;
    }

    // ECMA-376 §20.1.6.2: a slot's color is its first usable srgbClr (ST_HexColorRGB) or sysClr
    // (its lastClr) descendant.
    private static string? PickedColorOf(DocumentFormat.OpenXml.OpenXmlElement e)
    {
        foreach (var v in e.Descendants())
        {
            switch (v.LocalName)
            {
                case "srgbClr":
                    if (DrawingXml.Attr(v, "val") is { } sHex && SrgbHex(sHex) is { } hex) return hex;
                    break;
                case "sysClr":
                {
                    // ST_HexColorRGB lastClr wins; else the val's conventional hex ("windowText"→000000,
                    // "window"→FFFFFF, anything else unusable).
                    if (DrawingXml.Attr(v, "lastClr") is { } last && SrgbHex(last) is { } byLast) return byLast;
                    // A sysClr ends the search whatever its result, so a later srgbClr in the same
                    // slot is never used.
                    return DrawingXml.Attr(v, "val") switch { "windowText" => "000000", "window" => "FFFFFF", _ => null };
                }
            }
        }
        return null;
    }

    // ST_HexColorRGB: six hex digits (a leading '#' isn't part of it).
    private static string? SrgbHex(string? value)
    {
        if (string.IsNullOrWhiteSpace(value)) return null;
        // Whitespace is trimmed and any leading # characters stripped before the length check;
        // "#4472c4" becomes "4472C4". The digits themselves aren't checked to be hex.
        var six = value.Trim().TrimStart('#');
        return six.Length == 6 ? six.ToUpperInvariant() : null;
    }

    /// <summary>
    /// Used both when there is no theme and when the theme's list is missing or empty; index 1 is
    /// solidFill, 2 and 3 gradFill.
    /// </summary>
    private static readonly IReadOnlyList<string> OfficeDefaultFillStyles = ["solidFill", "gradFill", "gradFill"];

    // Office 2013+ theme color values, {scheme slot key: uppercase hex}.
    private static readonly IReadOnlyDictionary<string, string> OfficeDefaultScheme = new Dictionary<string, string>(StringComparer.Ordinal)
    {
        ["dk1"] = "000000", ["lt1"] = "FFFFFF", ["dk2"] = "44546A", ["lt2"] = "E7E6E6",
        ["accent1"] = "4472C4", ["accent2"] = "ED7D31", ["accent3"] = "A5A5A5", ["accent4"] = "FFC000",
        ["accent5"] = "5B9BD5", ["accent6"] = "70AD47", ["hlink"] = "0563C1", ["folHlink"] = "954F72",
    };

    // Each mapped slot's clrSchemeMapping attribute and its default theme slot.
    private static readonly IReadOnlyDictionary<string, (string Attribute, string Fallback)> SlotAliases =
        new Dictionary<string, (string Attribute, string Fallback)>(StringComparer.Ordinal)
        {
            // The settings part abbreviates the text slots' attributes to t1 and t2, while the
            // keys stay tx1 and tx2.
            ["bg1"] = ("bg1", "light1"), ["tx1"] = ("t1", "dark1"), ["bg2"] = ("bg2", "light2"), ["tx2"] = ("t2", "dark2"),
            ["accent1"] = ("accent1", "accent1"), ["accent2"] = ("accent2", "accent2"), ["accent3"] = ("accent3", "accent3"),
            ["accent4"] = ("accent4", "accent4"), ["accent5"] = ("accent5", "accent5"), ["accent6"] = ("accent6", "accent6"),
            ["hlink"] = ("hyperlink", "hyperlink"), ["folHlink"] = ("followedHyperlink", "followedHyperlink"),
        };

    // The theme slot names a clrSchemeMapping attribute may take.
    private static readonly HashSet<string> SchemeSlots = new(SlotAliases.Values.Select(slot => slot.Fallback));

    /// <summary>
    /// Must follow SlotAliases and SchemeSlots, because static fields initialise in textual order
    /// and MapSchemeAliases reads both.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, string> OfficeDefaultAliases = MapSchemeAliases(null);

    /// <summary>The default Office theme — applied when the part carries no theme.</summary>
    public static readonly ThemeColors OfficeDefault = new(OfficeDefaultScheme, OfficeDefaultFillStyles, OfficeDefaultAliases);
}
