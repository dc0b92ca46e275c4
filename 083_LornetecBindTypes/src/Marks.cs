using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

// Marks. The two wire shapes that ride an ApplyLayoutMove: the page-object target and the carried
// mark. Camino owns the applied mark's REALITY; these carry a desire (pointing at, or asking for,
// realization), never a committed record. The applied mark, its ID, and the applied.mark.* signals are
// named NOW but are NOT transported in V1.
//   The applied mark record and its ID are defined when a Camino move publishes.
//   applied.mark.* and conflict/expired/superseded carry their resolved stable mark ID.

/// <summary>The object a mark is on — explicit page-object intent. V1's ApplyLayoutMove obtains its
/// target from the move operation's source, not this record; it lands in anticipation of
/// movable marks, which use it as the mark's sole placement.</summary>
public sealed record MarkObject
{
    /// <summary>Exactly one of the seven kinds.</summary>
    [JsonPropertyName("kind")] public required MarkObjectKind Kind { get; init; }

    /// <summary>Op-scoped ref for glyph/image/path/field/annotation; the resource id for font.
    /// Resolved by identity, never array index.</summary>
    [JsonPropertyName("ref")] public required string Ref { get; init; }

    /// <summary>One-based page; REQUIRED for font (resources are document-wide), ignored for the
    /// page-scoped objects.</summary>
    [JsonPropertyName("page"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public int? Page { get; init; }
}

/// <summary>A carried mark — the desired carry for an accepted report item. A DESIRE, not the applied record: Camino owns whether the mark applied and its
/// REF/stable ID. The stable markId is absent until the move publishes — why
/// applyPatch.markId (Add + applied.mark.*) is a deferred gap; never synthesize a pre-publish ID
/// (MUST NOT). Placement is the move's targetRef/targetRefs arrays (a
/// retargeted item's post set), each a BundleRef — these fields remain the per-carry origin.</summary>
public sealed record MarkCarry
{
    /// <summary>The STAGING element ID the item arrived with — the carry's origin across the cut.
    /// MUST NOT be confused with the mark's stable ID.</summary>
    [JsonPropertyName("fromVersion")] public required int FromVersion { get; init; }

    /// <summary>How the item's identity was matched: "source" in V1 (passthrough, byte-identical,
    /// candidate excluded by definition — nothing changed); "matched"/"adopted" after a
    /// re-materialization.</summary>
    [JsonPropertyName("match")] public required MarkCarryMatch Match { get; init; }

    /// <summary>Editing system's (0–1) for "matched"/"adopted"; absent for byte-identical ("source").</summary>
    [JsonPropertyName("quality"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public double? Quality { get; init; }

    /// <summary>Who placed the item's marks — why the carry resolves against the closed set:
    /// omitted = the plan (absence IS the default — empty-is-not-stamped); "person" = a respected
    /// pin, which composes with ANY match outcome — strongest of the provenance axes —
    /// never a same-page requirement.</summary>
    [JsonPropertyName("placedBy"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public MarkCarryPlacedBy? PlacedBy { get; init; }
}

/// <summary>What a move or report insert folds in about its item's placement
/// (the deferred set): the desired placement — OMITTABLE, ANY phase, and the
/// inference gate (a plan stamping marks is an edit). The plan's PRECEDENCE that
/// follows this present-ness signal — positioned move landed(none)/re-targeted(wins) then stale, then the
/// chosen item's zone, then chooser marks, then independent item marks — places the item (it sets
/// placedBy "plan"): intent NEVER overrides an accepted move. A respected marks
/// decision (someone-elses pin) OVERRIDES intent.
/// Marks carried have no stable IDs to carry or move until a Camino move publishes.</summary>
public sealed record MarkIntent
{
    /// <summary>Glyph refs instead of the array frame, resolved against the item's own extraction — a
    /// negative-space erase arrives as the GAP of the kept glyphs.
    /// Bodies only (invalid `outOf` is schema-impossible).</summary>
    [JsonPropertyName("glyphs"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public IReadOnlyList<string>? Glyphs { get; init; }

    /// <summary>Page-space rects instead of the array frame. Exactly one of rects/glyphs
    /// (invalid `outOf` is schema-impossible). Whole-page sources —
    /// the stable-ID mark check targets page stamps, never a Camino draw.</summary>
    [JsonPropertyName("rects"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public IReadOnlyList<PdfRect>? Rects { get; init; }
}

/// <summary>Where the item's marks went (finals): the kit's bundles share one final number, a
/// returned split's adopted inverse takes over the source's final.</summary>
public sealed record MarkTrailFinalDto
{
    /// <summary>
    /// The key for this entry: bundleName is unique only within the trail's session scope, and kit
    /// bundles share one finalNumber, so this is the field that tells finals apart. Because it is a
    /// required member, System.Text.Json fails deserialization when "bundleId" is missing instead
    /// of leaving it null.
    /// </summary>
    [JsonPropertyName("bundleId")] public required string BundleId { get; init; }

    /// <summary>Scope-unique — the scope is the session on the trail record; never globally unique.</summary>
    [JsonPropertyName("bundleName")] public required string BundleName { get; init; }

    /// <summary>
    /// Expect the same value on more than one entry, since a kit's bundles share a single final
    /// number, so never key, dedupe or sort-unique finals by it. It is also not tied to one bundle
    /// for good: a returned split's adopted inverse takes over the source's final, so the same
    /// number can show up under a different bundleId. It is a non-nullable required int with no
    /// ignore condition, so it is always written, 0 included, and a missing property fails
    /// deserialization.
    /// </summary>
    [JsonPropertyName("finalNumber")] public required int FinalNumber { get; init; }
}

/// <summary>What you hit with Reveal Marks — one stable ID, the whole lineage.
/// Idle/live, never park-gated. The single marks trail dialog, opened by hitting Reveal Marks
/// on a selected item, is the one place this lineage is NAVIGATED — via
/// jump-to-version rows, never this command's hits.
/// [NOTE] Reveal Mark's move voice is the hit SPEECH (`RevealMarkLink`); the `markTrailOpened`
/// notice means only "dialog opened".
/// Resolvable TODAY for session-import/report-insert/matched-gap-bridge marks or a
/// NON-member selection (a lineage walk over those self/matched-gap chains, canon-local); empty on
/// a move-only lineage until Camino's applied.mark.* grammar lands.</summary>
public sealed record MarkTrailDto
{
    /// <summary>The op that opened the dialog.</summary>
    [JsonPropertyName("operationId")] public required string OperationId { get; init; }

    /// <summary>The STABLE mark ID the command hit — ABSENT when the target was a lineage member not yet
    /// republished by a move and not a self/matched-gap mark title (walk over those chains).</summary>
    [JsonPropertyName("markId"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? MarkId { get; init; }

    /// <summary>One entry per version, oldest first: import, each move state that changed placement,
    /// hides/shows, accepts (never plain relabels).</summary>
    [JsonPropertyName("records")] public required IReadOnlyList<MarkTrailRecordDto> Records { get; init; }

    /// <summary>Set when the commanded history is a whole descendant GROUP — the
    /// commanded item had kit members at command time, so the hits cover every member: each
    /// kit hop's records carry the members hidden there (`records[].hiddenIn`), and `shownIn` names the
    /// members the lineage re-shows after the TOP hop.</summary>
    [JsonPropertyName("groupId"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? GroupId { get; init; }

    /// <summary>Members hidden at each version (ENTRY hop). The editing system's (Reveal Mark)
    /// sum for an accepted entry = the version's "hidden another bundle" lines plus the first hop's "no route for…"
    /// lines.</summary>
    [JsonPropertyName("hiddenIn")]
    public required IReadOnlyList<BundleRefDto> HiddenIn { get; init; }

    /// <summary>Members the move's exit hop re-shows (builds the seam) — the topmost
    /// ancestor's `hiddenIn`. The editing system's sum = the exiting move's "show another bundle" lines;
    /// null on an entry or individual (ordinary-item) move.</summary>
    [JsonPropertyName("shownIn")]
    public required IReadOnlyList<BundleRefDto>? ShownIn { get; init; }

    /// <summary>Every bundle the mark has been in, collapsing kit siblings into one
    /// hide/show lifetime — computed over the trail span; a stored projection of the same
    /// records (finals) never disagrees.</summary>
    [JsonPropertyName("finals")] public required IReadOnlyList<MarkTrailFinalDto> Finals { get; init; }
}
