using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;

namespace Lornetec.Docx.Layout.Parsing;

// styles.xml index: style id → style element, plus the default paragraph-style lookup. Carries no
// cascade state — the cascade walks basedOn, which is read here via [Find].
internal sealed class StyleTable
{
    private readonly Dictionary<string, Style> _byId;

    public StyleTable(Styles? styleDefinitions)
    {
        _byId = new Dictionary<string, Style>(StringComparer.Ordinal);
        if (styleDefinitions is null) return;

        // A style without a `w:styleId` is keyed by its display name with whitespace removed; such a style
        // never replaces one keyed by a real id. Otherwise a later style with the same key replaces an
        // earlier one.
        var idStyles = new HashSet<string>(StringComparer.Ordinal);
        foreach (var style in styleDefinitions.Elements<Style>())
        {
            var idValue = style.StyleId?.Value;
            // A whitespace-only w:styleId counts as absent and falls back to the name key.
            var hasId = !string.IsNullOrWhiteSpace(idValue);
            var key = hasId ? idValue! : NameKey(style.StyleName?.Val?.Value);
            // A style with neither a usable id nor a usable name is skipped.
            if (key is null) continue;
            if (hasId) idStyles.Add(key);
            else if (idStyles.Contains(key)) continue;
            _byId[key] = style;
            if (OoxmlToken.OnOff(style.Default) is true)
            {
                // The first default paragraph style wins, even when a later style replaces its
                // entry under the same key.
                if (StyleTypeIs(style, "paragraph") && DefaultParagraphStyleId is null)
                    DefaultParagraphStyleId = key;
                if (StyleTypeIs(style, "table"))
                    HasDefaultTableStyle = true;
            }
        }
    }

    /// <summary>The paragraph style WML applies to a paragraph whose pPr names no w:pStyle.</summary>
    public string? DefaultParagraphStyleId { get; }

    public bool HasDefaultTableStyle { get; }

    // null when the id is unknown or the style is of a different kind — e.g. a run naming a paragraph
    // style as its rStyle falls back to no style rather than applying it.
    public Style? Find(string? styleId, StyleKind kind)
    {
        // An id mapped to another style kind yields null, as does a null id.
        if (styleId is null || !_byId.TryGetValue(styleId, out var style) || !StyleTypeIs(style, KindKey(kind)))
            return null;
        return style;
    }

    // The `Hyperlink` character style id (any case) OR any character style whose display `w:name`, with spaces
    // removed, is "hyperlink" (any case).
    public bool IsHyperlinkCharacterStyle(string? styleId)
    {
        if (string.IsNullOrEmpty(styleId)) return false;
        // The id "Hyperlink" matches in any case, even with no such style declared.
        if (string.Equals(styleId, "Hyperlink", StringComparison.OrdinalIgnoreCase)) return true;
        if (_byId.TryGetValue(styleId, out var style) && StyleTypeIs(style, "character"))
        {
            var name = style.StyleName?.Val?.Value;
            if (name is not null)
                return name.Replace(" ", string.Empty).Equals("hyperlink", StringComparison.OrdinalIgnoreCase);
        }
        return false;
    }

    // The character style used for line numbers: the `LineNumber` id when declared as a character style,
    // else a character style whose display name, with spaces removed, is "linenumber" (any case).
    public string? FindLineNumberCharacterStyleId()
    {
        // The exact-case id is checked first; it is returned without looking at display names.
        if (_byId.TryGetValue("LineNumber", out var byId) && StyleTypeIs(byId, "character"))
            return "LineNumber";
        string? matched = null;
        foreach (var (id, style) in _byId)
        {
            if (!StyleTypeIs(style, "character")) continue;
            var name = style.StyleName?.Val?.Value;
            if (name is not null
                && name.Replace(" ", string.Empty).Equals("linenumber", StringComparison.OrdinalIgnoreCase)
                // Pick the ordinal-first id so the result does not depend on dictionary order.
                && (matched is null || string.CompareOrdinal(id, matched) < 0))
                matched = id;
        }
        return matched;
    }

    private static string? NameKey(string? name)
        => string.IsNullOrWhiteSpace(name) ? null : string.Concat(name.Where(c => !char.IsWhiteSpace(c)));

    private static string KindKey(StyleKind kind) => kind switch
    {
        StyleKind.Character => "character",
        StyleKind.Table => "table",
        _ => "paragraph",
    };

    // Unspecified w:type is a paragraph style.
    private static bool StyleTypeIs(Style style, string kind) => (OoxmlToken.RawText(style.Type) ?? "paragraph") == kind;
}

internal enum StyleKind
{
    Paragraph,
    Character,
    Table,
}
