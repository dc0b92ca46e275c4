using System.Text.Json;
using System.Text.Json.Nodes;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Operations;

/// <summary>
/// The audience algebra over a matter's JSON.
///
///   <see cref="TierOf"/>   an id names a place in the tier ladder; a declared custom
///                        audience names the place it is treated as, and any other id
///                        names itself.
///   <see cref="RankOf"/>   the place's index in the ladder, -1 when it has none.
///   <see cref="Hides"/>    hidden-from is a lower bound on rank; <c>also</c> adds ids by name.
///
/// And one operation that borrows that vocabulary: <see cref="MoveTo"/>, the case-level
/// move of a matter onto a new audience list.
/// </summary>
internal static class Audiences
{
    /// <summary>
    /// <c>treatAs</c> BY <c>id</c> — an id declared in <c>customAudiences</c> wears its
    /// <c>treatAs</c>; any other id is returned as it is.
    /// </summary>
    public static string TierOf(JsonObject m, string audienceId)
    {
        // With duplicate declarations the first one wins. A declared audience without treatAs is
        // its own tier.
        var custom = MatterJson.Objects(m, "customAudiences").FirstOrDefault(c => MatterJson.Str(c, "id") == audienceId);
        return (custom == null ? null : MatterJson.Str(custom, "treatAs")) ?? audienceId;
    }

    /// <summary>
    /// The rank of a tier id — its index in <c>audienceList.tiers</c>, or -1 when no tier
    /// has that id.
    /// </summary>
    public static int RankOf(JsonObject m, string tierId) =>
        MatterJson.Objects(m["audienceList"], "tiers")
            .Select((t, i) => (t, i))
            .FirstOrDefault(x => MatterJson.Str(x.t, "id") == tierId, (t: null!, i: -1))
            .i;

    /// <summary>
    /// Does <paramref name="rule"/> (a matter's <c>hiddenFrom</c>, or a preset's) hide
    /// <paramref name="audienceId"/>? A rule hides every tier at or above its <c>from</c>,
    /// and every id its <c>also</c> names, by the audience's own id or by its tier.
    ///
    /// A tier the matter does not know ranks -1 (<see cref="RankOf"/>'s contract): the
    /// algebra cannot place it, so it is hidden by every rule that hides anyone at all.
    /// </summary>
    public static bool Hides(JsonObject m, JsonObject rule, string audienceId)
    {
        var tier = TierOf(m, audienceId);
        if (RankOf(m, tier) < 0) return !HidesNobody(rule);
        var from = MatterJson.Str(rule, "from");
        // A from that names no tier ranks -1, so every known tier ranks at or above it and is
        // hidden. An also entry hides either by the audience's exact id or by naming the tier it
        // is treated as.
        return (from != null && RankOf(m, tier) >= RankOf(m, from)) || rule["also"] is JsonArray also && also.Any(x => (string)x! == audienceId || (string)x! == tier);
    }

    /// <summary>
    /// A rule that hides <paramref name="audienceId"/>'s tier and everything above it, keeping
    /// those of <paramref name="old"/>'s <c>also</c> entries that the new rank does not already
    /// hide — or <c>null</c> when the tier is unknown or the lowest one.
    /// </summary>
    public static JsonObject? HidingRuleFor(JsonObject m, string audienceId, JsonObject old)
    {
        // TierOf, not the id: a rule that named only the audience would miss its tier.
        var tier = TierOf(m, audienceId);
        // Rank -1 is an unknown tier. Rank 0 is the lowest tier, and a from there would hide every
        // tier, so neither yields a rule.
        if (RankOf(m, tier) <= 0) return null;
        var rule = new JsonObject { ["from"] = tier };
        var also = (old["also"] as JsonArray) ?? [];
        // Only the also entries that the new from leaves visible are kept. With tiers [p,c,k],
        // from c and an old also of [p,k], k is already hidden by rank and is dropped, while p is
        // kept. Ids of unknown tiers are dropped too, because any rule with a from hides them.
        var kept = also.Select(x => (string)x!).Where(id => id != null && !Hides(m, rule, id)).ToList();
        if (kept.Count > 0) rule["also"] = new JsonArray([.. kept.Select(id => (JsonNode)id)]);
        return rule;
    }

    /// <summary>
    /// A rule that names nobody: no <c>from</c>, and no <c>also</c> entries.
    /// </summary>
    public static bool HidesNobody(JsonObject rule) =>
        MatterJson.Str(rule, "from") == null && !(rule["also"] is JsonArray also && also.Count > 0);

    /// <summary>
    /// What <paramref name="rule"/> becomes when it must stop hiding
    /// <paramref name="audienceId"/> — or <c>null</c> when it does not hide it.
    ///
    /// When the rule hides the audience by rank, its <c>from</c> moves to the tier just above
    /// the audience's tier (or goes away when there is none). Every <c>also</c> entry that
    /// names the audience, its tier, or another audience treated as that tier is dropped.
    /// </summary>
    public static JsonObject? Narrowed(JsonObject m, JsonObject rule, string audienceId)
    {
        if (!Hides(m, rule, audienceId)) return null;
        var tier = TierOf(m, audienceId);
        var hiddenRank = RankOf(m, tier);
        var tiers = MatterJson.Objects(m["audienceList"], "tiers").ToList();
        var fromTier = MatterJson.Str(rule, "from");

        string? from;
        // A from at or below the audience's rank is what hides it by rank, and so is a from naming
        // no tier (-1). With tiers [a,b,c] and from b, narrowing for b gives from c, and narrowing
        // for c removes from entirely.
        if (fromTier != null && RankOf(m, fromTier) <= hiddenRank)
            from = hiddenRank + 1 < tiers.Count ? MatterJson.Str(tiers[hiddenRank + 1], "id") : null;
        else
            from = fromTier;

        var also = (rule["also"] as JsonArray) ?? [];
        // Ids of other audiences treated as the same tier go as well, so every member of that tier
        // loses its by-name entry together.
        var kept = also.Select(x => (string)x!)
            .Where(x => x != audienceId && x != tier && TierOf(m, x) != tier)
            .ToList();

        // When nothing survives, the result is {}, a rule that hides nobody. This differs from the
        // null return, which means the audience was never hidden.
        var rule2 = new JsonObject();
        if (from != null) rule2["from"] = from;
        if (kept.Count > 0) rule2["also"] = new JsonArray([.. kept.Select(id => (JsonNode)id)]);
        return rule2;
    }

    /// <summary>
    /// A rule's IDENTITY — <c>from</c> plus <c>also</c> as a sorted SET. Two rules that
    /// hide the same things are the same rule whatever order either wrote its <c>also</c> in.
    /// JSON on purpose: no delimiter between the parts can collide with an id.
    /// </summary>
    public static string RuleKey(JsonObject rule) =>
        JsonSerializer.Serialize<object?[]>([MatterJson.Str(rule, "from"),
            ((rule["also"] as JsonArray) ?? []).Select(x => (string)x!).Order(StringComparer.Ordinal).ToArray()]);

    /// <summary>The set whose own id or merged ids include <paramref name="setId"/>, or null.</summary>
    public static JsonObject? SetOf(JsonObject m, string setId) =>
        MatterJson.Objects(m, "redactionSets").FirstOrDefault(s => SetIdsOf(s).Contains(setId));

    /// <summary>Every set id a matter names — each set's <c>id</c>, then <c>merged</c>.</summary>
    public static IEnumerable<string> SetIds(JsonObject m) =>
        MatterJson.Objects(m, "redactionSets").SelectMany(a => new[] { MatterJson.Str(a, "id") }.Concat((a["merged"] as JsonArray ?? [])
            .Select(x => (string)x!)).OfType<string>());

    /// <summary>One set's ids — its <c>id</c>, then <c>merged</c>.</summary>
    private static IEnumerable<string?> SetIdsOf(JsonObject set) =>
        ((set["merged"] as JsonArray) ?? []).Select(x => (string?)x).Prepend(MatterJson.Str(set, "id"));

    /// <summary>Is <paramref name="audienceId"/> a tier id or a declared audience id?</summary>
    public static bool IsAudience(JsonObject m, string audienceId) =>
        MatterJson.Objects(m["audienceList"], "tiers").Any(t => MatterJson.Str(t, "id") == audienceId)
        || MatterJson.Objects(m, "customAudiences").Any(c => MatterJson.Str(c, "id") == audienceId);

    /// <summary>A declared audience named <paramref name="id"/>.</summary>
    private static bool DeclaredAudience(JsonObject m, string id) =>
        MatterJson.Objects(m, "customAudiences").Any(c => MatterJson.Str(c, "id") == id);

    /// <summary>
    /// A set's NAME — its own <c>name</c>, else the name of the preset with the same rule,
    /// else what its <c>hiddenFrom</c> reads as: the tiers it hides, and the audiences it
    /// hides apart from their tier.
    /// </summary>
    public static string SetName(JsonObject m, JsonObject set)
    {
        var name = MatterJson.Str(set, "name");
        if (name != null) return name;
        // Every set and every preset must carry an object hiddenFrom, because AsObject is called
        // on it directly.
        var key = RuleKey(set["hiddenFrom"].AsObject());
        var mirrored = MatterJson.Objects(m["audienceList"], "presets")
            .FirstOrDefault(p => RuleKey(p["hiddenFrom"].AsObject()) == key);
        if (mirrored != null) return MatterJson.Str(mirrored, "name")!;
        var tiers = MatterJson.Objects(m["audienceList"], "tiers").ToList();
        // Tier names come first, in ladder order, followed by custom audiences hidden beyond their
        // tier. A rule that hides nobody yields an empty name.
        var ids = tiers.Where(t => Hides(m, set["hiddenFrom"].AsObject(), MatterJson.Str(t, "id")!)).Select(t => MatterJson.Str(t, "name"))
            .Concat(MatterJson.Objects(m, "customAudiences").Where(c => Hides(m, set["hiddenFrom"].AsObject(), MatterJson.Str(c, "id")!) && !Hides(m, set["hiddenFrom"].AsObject(), MatterJson.Str(c, "treatAs")!)).Select(c => MatterJson.Str(c, "name")));
        return string.Join(", ", ids);
    }

    /// <summary>
    /// The tier id <paramref name="id"/> stands for in the audience list <paramref name="m"/>:
    /// itself when its <c>tiers</c> declare it, else its <c>replaces</c> image, else itself.
    /// </summary>
    private static string ResolvableId(JsonObject m, string id) =>
        MatterJson.Objects(m, "tiers").Any(t => MatterJson.Str(t, "id") == id)
            ? id
            : MatterJson.Str(m["replaces"], id) ?? id;

    /// <summary>
    /// The refusal for a tier change that something still uses — naming every use — or null
    /// when nothing does.
    /// </summary>
    public static RefusalDto? InUse(List<string> uses) =>
        uses.Count > 0
            ? new RefusalDto { ReasonKey = "audienceInUse", Params = new Dictionary<string, object> { ["uses"] = string.Join(", ", uses) } }
            : null;

    /// <summary>
    /// A <c>notFound</c> refusal when a party in <paramref name="parties"/> has an
    /// <c>audienceId</c> that names nobody (not a tier, not a declared audience); null when
    /// every one is honest.
    /// </summary>
    public static RefusalDto? PartiesRefusal(JsonObject m, JsonNode? parties) =>
        parties is JsonArray arr && arr.OfType<JsonObject>().Any(p =>
        {
            var id = MatterJson.Str(p, "audienceId");
            // A party with no audienceId is not refused.
            return id != null && !IsAudience(m, id);
        })
            ? new RefusalDto { ReasonKey = "notFound" }
            : null;

    /// <summary>
    /// Every party a case puts a reviewer under — case-level ones and every bundle's
    /// overrides — as raw objects, so an amend can rewrite them in place.
    /// </summary>
    public static IEnumerable<JsonObject> PartiesOf(JsonObject m) =>
        (m["case"] is { } c ? MatterJson.Objects(c, "parties") : Array.Empty<JsonObject>())
        .Concat(MatterJson.Objects(m, "bundles").SelectMany(b => MatterJson.Objects(b["overrides"] ?? new JsonObject(), "parties")));

    /// <summary>
    /// The tier an audience list's default preset hides from, when that is one of its tiers;
    /// otherwise its last tier.
    /// </summary>
    public static string DefaultTierOf(JsonObject list)
    {
        var tiers = MatterJson.Objects(list, "tiers").Select(t => MatterJson.Str(t, "id")!).ToList();
        var preset = MatterJson.Objects(list, "presets").FirstOrDefault(p => MatterJson.Str(p, "id") == MatterJson.Str(list, "defaultPreset"));
        var candidate = preset == null ? null : MatterJson.Str(preset["hiddenFrom"], "from");
        // With no usable default preset, the last tier is taken. A list with no tiers has no last
        // one, and this throws.
        return tiers.Contains(candidate!) ? candidate! : tiers[^1];
    }

    /// <summary>
    /// Is <paramref name="to"/>'s tier order compatible with <paramref name="from"/>'s?
    ///
    /// FIRST, the tiers both lists declare must keep their relative order. SECOND, every
    /// <c>replaces</c> entry of <paramref name="to"/> whose key is a tier of
    /// <paramref name="from"/> must map onto a tier of <paramref name="to"/> above its lowest,
    /// and every other shared tier must stay on the same side of it: tiers ranked above the
    /// replaced one rank at least as high as its target, tiers below rank at most as high.
    /// </summary>
    public static bool KeepsTrustOrder(JsonObject from, JsonObject to)
    {
        var toIdx = MatterJson.Objects(to, "tiers").Select(t => MatterJson.Str(t, "id")!).ToList();
        var fromIdx = MatterJson.Objects(from, "tiers").Select(t => MatterJson.Str(t, "id")!).ToList();
        var toRanks = fromIdx.Select(x => toIdx.IndexOf(x)).Where(r => r >= 0).ToList();
        // Ranks in to, read in from's order, must never fall between neighbours. Tiers that to
        // drops are skipped, so [a,b,c] → [a,c] passes but [a,b,c] → [c,a] fails, since a lands at
        // 1 and c at 0.
        if (toRanks.Zip(toRanks.Skip(1)).Any(p => p.Item2 < p.Item1)) return false;
        var replaces = to["replaces"] as JsonObject ?? new JsonObject();
        return replaces.All(r =>
        {
            var source = fromIdx.IndexOf(r.Key);
            var target = toIdx.IndexOf((string)r.Value!);
            // A replaces key that is not a tier of from is ignored. Otherwise its target must be
            // in to above index 0, and each other shared tier must stay on its side. With from
            // [a,b,c], to [a,b2,c] and b→b2, the target is 1, a lands at 0 ≤ 1 and c lands at 2 ≥
            // 1, so the entry passes.
            return source < 0 || (target > 0 && (fromIdx.Select((x, i) => (toIdx.IndexOf(x), i)).All(x => x.Item1 < 0 || x.Item2 == source || (x.Item2 >= source ? x.Item1 >= target : x.Item1 <= target))));
        });
    }

    /// <summary>
    /// The names of everything in <paramref name="m"/> that would name no audience under
    /// <paramref name="to"/>: bundles, parties and custom audiences, and the redaction sets in
    /// use (marked, or referenced by a term) whose rule names such an id.
    /// </summary>
    public static List<string> Uses(JsonObject m, JsonObject to, IReadOnlySet<string> markedSets)
    {
        static IEnumerable<string> Ids(JsonObject r) =>
            (MatterJson.Str(r, "from") is { } f ? new[] { f } : Array.Empty<string>())
            .Concat((r["also"] as JsonArray ?? []).Select(x => (string)x!));

        // An id counts as in use even when a term references it only through a set's merged list.
        var termSets = MatterJson.Objects(m, "terms").Select(t => MatterJson.Str(t, "redactionSetId")).ToHashSet();

        var uses = new List<string>();
        // ExistingAudience reads m's own customAudiences, so ids declared there never count as
        // dangling.
        uses.AddRange(MatterJson.Objects(m, "bundles").Where(b => !ExistingAudience(m, to, MatterJson.Str(b, "audienceId")!)).Select(b => MatterJson.Str(b, "name")!));
        uses.AddRange(PartiesOf(m).Where(p =>
            { var a = MatterJson.Str(p, "audienceId"); return a != null && !ExistingAudience(m, to, a); }).Select(p => MatterJson.Str(p, "name")!));
        uses.AddRange(MatterJson.Objects(m, "customAudiences").Where(c => !ExistingAudience(m, to, MatterJson.Str(c, "treatAs") ?? MatterJson.Str(c, "id")!)).Select(c => MatterJson.Str(c, "name")!));
        // Sets that are neither marked nor referenced by a term are not reported, even when their
        // rule would name no audience.
        uses.AddRange(MatterJson.Objects(m, "redactionSets").Where(s => SetIdsOf(s).Any(id => markedSets.Contains(id!) || termSets.Contains(id)) && Ids(s["hiddenFrom"].AsObject()).Any(x => !ExistingAudience(m, to, x))).Select(s => SetName(m, s)));
        return uses;
    }

    /// <summary>
    /// <paramref name="id"/> while <paramref name="m"/> declares it as a custom audience;
    /// otherwise the tier it stands for under <paramref name="to"/>.
    /// </summary>
    private static string TierSubstituted(JsonObject m, JsonObject to, string id) =>
        DeclaredAudience(m, id) ? id : ResolvableId(to, id);

    /// <summary>
    /// Is <paramref name="id"/> declared in <paramref name="m"/>'s <c>customAudiences</c>, or
    /// does it stand for a tier <paramref name="to"/> declares? Anything else would dangle.
    /// </summary>
    private static bool ExistingAudience(JsonObject m, JsonObject to, string id) =>
        DeclaredAudience(m, id) || MatterJson.Objects(to, "tiers").Any(t => MatterJson.Str(t, "id") == ResolvableId(to, id));

    /// <summary>
    /// Re-point everything that depends on the tier ordering from the old <c>audienceList</c>
    /// to <paramref name="to"/>: bundles, parties, custom audiences and every set's rule.
    /// Sets that end up with the same rule are merged, terms follow their set, every preset
    /// whose rule no set has gets a set of its own, and the default set is the one with the
    /// default preset's rule.
    /// </summary>
    public static void MoveTo(JsonObject m, JsonObject to)
    {
        // Bundles, parties and treatAs are rewritten while m still declares its custom audiences.
        // Declared ids therefore stay as they are, and only tier ids go through to's replaces.
        foreach (var x in MatterJson.Objects(m, "bundles"))
            x["audienceId"] = TierSubstituted(m, to, MatterJson.Str(x, "audienceId")!);
        foreach (var p in PartiesOf(m))
            if (MatterJson.Str(p, "audienceId") is { } a)
                p["audienceId"] = TierSubstituted(m, to, a);

        foreach (var c in MatterJson.Objects(m, "customAudiences"))
            if (MatterJson.Str(c, "treatAs") is { } t)
                c["treatAs"] = ResolvableId(to, t);

        // ToList takes a snapshot. The merge loop below needs it because it removes sets from
        // redactionSets while walking this list.
        var sets = MatterJson.Objects(m, "redactionSets").ToList();
        foreach (var s in sets)
        {
            var old = s["hiddenFrom"].AsObject();
            var nu = new JsonObject();
            MatterJson.Put(nu, "from", MatterJson.Str(old, "from") is { } f ? (JsonNode?)TierSubstituted(m, to, f) : null);
            if (old["also"] is JsonArray also) nu["also"] = new JsonArray([.. also.Select(x => (JsonNode)TierSubstituted(m, to, (string)x!))]);
            s["hiddenFrom"] = nu;
        }

        // A JsonNode can have only one parent, so m takes its own copy and to is left unattached
        // and unshared.
        m["audienceList"] = to.DeepClone();

        // Substitution can make two sets hide an identical rule; the later one is merged into
        // the first.
        var byKey = new Dictionary<string, JsonObject>(StringComparer.Ordinal);
        foreach (var s in sets)
        {
            var rule = s["hiddenFrom"].AsObject();
            if (!byKey.TryGetValue(RuleKey(rule), out var keep)) { byKey[RuleKey(rule)] = s; continue; }
            // The absorbed set's id and all its merged ids move onto the survivor, so SetOf still
            // finds the survivor by any of its old ids.
            var comp = keep["merged"] as JsonArray ?? (JsonArray)(keep["merged"] = new JsonArray())!; foreach (var x in SetIdsOf(s)) comp.Add(x);
            MatterJson.Items(m, "redactionSets").Remove(s);
        }
        // Terms are moved to the surviving set's primary id. A term whose id no set names keeps
        // the id it had.
        foreach (var t in MatterJson.Objects(m, "terms"))
            if (SetOf(m, MatterJson.Str(t, "redactionSetId")!) is { } owner) t["redactionSetId"] = MatterJson.Str(owner, "id");

        // A preset whose rule no set hides gets a set of its own, named after the preset.
        var taken = MatterJson.Objects(m, "redactionSets").SelectMany(SetIdsOf).ToHashSet();
        string Fresh(string id)
        {
            string name = id;
            // {id, id-2, id-3 …}; never a name any set still names.
            for (int i = 2; taken.Contains(name); i++) name = id + "-" + i;
            // Each new name is recorded, so two presets with the same id never get the same set
            // id. With std and std-2 taken, Fresh("std") yields std-3.
            taken.Add(name);
            return name;
        }
        // byKey holds exactly the rules of the sets that survived the merge.
        foreach (var p in MatterJson.Objects(to, "presets").Where(p => !byKey.ContainsKey(RuleKey(p["hiddenFrom"].AsObject()))))
            MatterJson.Items(m, "redactionSets").Add(new JsonObject { ["id"] = Fresh(MatterJson.Str(p, "id")!), ["hiddenFrom"] = p["hiddenFrom"]!.DeepClone(), ["preset"] = MatterJson.Str(p, "id") });
        var defaultRule = MatterJson.Objects(to, "presets").FirstOrDefault(p => MatterJson.Str(p, "id") == MatterJson.Str(to, "defaultPreset"))?["hiddenFrom"] as JsonObject;
        // Once the default preset is found, a set with its rule always exists: either a surviving
        // set already had that key, or the loop above added one. The preset-id fallback applies
        // only when defaultPreset names no preset.
        m["defaultRedactionSetId"] = (defaultRule != null
            ? (MatterJson.Objects(m, "redactionSets").FirstOrDefault(s => RuleKey(s["hiddenFrom"].AsObject()) == RuleKey(defaultRule)) is { } match ? MatterJson.Str(match, "id") : null)
            : null) ?? MatterJson.Str(to, "defaultPreset");
    }
}
