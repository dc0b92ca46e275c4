namespace Lornetec.Bind.Text.Unicode;

/// <summary>
/// The case-insensitive equivalence classes a character class is widened by: the Unicode
/// folding relation for a full (code point) set, the UTF-16 unit relation for a BMP set.
/// </summary>
internal static class EquivalenceClasses
{
    public static IReadOnlyList<int[]> All(bool full) => CaseFolding.FoldClasses(full);
}
