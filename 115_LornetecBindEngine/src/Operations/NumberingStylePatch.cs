/*
 * Switches a ledger pack's numbering between a Bates identifier series and page numbers, and
 * returns a new object holding changePolicy, identifierSeries and stamps. For works on deep
 * clones, so the caller's pack is not modified. It adds or removes the Bates series, rewrites
 * stamp text through Restamp using the regex helpers, and sets policy values. Build then assembles
 * the result.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Operations;

internal static partial class NumberingStylePatch
{
    /// <summary>
    /// Build keeps only these policy keys, so any other key in the input changePolicy is absent
    /// from the result.
    /// </summary>
    private static readonly string[] PolicyKeys =
    {
        "numbering",
        "numberingScope",
        "numberingStart",
        "sectionNumbers",
        "sectionSeparator"
    };

    /// <summary>
    /// A missing policy or key gives null, which compares unequal, so the result is true only when
    /// both values are present and match.
    /// </summary>
    public static bool LeavesNumberingPlain(JsonObject pack) =>
        (pack["changePolicy"] is { } numberingPolicy ? MatterJson.Str(numberingPolicy, "numbering") : null) == "pageNumbers" &&
        (pack["changePolicy"] is { } scopePolicy ? MatterJson.Str(scopePolicy, "numberingScope") : null) == "bundle";

    /// <summary>
    /// Applies a numbering style to a ledger pack's change policy, identifier series and stamps.
    /// </summary>
    public static JsonObject For(JsonObject pack, NumberingStyleDto style)
    {
        var policy = (JsonObject)pack["changePolicy"]!.DeepClone();
        // Entries that aren't objects are dropped, and a missing array becomes an empty list.
        var series = pack["identifierSeries"]?.AsArray().OfType<JsonObject>()
            .Select(s => (JsonObject)s.DeepClone()).ToList()
            ?? new();
        var stamps = pack["stamps"]?.AsArray().OfType<JsonObject>()
            .Select(s => (JsonObject)s.DeepClone()).ToList()
            ?? new();

        bool hasBates = series.Any(s => MatterJson.Str(s, "kind") == "bates");
        if (style.Mode == NumberingStyleMode.Bates)
        {
            if (!hasBates)
            {
                var taken = series.Select(s => MatterJson.Str(s, "id")).ToHashSet();
                string id = "bates";
                // Takes the first free id: with "bates" and "bates-2" taken, the loop yields
                // "bates-3".
                for (int n = 2; taken.Contains(id); n++) id = $"bates-{n}";
                series.Add(new JsonObject
                {
                    ["id"] = id,
                    ["name"] = "Bates",
                    ["kind"] = "bates",
                    ["pattern"] = $"{{n:{style.BatesDigits ?? 8}}}",
                    ["scope"] = "matter",
                    ["subIdentifiers"] = "forbidden"
                });
                // Stamps change only when the series is newly added, with each page token such as
                // {page:4} becoming {id}. An existing Bates series leaves the stamps untouched.
                Restamp(stamps, s => LeadingPage().Replace(s, "{id}"));
            }
            policy["numbering"] = "identifierSeries";
            return Build(policy, series, stamps);
        }
        if (hasBates)
        {
            // Leaving Bates mode drops every Bates series and turns {id} tokens back into {page}.
            series.RemoveAll(s => MatterJson.Str(s, "kind") == "bates");
            Restamp(stamps, s => s.Replace("{id}", "{page}", StringComparison.Ordinal));
        }
        policy["numbering"] = style.Mode == NumberingStyleMode.PageNumbers
            ? "pageNumbers" : "identifierSeries";
        if (style.Mode == NumberingStyleMode.PageNumbers)
        {
            // A null style value keeps whatever the policy already holds for that key.
            SetEnum(policy, "numberingScope", style.NumberingScope);
            SetEnum(policy, "numberingStart", style.NumberingStart);
            SetEnum(policy, "sectionNumbers", style.SectionNumbers);
            SetEnum(policy, "sectionSeparator", style.SectionSeparator);
            if (style.PageStamp is { } template)
                Restamp(stamps, s => PageStampToBundle(s, template));
        }
        return Build(policy, series, stamps);
    }

    private static string PageStampToBundle(string content, string template)
    {
        var match = LeadingPage().Match(content);
        if (match is not { Success: true })
            return content;
        // A template other than a bare {page} or {section}{page} replaces the whole content and
        // takes the first page token with its format, so "Page {page}" on "p. {page:4}" gives
        // "Page {page:4}". A bare template swaps only each optional {section} plus page token, so
        // "{page}" turns "x {section}{page:3}" into "x {page:3}".
        return !IsBarePage(template)
            ? template.Replace("{page}", match.Value, StringComparison.Ordinal)
            : PageStampPattern().Replace(content, m => template.Replace("{page}", m.Groups[2].Value, StringComparison.Ordinal));
    }
    /// <summary>
    /// Group 2 is the page token with any colon-and-digit format, and group 1 is an optional
    /// {section} directly before it.
    /// </summary>
    [GeneratedRegex(@"(\{section\})?(\{page[:\d]*\})")]
    private static partial Regex PageStampPattern();

    [GeneratedRegex(@"\{page[:\d]*\}")]
    private static partial Regex LeadingPage();
    [GeneratedRegex(@"^(\{section\})?\{page\}$")]
    private static partial Regex BarePage();
    private static bool IsBarePage(string content) => BarePage().IsMatch(content);
    private static JsonObject Build(JsonObject policy,
                                    List<JsonObject> series,List<JsonObject> stamps) =>
        new JsonObject
        {
            ["changePolicy"] = new JsonObject(PolicyKeys.Where(k => policy[k] is not null)
                .Select(k => KeyValuePair.Create(k, policy[k]!.DeepClone()))),
            ["identifierSeries"] = new JsonArray([.. series]),
            ["stamps"] = new JsonArray([.. stamps])
        };
    private static void Restamp(List<JsonObject> stamps, Func<string,string> patch)
    {
        // A stamp with no content is patched starting from the empty string.
        foreach (var s in stamps)
            s["content"] = patch(MatterJson.Str(s, "content") ?? "");
    }

    private static void SetEnum<T>(JsonObject o, string key, T? value) where T : struct, Enum
    {
        if (value is { } v)
            o[key] = JsonSerializer.SerializeToNode(v, BindJson.Options);
    }
}
