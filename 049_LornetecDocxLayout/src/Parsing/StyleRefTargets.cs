using System.Diagnostics.CodeAnalysis;
using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Parsing;

/// <summary>
/// The sole story's STYLEREF target resolution: the targets of STYLEREF fields whose paragraph-style name
/// never names more than one paragraph's text, keyed by target name. Composition stamps resolved results
/// from this when the sole story's layout resolves them.
/// </summary>
internal sealed record StyleRefTargets(
    IReadOnlySet<string> Textless,
    IReadOnlyDictionary<string, string> SoleParagraphText,
    IReadOnlySet<string> Undefined)
{
    /// <summary>The empty resolution.</summary>
    public static StyleRefTargets None { get; } = new(
        new HashSet<string>(StringComparer.OrdinalIgnoreCase),
        new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase),
        new HashSet<string>(StringComparer.OrdinalIgnoreCase));

    /// <summary>
    /// For sole-story resolutions: field code → the names it depends on and whether the composition blanks it.
    /// </summary>
    public IReadOnlyDictionary<string, (IReadOnlySet<string>, bool)> PageDependent { get; init; } =
        new Dictionary<string, (IReadOnlySet<string>, bool)>();

    /// <summary>
    /// All sets and dictionaries in None compare names without case. PageDependent uses the default
    /// comparer unless one is supplied through init.
    /// </summary>
    public bool IsEmpty =>
        this == None || (Textless.Count == 0 && SoleParagraphText.Count == 0 && Undefined.Count == 0 && PageDependent.Count == 0);
}

/// <summary>
/// Resolves the style names a STYLEREF switch `\s` can name (ECMA-376 §17.16.5.61): the paragraph
/// styles, in order, whose id or names match the target; candidate names are their Word display names.
/// </summary>
internal static class StyleRefNameResolver
{
    /// <summary>
    /// Built-in style names Word displays under another name.
    /// </summary>
    private static readonly Dictionary<string, string> BuiltInDisplayNames = new(StringComparer.OrdinalIgnoreCase)
    {
        ["annotation text"] = "Comment Text",
        ["annotation reference"] = "Comment Reference",
        ["annotation subject"] = "Comment Subject",
        ["HTML Top of Form"] = "z-Top of Form",
        ["HTML Bottom of Form"] = "z-Bottom of Form",
    };

    /// <summary>
    /// The built-in display name for a style alias, or null when Word keeps the name as written.
    /// </summary>
    internal static string? LookupName(string styleName) => BuiltInDisplayNames.GetValueOrDefault(styleName);

    /// <summary>
    /// Splits a `w:aliases` list (comma-separated, ECMA-376 §17.7.4.2; Word joins the list with ", ")
    /// into its trimmed alias names.
    /// </summary>
    internal static IEnumerable<string> SplitAliases(string aliases) =>
        aliases.Split(',').Select(alias => alias.Trim());

    /// <summary>
    /// The candidate names for the target `\s` names: each style whose style ID matches the target
    /// ordinally, else each style with a name among the target's comma pieces, else each style with a
    /// comma piece of its names that matches the target. The candidates are those styles' display names.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Maintainability", "CA1502", Justification = "One documented resolution rule in one place.")]
    internal static List<string> Resolve(string target, IReadOnlyList<(string StyleId, string[] Names)> styles)
    {
        // The first tier is an exact, case-sensitive style id match. Later tiers run only when the
        // earlier ones find nothing.
        var cited = styles.Where(style => string.Equals(style.StyleId, target, StringComparison.Ordinal)).ToList();
        if (cited.Count == 0)
        {
            // The second tier treats the target as a comma list. For example, "Heading 1, Title"
            // covers both names, without case. Empty pieces are dropped.
            var covered = SplitAliases(target)
                .Where(alias => alias.Length > 0)
                .ToHashSet(StringComparer.OrdinalIgnoreCase);
            cited = styles.Where(style => style.Names.Any(covered.Contains)).ToList();
        }

        if (cited.Count == 0)
        {
            // The third tier splits each style name on commas. For example, a name "Heading 1,H1"
            // matches the target "h1".
            cited = styles.Where(style => style.Names.Any(name => name.Split(',').Any(piece =>
                string.Equals(piece.Trim(), target, StringComparison.OrdinalIgnoreCase)))).ToList();
        }

        // Each cited style gives one display name, in the order of styles. Duplicate names are
        // kept.
        return cited.Select(style => style switch
        {
            { Names: ["annotation reference", ..] } => "Comment Reference",
            { Names: ["annotation subject", ..] } => "Comment Subject",
            { Names: ["label", ..] } => "caption",
            _ => style.Names is { Length: > 0 } names && names[0] is { } brand && BuiltInDisplayNames.TryGetValue(brand, out var display)
                ? display
                : style.Names.Length > 1 && style.Names[1] is { } after && string.Equals(after, "2.0", StringComparison.Ordinal) ? style.Names[1]
                : style.Names.Length > 1 && style.Names[1] is { } after2 && string.Equals(after2, "TOC Heading", StringComparison.Ordinal)
                    && !string.IsNullOrEmpty(LookupName(style.Names[0])) ? style.Names[1]
                : style.Names[0],
        }).ToList();
    }
}
