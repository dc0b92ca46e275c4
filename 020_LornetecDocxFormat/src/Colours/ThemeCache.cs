using System.Drawing;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;
using A = Lornetec.Docx.Schema.XNames.A;
using W = Lornetec.Docx.Schema.XNames.W;

namespace Lornetec.Docx.Format.Colours;

/// <summary>
/// Holds a snapshot of the theme colour palette (with color map overrides applied)
/// and the document background colour.
/// </summary>
public class ThemeCache
{
    /// <summary>
    /// Keys are the canonical long names (dark1, background1, text1, and so on), so every lookup
    /// must go through NormaliseSchemeKey first, or short tokens like dk1 will miss.
    /// </summary>
    private readonly Dictionary<string, Color> scheme;

    /// <summary>
    /// Gets the resolved document background colour, falling back to the WPF
    /// default (white) when <c>w:background</c> is absent or unresolvable.
    /// </summary>
    public Color DocumentBackground { get; }

    private ThemeCache(Dictionary<string, Color> themeColours, Color documentBackground)
    {
        // The dictionary is held by reference and nothing in this class changes it after
        // construction, so the snapshot stays fixed.
        scheme = themeColours;
        DocumentBackground = documentBackground;
    }

    /// <summary>
    /// Builds the cache from the document's theme part and settings part.
    /// </summary>
    public static ThemeCache From(IReadOnlyDocxDocument document)
    {
        // A document without a theme part gives a null root here; every lookup after it is
        // null-conditional, so the cache is still built.
        IReadOnlyXElement themeRoot = document.MainDocxPart.ThemePart?.XRoot;
        IReadOnlyXElement clrScheme = themeRoot?.Element(A.themeElements)?.Element(A.clrScheme);

        Dictionary<string, Color> colours = ReadThemeColourScheme(clrScheme);

        IReadOnlyXElement clrMap = themeRoot?.Element(A.clrMap);
        if (clrMap is not null)
        {
            // A clrMap replaces the whole dictionary rather than merging into it: only the aliases
            // it names survive, and entries like accent1 survive only if the map lists them.
            colours = ReadThemeColourScheme(clrMap, colours);
        }

        // This fallback runs after the clrMap step, so a map that resolves nothing also drops back
        // to the default Office palette.
        if (colours.Count == 0)
        {
            colours = GetFallbackColourScheme();
        }

        IReadOnlyXElement clrSchemeMapping = document.MainDocxPart.Settings?.XRoot?.Element(W.clrSchemeMapping);
        if (clrSchemeMapping is not null)
        {
            // ToList materialises the lazy sequence before the dictionary is written, because
            // GetClrSchemeMapping reads the same dictionary while it enumerates.
            foreach ((string key, Color value) in GetClrSchemeMapping(clrSchemeMapping, colours).ToList())
            {
                colours[key] = value;
            }
        }

        // The background is resolved last so that it sees both the clrMap and the clrSchemeMapping
        // overrides.
        Color docBackground = GetDocumentBackground(document, colours);
        return new ThemeCache(colours, docBackground);
    }

    /// <summary>
    /// Returns true when the theme colour name resolves to a known scheme entry.
    /// On success, <paramref name="result"/> holds the raw scheme colour (no tint/shade applied).
    /// </summary>
    public bool TryGetValue(string themeColour, out Color result)
    {
        // Only the lookup key is normalised here; the public TryResolve methods below pass
        // attribute values straight to the dictionary.
        return scheme.TryGetValue(NormaliseSchemeKey(themeColour), out result);
    }

    /// <summary>
    /// Parses clrScheme into a mapping from theme colour name to colour.
    /// </summary>
    private static Dictionary<string, Color> ReadThemeColourScheme(IReadOnlyXElement clrScheme)
    {
        Dictionary<string, Color> scheme = new();
        // A null scheme is allowed and yields an empty dictionary, which From then replaces with
        // the fallback palette.
        Assert.That(clrScheme is null || clrScheme.Name == A.clrScheme);

        IEnumerable<IReadOnlyXElement> elements = clrScheme?.Elements() ?? Array.Empty<IReadOnlyXElement>();
        foreach (IReadOnlyXElement theme in elements)
        {
            string key = GetThemeKey(theme.Name);
            Color color = ColourDefinitionResolver.ExtractColour(theme);
            // Add throws on a duplicate key, so a scheme with two children that normalise to the
            // same name, such as dk1 and dark1, fails here.
            scheme.Add(key, color);
        }

        return scheme;
    }

    /// <summary>
    /// Fallback colour-scheme taken from the default Office theme, used when a theme part
    /// exists but yields no parseable colors.
    /// </summary>
    private static Dictionary<string, Color> GetFallbackColourScheme()
    {
        return new Dictionary<string, Color>
        {
            { "dark1", SystemColours.WindowText },
            { "dark2", ColourDefinitionResolver.ParseColour("44546A") },
            { "light1", SystemColours.Window },
            { "light2", ColourDefinitionResolver.ParseColour("E7E6E6") },
            { "accent1", ColourDefinitionResolver.ParseColour("4472C4") },
            { "accent2", ColourDefinitionResolver.ParseColour("ED7D31") },
            { "accent3", ColourDefinitionResolver.ParseColour("A5A5A5") },
            { "accent4", ColourDefinitionResolver.ParseColour("FFC000") },
            { "accent5", ColourDefinitionResolver.ParseColour("5B9BD5") },
            { "accent6", ColourDefinitionResolver.ParseColour("70AD47") },
            { "hyperlink", ColourDefinitionResolver.ParseColour("0563C1") },
            { "followedHyperlink", ColourDefinitionResolver.ParseColour("954F72") },
        };
    }

    /// <summary>
    /// Applies the color-map overrides from <c>a:clrMap</c>: each attribute value (a theme token
    /// like <c>dk1</c>) is replaced with the actual colour it references, and the map's tags are
    /// normalised to the scheme keys (<c>bg1</c> → <c>background1</c>, and so on).
    /// </summary>
    private static Dictionary<string, Color> ReadThemeColourScheme(IReadOnlyXElement colourMap, Dictionary<string, Color> source)
    {
        Assert.That(colourMap.Name == A.clrMap);

        Dictionary<string, Color> result = new();

        foreach (IReadOnlyXAttribute attribute in colourMap.Attributes())
        {
            // short keys to long keys, e.g. bg1 -> background1
            if (source.TryGetValue(NormaliseSchemeKey(attribute.Value), out Color colour))
            {
                // Each attribute value (for example dk1) is normalised to its long key before the
                // lookup; values that match nothing are dropped without an error.
                result[GetThemeKey(attribute.Name)] = colour;
            }
        }

        return result;
    }

    private static string GetThemeKey(XName attribute)
    {
        return NormaliseSchemeKey(attribute.LocalName);
    }

    /// <summary>
    /// Yields the scheme key and colour for each <c>w:clrSchemeMapping</c> attribute
    /// whose value names a known colour.
    /// </summary>
    private static IEnumerable<(string Key, Color Value)> GetClrSchemeMapping(IReadOnlyXElement element,
        Dictionary<string, Color> colourMap)
    {
        foreach (IReadOnlyXAttribute attribute in element.Attributes())
        {
            // The lookup uses the raw attribute value, for example "light1", which must already be
            // a canonical key in the palette.
            if (colourMap.TryGetValue(attribute.Value, out Color colour))
            {
                yield return (GetThemeKey(attribute.Name), colour);
            }
        }
    }

    /// <summary>
    /// Resolves the document background colour from <c>w:background</c> in the document part,
    /// falling back to the WPF default when the element or its colour is absent.
    /// </summary>
    private static Color GetDocumentBackground(IReadOnlyDocxDocument document, Dictionary<string, Color> theme)
    {
        // The main part's root is required here; a missing root fails the assertion instead of
        // falling back to white.
        IReadOnlyXElement element = document.MainDocxPart.XRoot.AssertNotNull().Element(W.background);
        if (element != null && TryResolveThemeColor(element, theme, out Color colour))
        {
            return colour;
        }

        return SystemColours.DefaultBackground;
    }

    /// <summary>
    /// Resolves a w:themeColor (or themeFill-style) attribute trio against a prebuilt
    /// theme colour scheme, applying tint/shade when present.
    /// </summary>
    public bool TryResolveThemeColor(
        IReadOnlyXAttribute? color,
        IReadOnlyXAttribute? tint,
        IReadOnlyXAttribute? shade,
        out Color colour)
    {
        return TryResolveThemeColor(scheme, color, tint, shade, out colour);
    }

    /// <summary>
    /// Resolves the theme colour referenced by an element's
    /// (themeColor, themeTint, themeShade) attribute group.
    /// </summary>
    public bool TryResolveThemeColor(IReadOnlyXElement element, out Color colour)
    {
        return TryResolveThemeColor(
            scheme, element, W.themeColor, W.themeTint, W.themeShade, out colour);
    }

    /// <summary>
    /// Resolves the theme colour referenced by an element's
    /// (themeFill, themeFillTint, themeFillShade) attribute group.
    /// </summary>
    public bool TryResolveThemeFill(IReadOnlyXElement element, out Color colour)
    {
        return TryResolveThemeColor(
            scheme, element, W.themeFill, W.themeFillTint, W.themeFillShade, out colour);
    }

    // Resolves a theme colour attribute against the scheme, applying tint or shade when present.
    private static bool TryResolveThemeColor(
        Dictionary<string, Color> scheme,
        IReadOnlyXAttribute? colourAttribute, IReadOnlyXAttribute? tintAttribute, IReadOnlyXAttribute? shadeAttribute,
        out Color colour)
    {
        colour = default;
        string? theme = colourAttribute?.Value;
        // The theme name is matched as written and is never normalised, so an alias such as "dk1"
        // only resolves if that exact key exists in the scheme.
        if (theme is null || !scheme.TryGetValue(theme, out Color color))
        {
            return false;
        }

        // "auto" means the colour is left to the renderer; this returns false even when the scheme
        // happens to hold an "auto" entry.
        if (theme.EqualIgnoringCase("auto"))
        {
            return false;
        }

        // When both tint and shade parse, tint wins and shade is ignored. Both are read as hex
        // text, for example "BF" = 191.
        if ((tintAttribute?.Value).TryParseHex(out double tint))
        {
            color = ColourUtils.Tint(color, tint);
        }
        else if ((shadeAttribute?.Value).TryParseHex(out double shade))
        {
            color = ColourUtils.Shade(color, shade);
        }

        colour = color;
        return true;
    }

    private static bool TryResolveThemeColor(
        Dictionary<string, Color> scheme,
        IReadOnlyXElement element, XName colourName, XName tintName, XName shadeName, out Color colour)
    {
        return TryResolveThemeColor(scheme, element.Attribute(colourName), element.Attribute(tintName), element.Attribute(shadeName), out colour);
    }

    /// <summary>
    /// Can resolve themeColor and plain color attributes.
    /// Returns false for auto colouring and invalid colours.
    /// </summary>
    private static bool TryResolveThemeColor(IReadOnlyXElement element, Dictionary<string, Color> theme, out Color colour)
    {
        if (TryResolveThemeColor(theme, element, W.themeColor, W.themeTint, W.themeShade, out colour))
        {
            return true;
        }

        // A plain w:color is used only after the theme attributes fail to resolve, so a theme
        // reference overrides a literal colour on the same element.
        if (element.Attribute(W.color)?.Value is { } hex)
        {
            if (hex.EqualIgnoringCase("auto"))
            {
                return false;
            }
            try
            {
                // The "#" prefix lets ColorTranslator read the bare six-digit OOXML hex value, for
                // example "FF0000" becomes red.
                colour = ColorTranslator.FromHtml("#" + hex);
                return true;
            }
            catch
            {
                // invalid hex colours
            }
        }

        return false;
    }

    // OOXML stores theme colour tokens in two aliases; normalise them to the canonical
    // names used by the theme part, DrawingML colour maps, and the scheme dictionary.
    private static readonly Dictionary<string, string> ThemeColourKeyAliases = new()
    {
        ["dk1"] = "dark1",
        ["dk2"] = "dark2",
        ["lt1"] = "light1",
        ["lt2"] = "light2",
        ["hlink"] = "hyperlink",
        ["folHlink"] = "followedHyperlink",
        ["tx"] = "text",
        ["tx1"] = "text1",
        ["tx2"] = "text2",
        ["bg1"] = "background1",
        ["bg2"] = "background2",
        ["t1"] = "text1",
        ["t2"] = "text2",
    };

    private static string NormaliseSchemeKey(string themeColourName)
    {
        // Names with no alias pass through unchanged, so long names and the accent names resolve
        // as they are.
        return ThemeColourKeyAliases.ValueOrDefault(themeColourName) ?? themeColourName;
    }
}
