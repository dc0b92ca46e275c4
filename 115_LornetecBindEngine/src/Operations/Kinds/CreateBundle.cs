using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Operations.Kinds;

/// <summary>
/// Makes a bundle from a rule pack.
///
/// A bundle carries a title for the cover page, who it is prepared by, the audience it is for, and a tree of sections. With the "sections" seed the tree starts from the pack's sections, each filled
/// with the picked library documents; "empty" gives a bundle to build from scratch.
/// </summary>
internal sealed partial class CreateBundle : OperationKind<JsonObject>
{
    /// <summary>
    /// A null refusal lets the operation go ahead. It is refused as "notFound" only when neither
    /// the named pack nor a default pack can be found.
    /// </summary>
    public override RefusalDto? Check(OperationCheck check, JsonObject payload) =>
        Block(check, payload) is not null ? null : new RefusalDto { ReasonKey = "notFound" };

    /// <summary>The rule pack it starts from — the one named, or the resolved default when the caller named none. Null when neither exists.</summary>
    private static JsonObject? Block(OperationCheck a, JsonObject b) => SetRulePack.PackFor(a.Engine, a.Matter, MatterJson.Str(b, "rulePackId") ?? "");

    /// <summary>
    /// Matches on the payload's own rulePackId; when the caller named none, on the id of the pack that Normalise attached.
    /// </summary>
    private static JsonObject? InFolder(JsonObject a, JsonObject b) => MatterJson.Objects(a, "rulePacks").FirstOrDefault(r => MatterJson.Str(r, "id") == (string.IsNullOrEmpty(MatterJson.Str(b, "rulePackId")) ? MatterJson.Str(b["rulePack"], "id") : MatterJson.Str(b, "rulePackId")));

    /// <summary>
    /// Matches only the whole word, in any case. "Trial Bundle" matches, but "Bundles" does not.
    /// </summary>
    [System.Text.RegularExpressions.GeneratedRegex(@"\bbundle\b", RegexOptions.IgnoreCase)]
    private static partial Regex Noun();

    /// <summary>
    /// The bundle, with the pack it starts from attached.
    /// </summary>
    public override JsonObject? Normalise(OperationCheck check, JsonObject payload)
    {
        var pack = Block(check, payload);
        if (pack is null)
        {
            return null;
        }

        // Read from the caller's payload before cloning. A name is suggested only when the caller
        // gave none.
        var blank = MatterJson.Str(payload, "name") is null;
        var o = payload.DeepClone().AsObject();

        // Project adds this copy to the matter when the matter does not already hold the pack.
        o["rulePack"] = pack.DeepClone();

        if (OperationNumbering(check.Engine, pack) is { } numbering)
        {
            o["numbering"] = numbering;
        }

        if (blank)
        {
            var suggested = MatterJson.Str(pack, "name");
            if (suggested is not null)
            {
                // "Rule Pack Name bundle" — but not when the pack's name already holds the word, where it would read "bundle bundle".
                var descriptive = MatterJson.Str(payload, "seed") == "empty" ? "Bundle" : Noun().IsMatch(suggested) ? suggested : suggested + " bundle";
                var taken       = MatterJson.Objects(check.Matter, "bundles").Select(b => MatterJson.Str(b, "name")).ToHashSet();
                var name        = descriptive;
                // The counter starts at 2. If "Trial bundle" and "Trial bundle 2" are both taken,
                // the name becomes "Trial bundle 3".
                for (var i = 2; taken.Contains(name); i++)
                {
                    name = $"{descriptive} {i}";
                }

                o["name"] = name;
                // The title is set to empty only when the caller gave none. A caller's title is
                // kept.
                o["title"] ??= "";
            }
        }

        return o;
    }

    /// <summary>
    /// The numbering a new bundle starts from — the default numbering style patched onto the pack. Null when there is no default style, when no policy sets one and the pack leaves numbering plain,
    /// or when forking the pack with it changes nothing the style holds.
    /// </summary>
    private static JsonObject? OperationNumbering(OperationEngine engine, JsonObject pack)
    {
        if (engine.Options.Settings is not { } settings || settings.DefaultNumberingStyle() is not { } fallback)
        {
            return null;
        }

        // With no policy default, the fallback style is applied only to a pack whose numbering is
        // plain, so a pack's own numbering is kept.
        if (settings.PolicyDefault("defaultNumberingStyleId") is null && !NumberingStylePatch.LeavesNumberingPlain(pack))
        {
            return null;
        }

        var style = NumberingStylePatch.For(pack, fallback);
        var fork  = CustomiseRulePack.Fork(pack, null, style);
        // Returns null when forking the pack with the style leaves every key the style sets the
        // same as in the pack. In that case the pack already numbers this way, and the bundle
        // keeps the pack as it stands.
        return style.Select(kv => kv.Key).All(k => JsonNode.DeepEquals(fork[k], pack[k])) ? null : style;
    }

    public override void Project(Projection p, JsonObject payload)
    {
        var matter   = p.Matter;
        var bundles  = MatterJson.Items(matter, "bundles");
        var resolved = p.IdsFor(() =>
        {
            var taken = MatterJson.Objects(matter, "bundles").Select(b => MatterJson.Str(b, "id")).ToHashSet();
            // Starts one past the bundle count and skips ids already in use. With b-1 and b-3, the
            // count of 2 gives b-3, which is taken, so the id is b-4.
            var i     = bundles.Count + 1;
            while (taken.Contains($"b-{i}"))
            {
                i++;
            }

            return new[] { $"b-{i}" };
        })[0];

        // A bundle reads its pack through the id it carries, so the pack must be on the matter. When the matter already holds it, it is used as it stands; otherwise the caller's copy is added.
        var rulePack = InFolder(matter, payload);
        if (rulePack is null && payload["rulePack"] is JsonObject supplied)
        {
            MatterJson.Items(matter, "rulePacks").Add(rulePack = supplied.DeepClone().AsObject());
        }

        // With no pack to read, no bundle is made.
        if (rulePack is null)
        {
            return;
        }

        var name    = MatterJson.Str(payload, "name") ?? "";
        var picks   = payload["fill"]?.AsArray().OfType<JsonObject>().ToList() ?? [];
        // Only the pack's top-level sections are copied, by id and title, and each gets the picks
        // made for it.
        var seeded  = MatterJson.Str(payload, "seed") == "sections" ? MatterJson.Objects(rulePack, "sections").Select(s => (JsonNode)new JsonObject
                                                    {
                                                        ["id"]       = MatterJson.Str(s, "id"),
                                                        ["title"]    = MatterJson.Str(s, "title"),
                                                        ["children"] = Documents(picks, MatterJson.Str(s, "id")),
                                                    }).ToArray()
                          : Array.Empty<JsonNode>();

        // The matter must hold an audienceList object; without one, this line throws.
        var list  = matter["audienceList"]!.AsObject();
        // The pack's default audience when the list holds it, else the list's default tier.
        var tier  = (MatterJson.Objects(list, "tiers").FirstOrDefault(t => MatterJson.Str(t, "id") == MatterJson.Str(rulePack, "defaultAudience")) is { } found
                        ? MatterJson.Str(found, "id")
                        : null) ??
                    Audiences.DefaultTierOf(list);
        // Prepared-by is taken from the last bundle that has details; empty otherwise.
        var prep  = MatterJson.Objects(matter, "bundles").LastOrDefault(b => b["details"] is JsonObject) is { } last ?
                        MatterJson.Str(last["details"], "preparedBy") ?? "" : "";
        var title = MatterJson.Str(payload, "title");

        var bundle = new JsonObject
                     {
                         ["id"]         = resolved,
                         ["name"]       = name,
                         ["state"]      = "draft",
                         ["rulePackId"] = MatterJson.Str(rulePack, "id"),
                     };
        // An audience the caller names wins over the pack's default.
        bundle["audienceId"] = MatterJson.Str(payload, "audienceId") ?? tier;
        bundle["finals"]     = new JsonArray();
        bundle["root"]       = new JsonObject
                               {
                                   ["id"]       = $"root-{resolved}",
                                   ["title"]    = name,
                                   ["children"] = new JsonArray(seeded),
                               };
        bundle["details"] = new JsonObject
                            {
                                ["hearing"] = payload["hearing"]?.DeepClone() ??
                                              new JsonObject
                                              {
                                                  ["type"] = "",
                                              },
                                ["bundleTitle"] = title ?? name,
                                ["preparedBy"]  = prep,
                                ["series"]      = new JsonArray(),
                            };

        bundles.Add(bundle);

        // A bundle that comes with a numbering moves onto a fork of its pack that carries it.
        if (payload["numbering"] is JsonObject numbering)
        {
            // The fork takes the new bundle's id and the numbering from Normalise.
            SetRulePack.MoveTo(matter, bundle, CustomiseRulePack.Fork(rulePack, resolved, numbering));
        }

        return;

        // A pick brings in every library document that shares its sourceId, so one pick can add
        // several entries.
        JsonArray Documents(IReadOnlyList<JsonObject> f, string? sectionId) =>
        new(f
                      .Where(d => MatterJson.Str(d, "sectionId") == sectionId)
                      .SelectMany(d => MatterJson.Objects(matter, "library").Where(s => MatterJson.Str(s, "sourceId") == MatterJson.Str(d, "sourceId")))
                      .Select(d => (JsonNode)new JsonObject
                                   {
                                       // A library document with id "d7" becomes an entry with id
                                       // "e-d7".
                                       ["id"]         = $"e-{MatterJson.Str(d, "id")}",
                                       ["documentId"] = MatterJson.Str(d, "id"),
                                       ["state"]      = "included",
                                   })
                      .ToArray());
    }
}
