namespace Lornetec.Bind.Text;

using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Case-folding classes loaded from embedded data, for both the UTF-16 unit and the Unicode
/// folding relation.
/// </summary>
internal static class CaseFolding
{
    private sealed record Table(int[][] Units, int[][] Unicode);

    /// <summary>
    /// Loaded once on first access, even with concurrent callers. A failed load is cached and
    /// rethrown on later accesses.
    /// </summary>
    private static readonly Lazy<Table> TheTable = new(LoadTable);

    /// <summary>
    /// The case-folding classes (each class's members) of the unit or Unicode folding relation.
    /// </summary>
    public static IReadOnlyList<int[]> FoldClasses(bool isUnicode)
        => isUnicode ? TheTable.Value.Unicode : TheTable.Value.Units;

    /// <summary>
    /// Each map is built only when its relation is first folded.
    /// </summary>
    private static readonly Lazy<Dictionary<int, int[]>> UnicodeMap = new(
        () => Build(TheTable.Value.Unicode));

    private static readonly Lazy<Dictionary<int, int[]>> UnitMap = new(
        () => Build(TheTable.Value.Units));

    /// <summary>
    /// The fold class that contains <paramref name="cp"/> (just <paramref name="cp"/> itself if it
    /// belongs to none).
    /// </summary>
    public static int[] Fold(int cp, bool isUnicode)
        => (isUnicode ? UnicodeMap.Value : UnitMap.Value).TryGetValue(cp, out var m)
            ? m
            : [cp];

    /// <summary>
    /// Every member of a class maps to that class's single array. ToDictionary throws if a code
    /// point appears in two classes.
    /// </summary>
    private static Dictionary<int, int[]> Build(int[][] classes)
        => classes
            .SelectMany(g => g.Select(cp => (cp, g)))
            .ToDictionary(x => x.cp, x => x.g);

    /// <summary>Loads the embedded case-folding data on first use.</summary>
    private static Table LoadTable() => EmbeddedJson.Load<Table>("Find.CaseFolding.json");
}
