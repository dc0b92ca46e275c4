using System;
using System.Collections.Generic;
using System.Linq;
using SkiaSharp;

namespace Lornetec.Docx.Layout.Fonts;

// Maps localized family names, read from each installed family's own name
// records, to the installed family they belong to, so a document that names a
// family in another language still finds the face.
internal sealed partial class LocalizedFamilyIndex
{
    // 'name': the naming table the aliases are read from.
    private static readonly uint NameTableTag = 0x6E616D65;

    // Name IDs read as family aliases: the family name (1) and the typographic family name (16).
    private static readonly ushort[] FamilyNameIds = [1, 16];

    /// <summary>
    /// The index is built at most once per instance, even under concurrent first lookups.
    /// </summary>
    private readonly Lazy<IReadOnlyDictionary<string, string>> index;

    // Construct an index that enumerates the given manager's families, built lazily
    // on first lookup.
    public LocalizedFamilyIndex(SKFontManager fontManager) =>
        index = new Lazy<IReadOnlyDictionary<string, string>>(() => BuildIndex(fontManager), isThreadSafe: true);

    // Process-wide index over the platform default manager.
    public static LocalizedFamilyIndex Default { get; } = new(SKFontManager.Default);

    // Resolves a localized family alias to the installed family, or null when the
    // name is plain ASCII or no alias applies.
    public string? ResolveCanonical(string family) =>
        string.IsNullOrWhiteSpace(family) || IsPlainAscii(family)
            ? null
            : index.Value.TryGetValue(family.Trim(), out var canonical) ? canonical : null;

    /// <summary>
    /// Reading this forces the whole index to be built.
    /// </summary>
    public bool IsEmpty => index.Value.Count == 0;

    private static bool IsPlainAscii(string value)
    {
        foreach (var ch in value)
        {
            // Any char above 127, including each half of a surrogate pair, makes the name
            // non-ASCII.
            if (ch > 127) return false;
        }
        return true;
    }

    /// <summary>
    /// A failure reading the manager is never passed on. A failing count gives an empty map, and a
    /// failing family or style is skipped, so the index may be partial.
    /// </summary>
    private static IReadOnlyDictionary<string, string> BuildIndex(SKFontManager fontManager)
    {
        var map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        int count;
        try { count = fontManager.FontFamilyCount; }
        catch { return map; }

        for (var index = 0; index < count; index++)
        {
            string family;
            try { family = fontManager.GetFamilyName(index); }
            catch { continue; }
            if (string.IsNullOrWhiteSpace(family)) continue;

            SKTypeface? face = null;
            try
            {
                using var styles = fontManager.GetFontStyles(index);
                // Only the first style of each family is read for aliases. The family name records
                // are assumed to be shared by every style.
                if (styles.Count > 0)
                    face = styles.CreateTypeface(0);
            }
            catch { }
            if (face is null) continue;

            try
            {
                foreach (var alias in LocalizedFamilyAliases(face))
                {
                    // ASCII aliases and the family's own name are skipped. The index therefore
                    // holds only names that ResolveCanonical would actually look up.
                    if (IsPlainAscii(alias) || alias.Equals(family, StringComparison.OrdinalIgnoreCase))
                        continue;

                    // First enumerated family wins for a shared localized name.
                    map.TryAdd(alias, family);
                }
            }
            finally
            {
                // Each probe face is disposed even when reading its aliases throws.
                face.Dispose();
            }
        }

        return map;
    }
}
