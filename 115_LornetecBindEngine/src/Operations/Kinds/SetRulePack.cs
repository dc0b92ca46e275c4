/*
 * Checks and applies a switch of one bundle's rule pack. CheckBundle resolves the requested pack
 * from the matter's own packs, then the settings catalogue. It refuses the switch when the pack is
 * missing, shared at another version, or would change a continuing series' numbering, and
 * otherwise stores a copy of the pack and any planned section moves in the payload. Project later
 * reads that copy, writes it into the matter's packs with MoveTo, and rebuilds the draft's
 * top-level sections from the plan.
 */
using System.Text.Json.Nodes;

using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Operations.Kinds;

/// <summary>Set rule pack.
/// The pack in force for a matter is its snapshot — named by the bundle's
/// `rulePackId`, looked up among the matter's own packs then the catalogue.
/// Switching snapshots the chosen pack's current version into the matter, so a
/// later catalogue edit no longer reaches this matter.</summary>
internal sealed class SetRulePack : OperationKind<JsonObject>
{
    public override Checked CheckBundle(OperationCheck check, JsonObject bundle, JsonObject payload)
    {
        string chosenId = MatterJson.Str(payload, "rulePackId") ?? "";
        JsonObject? to = PackFor(check.Engine, check.Matter, chosenId);
        // A customised pack is accepted only when its id equals the fork id built from its source
        // pack's id and this bundle's id; otherwise it is treated as not found.
        if (to is null
            || (to["customisedFrom"] is JsonObject a
                && MatterJson.Str(to, "id") != CustomiseRulePack.ForkId(MatterJson.Str(a, "id"), MatterJson.Str(bundle, "id"))))
        {
            return Checked.Refuse("notFound");
        }

        // Counts the other bundles that use this pack, either directly by id or through a pack
        // customised from it.
        int snapshots = MatterJson.Objects(check.Matter, "bundles")
            .Count(b => MatterJson.Str(b, "id") != MatterJson.Str(bundle, "id")
                && (MatterJson.Str(b, "rulePackId") == MatterJson.Str(to, "id")
                    || MatterJson.Str(MatterJson.PackOf(check.Matter, b)["customisedFrom"], "id") == MatterJson.Str(to, "id")));
        // Refuses only when other bundles use the pack and the matter already holds this id at a
        // different version, because MoveTo would overwrite that shared copy. A pack resolved from
        // the matter itself compares equal to its own copy and passes.
        if (snapshots > 0
            && FindMatterPack(check.Matter, MatterJson.Str(to, "id") ?? "") is { } existing
            && MatterJson.Str(existing, "version") != MatterJson.Str(to, "version"))
        {
            return Checked.Refuse("packShared", new() { ["count"] = snapshots });
        }

        if (IdentityRefusal(check.Matter, bundle, to) is { } identity) return identity;

        // The payload carries a copy of the resolved pack so that Project applies exactly what was
        // checked, even if the catalogue changes afterwards.
        var moved = (JsonObject)payload.DeepClone();
        moved["rulePack"] = to.DeepClone();
        MatterJson.Put(moved, "sectionMoves", SectionMovesOf(check.Matter, bundle, to));
        return new Checked(Refusal: null, Payload: moved);
    }

    /// <summary>The proposal's <c>sectionMoves</c> for a switch, or none where
    /// the bundle is not a draft or the pack's structure is the same family as
    /// the bundle's own.</summary>
    internal static JsonObject? SectionMovesOf(JsonObject m, JsonObject bundle, JsonObject to)
        => (MatterJson.Str(bundle, "state") == "draft"
            && MainFamilyId(to) != MainFamilyId(MatterJson.PackOf(m, bundle)))
            ? SectionMovesFor((JsonObject)bundle["root"]!, to)
            : null;

    /// <summary>Plans the top-level sections after switching packs: the pack's
    /// own sections first, reusing existing ones by title, and the entries of
    /// the sections not reused as unsectioned.</summary>
    internal static JsonObject SectionMovesFor(JsonObject root, JsonObject pack)
    {
        // The set of ids in use covers every node under the root, descending only through
        // sections, so new section ids avoid clashing with any of them.
        var existing = Tree.Children(root).OfType<JsonObject>().Where(Tree.IsSection).ToList();
        var taken = new HashSet<string>(StringComparer.Ordinal);
        void take(JsonObject node)
        {
            foreach (var child in Tree.Children(node).OfType<JsonObject>())
            {
                taken.Add(MatterJson.Str(child, "id") ?? "");
                if (Tree.IsSection(child)) take(child);
            }
        }
        take(root);

        var reused = new HashSet<string?>(StringComparer.Ordinal);
        var sections = new JsonArray();
        foreach (var section in MatterJson.Objects(pack, "sections"))
        {
            string title = MatterJson.Str(section, "title") ?? "";
            // Title matching trims whitespace but is otherwise exact and case-sensitive. Each
            // existing section can be reused at most once, by the first pack section with the same
            // title.
            JsonObject? match = existing.FirstOrDefault(s =>
                !reused.Contains(MatterJson.Str(s, "id")) && (MatterJson.Str(s, "title") ?? "").Trim() == title.Trim());
            if (match is not null)
            {
                reused.Add(MatterJson.Str(match, "id"));
                sections.Add(new JsonObject { ["id"] = MatterJson.Str(match, "id"), ["title"] = MatterJson.Str(match, "title") });
                continue;
            }
            string id = MatterJson.Str(section, "id") ?? "";
            // The pack's id gets a numeric suffix until it is unused. For example, if "facts" and
            // "facts-2" are taken, the result is "facts-3".
            for (int n = 2; taken.Contains(id); n++) id = $"{MatterJson.Str(section, "id")}-{n}";
            taken.Add(id);
            sections.Add(new JsonObject { ["id"] = id, ["title"] = title });
        }

        // Lists the ids of entries held in existing sections that no pack section reuses.
        var unsectioned = new JsonArray(
            existing.Where(s => !reused.Contains(MatterJson.Str(s, "id")))
                .SelectMany(Tree.EntriesOf)
                .Select(n => (JsonNode?)MatterJson.Str(n, "id"))
                .ToArray());
        return new JsonObject { ["sections"] = sections, ["unsectioned"] = unsectioned };
    }

    /// <summary>Carries the switch's section moves.</summary>
    private static void ApplySectionMoves(JsonObject root, JsonObject move)
    {
        var children = Tree.Children(root);
        // ToDictionary throws on a null or repeated id, so top-level section ids must be present
        // and distinct.
        var existing = children.OfType<JsonObject>().Where(Tree.IsSection)
            .ToDictionary(s => MatterJson.Str(s, "id")!, StringComparer.Ordinal);
        var reused = MatterJson.Objects(move, "sections")
            .Select(s => MatterJson.Str(s, "id")).ToHashSet(StringComparer.Ordinal);
        // Entries of sections absent from the move are computed from the current tree. They are
        // kept, but their sections are dropped.
        var kept = children.OfType<JsonObject>().Where(s => Tree.IsSection(s) && !reused.Contains(MatterJson.Str(s, "id")))
            .SelectMany(Tree.EntriesOf).ToList();
        var plain = children.OfType<JsonObject>().Where(n => !Tree.IsSection(n)).ToList();
        var sections = MatterJson.Objects(move, "sections")
            .Select(s => existing.GetValueOrDefault(MatterJson.Str(s, "id")!) ?? new JsonObject
            {
                ["id"] = MatterJson.Str(s, "id"), ["title"] = MatterJson.Str(s, "title"), ["children"] = new JsonArray(),
            })
            .ToList();
        // The new order is the moved sections in pack order, then non-section top-level entries,
        // then the entries from dropped sections.
        children.Clear();
        foreach (var entry in sections.Concat(plain).Concat(kept))
        {
            ((JsonArray?)entry.Parent)?.Remove(entry);
            children.Add(entry);
        }
    }

    /// <summary>Who may not change structure: a continue-series bundle's own.</summary>
    internal static Checked? IdentityRefusal(JsonObject m, JsonObject bundle, JsonObject to)
    {
        // Only a revising bundle that continues a series is restricted. It may switch only when
        // both packs produce an identical identity array.
        if (MatterJson.Str(bundle, "state") != "revising" || MatterJson.Str(bundle, "revisionKind") != "continueSeries"
            || JsonNode.DeepEquals(IdentityOf(MatterJson.PackOf(m, bundle)), IdentityOf(to)))
            return null;
        return Checked.Refuse("identityFields", new() { ["pack"] = MatterJson.Str(to, "name") ?? "" });
    }

    /// <summary>Which of the referenced packs does this matter use for a
    /// snapshot: one recorded with it, the shared catalogue's, or neutral.</summary>
    internal static JsonObject? PackFor(OperationEngine engine, JsonObject m, string rulePackId)
        => FindMatterPack(m, rulePackId) ?? CataloguePack(engine, rulePackId);

    private static JsonObject? FindMatterPack(JsonObject a, string b)
        => MatterJson.Objects(a, "rulePacks").FirstOrDefault(PackMatching(b));

    private static JsonObject? CataloguePack(OperationEngine a, string b)
    {
        // The exact id "neutral" returns the settings' neutral pack. "neutral@x" goes through the
        // ordinary catalogue search instead.
        if (b == "neutral") return a.Options.Settings?.NeutralPack();
        JsonObject? hit = a.Options.Settings?.RulePackCatalogue().Packs.FirstOrDefault(PackMatching(b));
        if (hit is null) return null;
        // Returns a detached copy without its "visible" field, so the catalogue entry itself is
        // never modified.
        var neutral = (JsonObject)hit.DeepClone();
        neutral.Remove("visible");
        return neutral;
    }

    /// <summary>Matches a pack by "&lt;id&gt;" or the spec's "&lt;id&gt;@&lt;version&gt;".</summary>
    private static Func<JsonObject, bool> PackMatching(string rulePackId)
    {
        // The id is split at the first '@'. For example, "std@3" matches id "std" at version "3",
        // while "std" matches the first pack with that id at any version.
        int at = rulePackId.IndexOf('@', StringComparison.Ordinal);
        string baseId = at < 0 ? rulePackId : rulePackId[..at];
        string? version = at < 0 ? null : rulePackId[(at + 1)..];
        return p => MatterJson.Str(p, "id") == baseId && (version is null || MatterJson.Str(p, "version") == version);
    }

    /// <summary>What determines a matter's numbering.</summary>
    private static JsonArray IdentityOf(JsonObject pack)
    {
        var t = pack["templates"];
        // The index flag is templates.index.enabled when that is set. Otherwise it is true unless
        // changePolicy outputs include "productionLog".
        bool indexOn = (bool?)t?["index"]?["enabled"]
            ?? !(pack["changePolicy"]?["outputs"] as JsonArray ?? new JsonArray()).Any(o => (string?)o == "productionLog");
        // The fields are compared by position through DeepEquals. They are cloned because the
        // nodes already belong to the pack.
        return new JsonArray(pack["changePolicy"]?["numbering"]?.DeepClone(), pack["changePolicy"]?["numberingScope"]?.DeepClone(),
            pack["changePolicy"]?["numberingStart"]?.DeepClone(), pack["changePolicy"]?["sectionNumbers"]?.DeepClone(), pack["changePolicy"]?["sectionSeparator"]?.DeepClone(), pack["identifierSeries"]?.DeepClone(), t?["cover"]?["enabled"]?.DeepClone(), indexOn);
    }

    /// <summary>Counter starts the switch would orphan.</summary>
    internal static IEnumerable<JsonObject> DroppedStarts(JsonObject details, JsonObject to)
        => MatterJson.Objects(details, "series").Where(s => !MatterJson.Objects(to, "identifierSeries")
            .Any(x => MatterJson.Str(x, "id") == MatterJson.Str(s, "seriesId")));

    public override void Project(Projection p, JsonObject payload)
    {
        // Prefers the pack copy stored by CheckBundle and falls back to the matter's own pack by
        // id. With no bundle or no pack, nothing changes.
        JsonObject? to = payload["rulePack"] as JsonObject ?? FindMatterPack(p.Matter, MatterJson.Str(payload, "rulePackId") ?? "");
        JsonObject? draft = p.Bundle;
        if (draft is null || to is null) return;
        MoveTo(p.Matter, draft, to);
        if (payload["sectionMoves"] is JsonObject move) ApplySectionMoves((JsonObject)draft["root"]!, move);
    }

    /// <summary>Places a matter pack into a bundle.</summary>
    internal static void MoveTo(JsonObject m, JsonObject bundle, JsonObject to)
    {
        to = (JsonObject)to.DeepClone();
        var packs = MatterJson.Items(m, "rulePacks");
        // Replaces a matter pack with the same bare id or appends a new one, so the matter holds
        // one copy per id.
        int i = packs.OfType<JsonObject>().ToList().FindIndex(x => MatterJson.Str(x, "id") == MatterJson.Str(to, "id"));
        if (i < 0) packs.Add(to); else packs[i] = to;
        // The bundle records the bare id without any version suffix.
        bundle["rulePackId"] = MatterJson.Str(to, "id");
        if (bundle["details"] is JsonObject details)
        {
            // The set compares series objects by reference. The kept series are cloned because
            // they still belong to the old array.
            var droppedStarts = DroppedStarts(details, to).ToHashSet();
            details["series"] = new JsonArray(MatterJson.Objects(details, "series").Where(s => !droppedStarts.Contains(s))
                .Select(s => (JsonNode?)s.DeepClone()).ToArray());
        }
    }

    /// <summary>The id a pack was customised from, else its own.</summary>
    internal static string? MainFamilyId(JsonObject pack)
        => MatterJson.Str(pack["customisedFrom"], "id") ?? MatterJson.Str(pack, "id");
}
