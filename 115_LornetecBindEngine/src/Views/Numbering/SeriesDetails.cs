/*
 * Derives a bundle's identifier series details from the identifier values already assigned.
 * SeriesUseFor yields each series's assigned ranges and next free number. CheckSeriesStarts and
 * SeriesFormatsFor consume that result to report problems with configured starts and to format
 * values for display. Numbers count only under a series's current prefix, which is found by
 * formatting a number and reading it back through the pattern.
 */
using System.Text.RegularExpressions;

namespace Lornetec.Bind.Engine.Views.Numbering;

using Types;

/// <summary>
/// Helpers for a bundle's identifier series details.
/// </summary>
internal static partial class SeriesDetails
{
    /// <summary>Each series's assigned ranges, read from the bundle's identifier records, and the
    /// number after the highest one assigned under the prefix of that series's start in
    /// <paramref name="starts"/>.</summary>
    public static IReadOnlyList<SeriesUse> SeriesUseFor(
        IReadOnlyList<AssignedIdentifierInput> assignedIdentifiers,
        IReadOnlyDictionary<string, string> bundleNames, NumberingPack pack,
        IReadOnlyList<SeriesStart>? starts = null) =>
        pack.IdentifierSeries.Select(series =>
        {
            // A series without a configured start finds its current prefix from number 1 under the
            // pack pattern.
            var start = starts?.FirstOrDefault(s => s.SeriesId == series.Id);
            var currentPrefix = CurrentPrefix(series, start);
            // `noise` ends one past the highest number assigned under the current prefix, so a
            // series with no matching assignments gets 1.
            var noise = 1L;
            var assigned = assignedIdentifiers.Where(a => a.SeriesId == series.Id).Select(a =>
            {
                // A value is one identifier or a range joined by an en dash; for a single
                // identifier, both ends are that value.
                var ends = a.Value.Split('–');
                var last = ends.Length > 1 ? ends[1] : ends[0];
                var id = Identifiers.ReadIdentifier(series.Pattern, last);
                // Unreadable values and numbers under another prefix leave `noise` alone; a last
                // end reading back as 15 under the current prefix makes it at least 16.
                if (id is { } read && read.Prefix == currentPrefix)
                {
                    noise = Math.Max(noise, read.Number + 1);
                }
                // An unreadable last end is stored with number 0, and the bundle id stands in for
                // a missing bundle name.
                return new AssignedRange(ends[0], last, id?.Number ?? 0,
                    bundleNames.GetValueOrDefault(a.BundleId) ?? a.BundleId, a.FinalNumber);
            }).ToList();
            return new SeriesUse(series.Id, assigned, noise);
        }).ToList();

    /// <summary>The number after the highest one assigned to the series under the pattern's
    /// current prefix.</summary>
    public static long NextFree(string seriesId, string pattern, string prefix,
        IEnumerable<(string, string?)> assigned)
    {
        // Formatting number 1 and reading it back gives the prefix in the same form as prefixes
        // read from assigned values.
        var currentPrefix = Identifiers.ReadIdentifier(pattern,
            Identifiers.FormatIdentifier(Identifiers.PatternWithPrefix(pattern, prefix), 1, null))?.Prefix;
        var next = 1L;
        foreach (var (id, value) in assigned)
        {
            // Entries of other series and entries with no value are skipped.
            if (id != seriesId || value is not { } v) continue;
            var ends = v.Split('–');
            // The last piece of the split is the range's last identifier.
            var last = ends[^1];
            if (Identifiers.ReadIdentifier(pattern, last) is { } read
                && read.Prefix == currentPrefix)
            {
                next = Math.Max(next, read.Number + 1);
            }
        }
        return next;
    }

    /// <summary>Param-bearing problems of the series starts against the patterns and the
    /// assigned ranges.</summary>
    public static IReadOnlyList<DetailsProblemDto> CheckSeriesStarts(
        IReadOnlyList<SeriesStart> starts, NumberingPack pack, IReadOnlyList<SeriesUse> seriesUse)
    {
        var problems = new List<DetailsProblemDto>();
        foreach (var start in starts)
        {
            // Starts naming a series absent from the pack are skipped without a problem.
            if (pack.IdentifierSeries.FirstOrDefault(s => s.Id == start.SeriesId) is not { } series) continue;
            var field = $"series.{start.SeriesId}.start";
            var pattern = Identifiers.PatternWithPrefix(series.Pattern, start.Prefix);
            // The checks run in this order and a start gets at most one problem; a ContinuesAfter
            // value must end in a digit.
            if (start.ContinuesAfter is not null && !TicketEnd().IsMatch(start.ContinuesAfter))
            {
                problems.Add(new DetailsProblemDto
                {
                    Field = $"series.{start.SeriesId}.continuesAfter",
                    Key = DetailsProblemKey.SeriesContinuesAfter,
                    Params = new Dictionary<string, object?> { ["value"] = start.ContinuesAfter }
                });
            }
            else if (start.Start < 1)
            {
                problems.Add(new DetailsProblemDto { Field = field, Key = DetailsProblemKey.SeriesStartBelowOne });
            }
            else if (seriesUse.FirstOrDefault(u => u.SeriesId == start.SeriesId) is { } range
                && range.Assigned.FirstOrDefault(r =>
                    Identifiers.ReadIdentifier(series.Pattern, r.From) is { } read
                    && read.Prefix == CurrentPrefix(series, start) && start.Start >= read.Number
                    && start.Start <= r.Last) is { } clash)
            {
                // A clash is a range, read under the current prefix, whose first number is at or
                // below the start and whose last number is at or above it; the message formats the
                // start and the next free number with the start's prefix and tokens.
                var tokens = TokensFor(series, start);
                problems.Add(new DetailsProblemDto
                {
                    Field = field,
                    Key = DetailsProblemKey.SeriesStartOverlaps,
                    Params = new Dictionary<string, object?>
                    {
                        ["value"] = Identifiers.FormatIdentifier(pattern, start.Start, tokens),
                        ["from"] = clash.From, ["to"] = clash.To, ["bundle"] = clash.BundleName,
                        ["final"] = clash.FinalNumber, ["next"] = Identifiers.FormatIdentifier(pattern, range.NextFree, tokens)
                    }
                });
            }
        }
        return problems;
    }

    /// <summary>Print formats per series: the pattern under the start's prefix, an example, the
    /// start and the next free number.</summary>
    public static IReadOnlyList<SeriesFormatDto> SeriesFormatsFor(
        IReadOnlyList<SeriesStart> starts, NumberingPack pack, IReadOnlyList<SeriesUse> seriesUse,
        string referencePrefix = "") =>
        pack.IdentifierSeries.Select(s =>
        {
            var start = starts.FirstOrDefault(x => x.SeriesId == s.Id);
            var pattern = Identifiers.PatternWithPrefix(s.Pattern, start?.Prefix);
            // A series missing from seriesUse shows 1 as its next free number, the same value
            // SeriesUseFor gives an unused series.
            var use = seriesUse.FirstOrDefault(u => u.SeriesId == s.Id);
            var tokens = TokensFor(s, start);
            // Responses series default to the reference prefix when one is given; other series use
            // the pattern's own prefix.
            return new SeriesFormatDto
            {
                SeriesId = s.Id,
                DefaultPrefix = referencePrefix.Length > 0 && s.Kind == IdentifierSeriesKind.Responses
                    ? referencePrefix
                    : Identifiers.SeriesPrefix(s.Pattern),
                Pattern = pattern,
                Example = Identifiers.FormatIdentifier(pattern, 1234, tokens),
                Start = Identifiers.FormatIdentifier(pattern, start?.Start ?? 1, tokens),
                NextFree = Identifiers.FormatIdentifier(pattern, use?.NextFree ?? 1, tokens)
            };
        }).ToList();

    /// <summary>
    /// Matches only when the final character is a digit; the end anchor also rejects a trailing
    /// newline.
    /// </summary>
    [GeneratedRegex("[0-9]\\z", RegexOptions.CultureInvariant)]
    private static partial Regex TicketEnd();

    /// <summary>The prefix the start's first number reads back with under the series pattern.</summary>
    private static string? CurrentPrefix(IdentifierSeries series, SeriesStart? start) =>
        Identifiers.ReadIdentifier(series.Pattern,
            Identifiers.FormatIdentifier(Identifiers.PatternWithPrefix(series.Pattern, start?.Prefix), start?.Start ?? 1, TokensFor(series, start)))?.Prefix;

    /// <summary>
    /// The start's party overrides the series party, and the submission token comes only from the
    /// start, so it is null without one.
    /// </summary>
    private static IdentifierTokens TokensFor(IdentifierSeries series, SeriesStart? start) =>
        new() { Party = Identifiers.PartyPrefix(start?.Party ?? series.Party), Submission = start?.Submission };
}
