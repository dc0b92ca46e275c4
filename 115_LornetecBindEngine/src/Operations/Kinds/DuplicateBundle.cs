/*
 * Duplicates a bundle on a matter in two steps. Check refuses unless the source bundle exists, the
 * audience is one of the matter's and the name is not blank. Normalise then freezes into the
 * payload a deep copy of the source, its customised rule pack if it has one, and Bates starts
 * worked out from the matter's current numbering. Project applies that payload: it picks a fresh
 * bundle id, forks any carried pack under an id tied to the new bundle, and appends a draft copy.
 * Normalise relies on Check having passed, since it dereferences the source with a null-forgiving
 * operator.
 */
namespace Lornetec.Bind.Engine.Operations.Kinds;

using System.Text.Json.Nodes;
using Lornetec.Bind.Types;

/// <summary>Copies a bundle under a new name and audience.</summary>
internal sealed class DuplicateBundle : OperationKind<JsonObject>
{
    /// <summary>
    /// A missing bundle, a missing or unknown audience and a blank name all give the same
    /// "notFound" refusal.
    /// </summary>
    public override RefusalDto? Check(OperationCheck check, JsonObject payload) =>
        MatterJson.Bundle(check.Matter, MatterJson.Str(payload, "bundleId")) is not null
            && MatterJson.Str(payload, "audienceId") is { } a
            && Audiences.IsAudience(check.Matter, a)
            && !string.IsNullOrWhiteSpace(MatterJson.Str(payload, "name"))
            ? null : new RefusalDto
            {
                ReasonKey = "notFound"
            };

    public override JsonObject Normalise(OperationCheck check, JsonObject payload)
    {
        var source = MatterJson.Bundle(check.Matter, MatterJson.Str(payload, "bundleId"))!;
        // A customised pack the source cites travels with the copy.
        var pack = MatterJson.PackOf(check.Matter, source);
        var batch = new JsonObject
        {
            ["bundleId"] = MatterJson.Str(payload, "bundleId"),
            ["name"] = MatterJson.Str(payload, "name"),
            ["audienceId"] = MatterJson.Str(payload, "audienceId"),
            ["copy"] = source.DeepClone(),
        };
        // Only a pack with customisedFrom is carried. Otherwise the copy keeps the source's
        // rulePackId as it stands.
        if (pack["customisedFrom"] is not null)
        {
            batch["rulePack"] = pack.DeepClone();
        }
        // The clone picks up where the matter's series already run, not where
        // the source left off.
        batch["series"] = CopyStarts(check.Matter, pack, source);
        return batch;
    }

    /// <summary>The clone's starts: one per Bates series of the pack that has a prefix,
    /// each starting after every number already spoken for on the matter.</summary>
    internal static JsonArray CopyStarts(JsonObject m, JsonObject pack, JsonObject source)
    {
        // The matter prefix is the reference's leading letters, upper-cased. It is the fallback
        // for any series the source has no prefix for.
        var prefix = ReferenceStarts.Prefix(m);
        // The source's row labels and their identifier labels count as taken in every series.
        var used = PolicyInputs.NumberingOf(m, source).Rows
            .SelectMany(r => (r.Identifiers ?? []).Select(i => i.Label).Prepend(r.Label))
            .ToList();
        var assigned = MatterJson.Objects(m, "assignedIdentifiers")
            .Select(a => (series: MatterJson.Str(a, "seriesId"), value: MatterJson.Str(a, "value")))
            .ToList();
        // For each Bates series, the prefix is the one in the source's details.series row for that
        // series, or else the matter prefix. A series whose chosen prefix is empty gets no start.
        return new JsonArray(MatterJson.Objects(pack, "identifierSeries")
            .Where(s => MatterJson.Str(s, "kind") == "bates")
            .Select(s => (series: s, prefix: source["details"]?["series"] is JsonArray copied
                && copied.OfType<JsonObject>().FirstOrDefault(r => MatterJson.Str(r, "seriesId") == MatterJson.Str(s, "id")) is { } row
                && MatterJson.Str(row, "prefix") is { } own
                    ? own
                    : prefix))
            .Where(x => x.prefix.Length > 0)
            .Select(x => (JsonNode)new JsonObject
            {
                ["seriesId"] = MatterJson.Str(x.series, "id"),
                ["prefix"] = x.prefix,
                ["start"] = Lornetec.Bind.Engine.Views.Numbering.SeriesDetails.NextFree(
                    MatterJson.Str(x.series, "id")!,
                    MatterJson.Str(x.series, "pattern") ?? "",
                    x.prefix,
                    assigned.Concat(used.Select(l => (MatterJson.Str(x.series, "id"), l)))),
            })
            .ToArray());
    }

    public override void Project(Projection p, JsonObject payload)
    {
        if (payload["copy"] is not JsonObject bundle) return;
        var m = p.Matter;
        var id = p.IdsFor(() =>
        {
            // The search starts at count+1 and steps past taken ids. For example, bundles b-1 and
            // b-3 give a count of 2, so b-3 is tried, found taken, and b-4 is returned.
            var taken = MatterJson.Objects(m, "bundles").Select(b => MatterJson.Str(b, "id")).ToHashSet();
            var n = MatterJson.Items(m, "bundles").Count + 1;
            while (taken.Contains($"b-{n}")) n++;
            return [$"b-{n}"];
        })[0];
        string? rulePackId = MatterJson.Str(bundle, "rulePackId");
        if (payload["rulePack"] is JsonObject pack)
        {
            // A customised pack the source cites is forked for the copy.
            var dup = pack.DeepClone().AsObject();
            dup["id"] = rulePackId = CustomiseRulePack.ForkId(MatterJson.Str(pack["customisedFrom"], "id")!, id);
            // The matter may already hold a fork with this id; it is reused
            // rather than added twice.
            if (!MatterJson.Objects(m, "rulePacks").Any(r => MatterJson.Str(r, "id") == rulePackId))
            {
                MatterJson.Items(m, "rulePacks").Add(dup);
            }
        }
        var copy = Copy(
            bundle,
            id,
            MatterJson.Str(payload, "name")!,
            MatterJson.Str(payload, "audienceId")!,
            rulePackId);
        if (copy["details"] is JsonObject details)
        {
            // The starts frozen at Normalise are used as they are, not recomputed. A copy without
            // a details object gets no series.
            details["series"] = payload["series"]?.DeepClone() ?? new JsonArray();
        }
        MatterJson.Items(m, "bundles").Add(copy);
    }

    /// <summary>
    /// Resets the clone to a draft with its own id, name, audience and pack, empty finals and no
    /// revisionKind. Its root becomes root-{id}, titled with the name, and addedForFinal is cleared
    /// from each entry.
    /// </summary>
    internal static JsonObject Copy(
        JsonObject source,
        string id,
        string name,
        string audienceId,
        string? rulePackId)
    {
        var bundle = source.DeepClone().AsObject();
        bundle["id"] = id;
        bundle["name"] = name;
        bundle["audienceId"] = audienceId;
        bundle["state"] = "draft";
        bundle["rulePackId"] = rulePackId;
        bundle["finals"] = new JsonArray();
        bundle.Remove("revisionKind");
        var root = bundle["root"]!.AsObject();
        root["id"] = $"root-{id}";
        root["title"] = name;
        foreach (var section in Tree.EntriesOf(root))
        {
            section.Remove("addedForFinal");
        }
        return bundle;
    }
}
