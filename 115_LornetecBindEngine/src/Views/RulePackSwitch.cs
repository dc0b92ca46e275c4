/*
 * Builds confirmation previews for switching a bundle to another rule pack or adopting a
 * customised pack patch, without applying either. Both public entry points resolve the target pack
 * JSON and pass it to a shared core. The core wraps the change as a shadow manual bundle
 * operation, asks the operation engine whether it could apply, and runs the numbering preview with
 * that operation pending. It then compares the bundle's current pack with the target to list pack
 * changes, series starts that would be dropped and, for a switch only, how existing sections line
 * up with the target pack's sections.
 */
using System.Text.Json.Nodes;
using Lornetec.Bind.Engine.Operations;
using Lornetec.Bind.Engine.Operations.Kinds;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Views;

internal static class RulePackSwitch
{
    /// <summary>
    /// The switch confirmation: what changes when the bundle switches
    /// to another rule pack. It reports the policy verdict, the label
    /// effect, front-matter pages, pack changes, dropped series starts
    /// and section matches. The numbering preview projects the same
    /// pending switch, so the label effect and the page count come
    /// from one projection.
    /// </summary>
    public static RulePackSwitchPreviewDto Preview(
        ViewMatter view, OperationEngine ops,
        RulePackSwitchPreviewRequest request)
    {
        // An unknown pack id resolves to null here and ends the query as notFound before any
        // projection or policy check runs.
        var pack = Lornetec.Bind.Engine.Operations.Kinds.SetRulePack.PackFor(
            ops, ops.Snapshot, request.RulePackId)
            ?? throw new BindQueryException("notFound");
        return PreviewCore(view, ops, request.BundleId, "setRulePack",
            new JsonObject { ["rulePackId"] = request.RulePackId }, pack);
    }

    /// <summary>
    /// The customise confirmation: what adopting a customised pack
    /// patch changes, projected from the bundle's current pack. It
    /// reuses the switch preview's shapes; "from" is the bundle's
    /// current pack.
    /// </summary>
    public static RulePackSwitchPreviewDto CustomisePreview(
        ViewMatter view, OperationEngine ops,
        RulePackCustomisePreviewRequest request)
    {
        // The request patch may be null; it is carried through as a null payload value and still
        // handed to PreviewTo.
        var patch = MatterJson.Node(request.Patch);
        // The view resolves the request's bundle id to the internal id that the snapshot lookups
        // below expect.
        var bundleId = view.Bundle(request.BundleId).Id;
        var before = MatterJson.PackOf(
            ops.Snapshot, MatterJson.Bundle(ops.Snapshot, bundleId));
        // The payload gets a clone because a JsonNode can have only one parent, and the original
        // patch node is also passed to PreviewTo.
        return PreviewCore(view, ops, request.BundleId, "customiseRulePack",
            new JsonObject { ["patch"] = patch?.DeepClone() },
            CustomiseRulePack.PreviewTo(before, bundleId, patch));
    }

    private static RulePackSwitchPreviewDto PreviewCore(
        ViewMatter view, OperationEngine ops, string bundleIdDto, string kind,
        JsonObject payload, JsonObject after)
    {
        var bundle = view.Bundle(bundleIdDto);
        var snapshot = ops.Snapshot;
        var before = MatterJson.PackOf(
            snapshot, MatterJson.Bundle(snapshot, bundle.Id));

        // Shaped like an operation request so the same object can be policy-checked and read back
        // as the pending operation; it is never applied.
        var shadow = new JsonObject
        {
            ["scope"] = "bundle",
            ["target"] = new JsonObject { ["bundleId"] = bundle.Id },
            ["kind"] = kind,
            ["payload"] = payload,
            ["origin"] = "manual",
        };

        // Every later branch keys off this verdict: a refusal empties the labels, keeps front
        // matter unchanged, skips sections and fills Refused.
        var policy = ops.CanApply(shadow);

        // Current numbering, read before the projection, which is the same numbering with the
        // shadow operation pending.
        var numbering = view.NumberingOf(bundle);
        var projection = NumberingPreview.Preview(view, ops,
            new BundleNumberingPreviewRequest
            {
                BundleId = bundle.Id,
                Pending = new[] { MatterJson.Read<OperationRequestDto>(shadow) },
            });
        // ToDictionary throws if two rows share an entry id.
        var labels = numbering.Rows.ToDictionary(r => r.EntryId, r => r.Label);
        var bundleNode = MatterJson.Bundle(snapshot, bundle.Id);
        var details = bundleNode["details"] as JsonObject;
        // Front matter is counted as cover pages plus index pages, both before and after.
        var frontBefore = numbering.CoverPages + numbering.IndexPages;

        // The sections the pending switch would move and drop. A
        // refusal has nothing to move, and only the switch kind is
        // read this way.
        var root = bundleNode["root"]!.AsObject();
        var sectionMoves = policy.Allowed && kind == "setRulePack"
            ? SetRulePack.SectionMovesOf(snapshot, bundleNode, after)
            : null;

        var dto = new RulePackSwitchPreviewDto
        {
            From = RefOf(before),
            To = RefOf(after),
            // The projected labels, restricted to the entries that
            // actually change.
            Labels = policy.Allowed
                ? (IReadOnlyList<LabelChangeDto>)projection.Rows
                    .Where(r => labels.GetValueOrDefault(r.EntryId) != r.Label)
                    .Select(r => new LabelChangeDto
                    {
                        EntryId = r.EntryId,
                        Title = r.Title,
                        Before = labels.GetValueOrDefault(r.EntryId) ?? "",
                        After = r.Label,
                    })
                    .ToList()
                : [],
            FrontMatter = new RulePackSwitchPreviewFrontMatterDto
            {
                Before = frontBefore,
                After = policy.Allowed
                    ? projection.CoverPages + projection.IndexPages
                    : frontBefore,
            },
        };

        // A key missing from both packs compares equal, so only a real difference on either side
        // reports a change.
        bool Differs(string key) => !JsonNode.DeepEquals(before[key], after[key]);

        var changes = new List<ChangeItemDto>();
        // AddedSeries is called both ways: with after first it yields series only in the target
        // pack (added), with before first those only in the current pack (removed); a series in
        // both produces nothing.
        changes.AddRange(AddedSeries(after, before).Select(s => Change("packSeriesAdded",
            new() { ["series"] = MatterJson.Str(s, "name") ?? "" })));
        changes.AddRange(AddedSeries(before, after).Select(s => Change("packSeriesRemoved",
            new() { ["series"] = MatterJson.Str(s, "name") ?? "" })));
        if (Differs("templates")) changes.Add(Change("packTemplates"));
        if (Differs("stamps")) changes.Add(Change("packStamps"));
        // Only the removals setting is compared, so other changePolicy fields never yield a
        // packRemovals change.
        if (MatterJson.Str(before["changePolicy"], "removals")
            != MatterJson.Str(after["changePolicy"], "removals"))
            changes.Add(Change("packRemovals", new()
            {
                ["context"] = MatterJson.Str(after["changePolicy"], "removals") ?? "",
            }));
        if (Differs("paper")) changes.Add(Change("packPaper", new()
        {
            ["context"] = MatterJson.Str(after["paper"], "size") ?? "",
        }));
        dto.Changes = changes;

        // Dropped starts are named from the current pack, since the series they refer to may be
        // missing from the target; an unknown id falls back to the raw id and a missing start
        // reads as 0.
        dto.Dropped = details == null ? [] :
            SetRulePack.DroppedStarts(details, after).Select(s => Change("seriesStartDropped",
                new()
                {
                    ["series"] = SeriesNameOf(before, MatterJson.Str(s, "seriesId")),
                    ["start"] = MatterJson.Int(s, "start") ?? 0,
                })).ToList();
        // Sections stays null for a customise preview or a refused switch, because sectionMoves
        // was never computed.
        dto.Sections = sectionMoves == null ? null : SectionsOf(root, sectionMoves);

        dto.Refused = policy.Allowed
            ? null
            : new RefusalDto { ReasonKey = policy.ReasonKey, Params = policy.Params };
        return dto;
    }

    /// <summary>
    /// Only the root's direct section children are compared, by id. For example, existing sections
    /// A and B against target sections B and C give Matched B, Unmatched A, and Added holding C's
    /// title.
    /// </summary>
    private static RulePackSwitchSectionsDto SectionsOf(
        JsonObject root, JsonObject after)
    {
        var existing = Tree.Children(root).OfType<JsonObject>()
            .Where(Tree.IsSection).ToList();
        var afterSections = MatterJson.Objects(after, "sections");
        var afterSlots = afterSections.Select(s => MatterJson.Str(s, "id")).ToHashSet(StringComparer.Ordinal);
        return new RulePackSwitchSectionsDto
        {
            Matched = existing.Where(s => afterSlots.Contains(MatterJson.Str(s, "id"))).Select(SectionFiles).ToList(),
            Unmatched = existing.Where(s => !afterSlots.Contains(MatterJson.Str(s, "id"))).Select(SectionFiles).ToList(),
            Added = afterSections
                .Where(m => !existing.Any(s => MatterJson.Str(s, "id") == MatterJson.Str(m, "id")))
                .Select(m => MatterJson.Str(m, "title") ?? "")
                .ToList(),
        };
    }

    /// <summary>
    /// Missing id, version or name fields become empty strings.
    /// </summary>
    private static RulePackRefDto RefOf(JsonObject pack) => new()
    {
        Id = MatterJson.Str(pack, "id") ?? "",
        Version = MatterJson.Str(pack, "version") ?? "",
        Name = MatterJson.Str(pack, "name") ?? "",
    };

    /// <summary>
    /// A change without parameters gets an empty map rather than null.
    /// </summary>
    private static ChangeItemDto Change(
        string kind, Dictionary<string, object>? parameters = null) =>
        new() { Kind = kind, Params = parameters ?? [] };

    /// <summary>
    /// Series the next pack carries that the current one does not,
    /// compared by id.
    /// </summary>
    internal static IEnumerable<JsonObject> AddedSeries(JsonObject next, JsonObject current) => MatterJson.Objects(next, "identifierSeries")
        .Where(s => !MatterJson.Objects(current, "identifierSeries").Any(x =>
            MatterJson.Str(x, "id") == MatterJson.Str(s, "id")));

    /// <summary>
    /// A series' name in the given pack (by id), falling back to the
    /// raw id.
    /// </summary>
    private static string SeriesNameOf(JsonObject pack, string? id) =>
        (MatterJson.Objects(pack, "identifierSeries")
            .FirstOrDefault(s => MatterJson.Str(s, "id") == id) is { } named
            ? MatterJson.Str(named, "name") : null) ?? id ?? "";

    /// <summary>
    /// Files is the number of entries Tree.EntriesOf yields for the section.
    /// </summary>
    private static SectionFilesDto SectionFiles(JsonObject s) => new()
    {
        Title = MatterJson.Str(s, "title") ?? "",
        Files = Tree.EntriesOf(s).Count(),
    };
}
