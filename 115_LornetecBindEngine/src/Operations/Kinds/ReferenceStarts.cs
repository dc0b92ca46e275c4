namespace Lornetec.Bind.Engine.Operations.Kinds;

using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

using Lornetec.Bind.Types;

/// <summary>Series starts and code prefixes read off a matter's reference.</summary>
internal static partial class ReferenceStarts
{
    /// <summary>The run starts with the reference's prefix filled in: a start of a
    /// Bates series without a prefix takes it, and every Bates series without a
    /// start gets one at its next free number. A reference with no leading
    /// letters leaves the starts as they are.</summary>
    public static IReadOnlyList<SeriesStart> Effective(
        string reference,
        IReadOnlyList<SeriesStart>? starts,
        IEnumerable<IdentifierSeries> series,
        IEnumerable<(string? series, string? value)>? assigned)
    {
        // Null starts count as none.
        var runs = starts ?? [];
        var prefix = Prefix(reference);
        // With no prefix, even unprefixed starts come back unchanged.
        if (prefix.Length == 0)
        {
            return runs;
        }
        var batesSeries = series.Where(s => s.Kind == IdentifierSeriesKind.Bates).ToList();
        var filled = new List<SeriesStart>();
        // Only starts for Bates series take the prefix. An explicit prefix is kept, and starts for
        // other series stay unprefixed.
        filled.AddRange(runs.Select(s => s.Prefix is null && Has(s.SeriesId) ? s with { Prefix = prefix } : s));
        // A Bates series that already has any start is not given a second one.
        filled.AddRange(
            batesSeries
                .Where(s => runs.All(x => x.SeriesId != s.Id))
                .Select(s => new SeriesStart
                {
                    SeriesId = s.Id,
                    Prefix = prefix,
                    Start = Lornetec.Bind.Engine.Views.Numbering.SeriesDetails.NextFree(s.Id, s.Pattern, prefix, assigned),
                }));

        return [.. filled];

        bool Has(string id) => batesSeries.Any(s => s.Id == id);
    }

    /// <summary>The effective starts for the matter's reference and its assigned identifiers.</summary>
    /// <param name="m">The matter.</param>
    /// <param name="starts">The run Starts.</param>
    /// <param name="series">The matter's identifier series.</param>
    public static IReadOnlyList<SeriesStart> Effective(
        JsonObject m,
        IReadOnlyList<SeriesStart>? starts,
        IEnumerable<IdentifierSeries> series) =>
        Effective(
            MatterJson.Str(m, "reference") ?? "",
            starts,
            series,
            MatterJson.Objects(m, "assignedIdentifiers").Select(a =>
                (series: MatterJson.Str(a, "seriesId"), value: MatterJson.Str(a, "value"))));

    public static string Prefix(JsonObject m) => Prefix(MatterJson.Str(m, "reference") ?? "");

    /// <summary>
    /// "abc-12" gives "ABC". "12abc" gives "", because the match must begin at the first character.
    /// </summary>
    public static string Prefix(string reference) => Leading().Match(reference).Value.ToUpperInvariant();

    /// <summary>
    /// Only ASCII letters match, so an accented letter ends the prefix.
    /// </summary>
    [GeneratedRegex("^[A-Za-z]+")]
    private static partial Regex Leading();
}
