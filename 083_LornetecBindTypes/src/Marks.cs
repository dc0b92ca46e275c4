using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

// Marks, §13. The two wire shapes that ride an ApplyLayoutMove: the page-object target and the carried
// mark. Camino owns the applied mark's REALITY (§13.2); these carry a desire (pointing at, or asking for,
// realization), never a committed record. The applied mark, its ID, and the applied.mark.* signals are
// named NOW for the Phase-4 target but are NOT transported in V1 (§13.5 ¶352).
//   [DEFERRED PHASE 4] The applied mark record and its ID are defined when a Camino move publishes.
//   [DEFERRED PHASE 4] applied.mark.* and conflict/expired/superseded carry their resolved stable mark ID.

/// <summary>The object a mark is on — explicit page-object intent. V1's ApplyLayoutMove obtains its
/// target from the move operation's source (§8.4, §9.2), not this record; it lands in anticipation of
/// Phase 5 movable marks (§13.3.2), which use it as the mark's sole placement.</summary>
public sealed record MarkObject
{
    /// <summary>Exactly one of the seven kinds (§13.3.1).</summary>
    [JsonPropertyName("kind")] public required MarkObjectKind Kind { get; init; }

    /// <summary>Op-scoped ref for glyph/image/path/field/annotation; the resource id for font.
    /// Resolved by identity, never array index (§13.3.1).</summary>
    [JsonPropertyName("ref")] public required string Ref { get; init; }

    /// <summary>One-based page; REQUIRED for font (resources are document-wide, §13.3.1), ignored for the
    /// page-scoped objects.</summary>
    [JsonPropertyName("page"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public int? Page { get; init; }
}

/// <summary>A carried mark — the desired carry for an accepted report item (§13.3.2; ref CaminoDraft.V1/repair.report/
/// applied.mark.md §2). A DESIRE, not the applied record: Camino owns whether the mark applied and its
/// REF/stable ID (§13.2). [DEFERRED PHASE 4] The stable markId is absent until the move publishes — why
/// applyPatch.markId (Add + applied.mark.*) is §13.3.2's deferred gap; never synthesize a pre-publish ID
/// (MUST NOT). [DEFERRED PHASE 4] Phase 5: placement is the move's targetRef/targetRefs arrays (a
/// retargeted item's post set), each a § 6.7.2 BundleRef — these fields remain the per-carry origin.</summary>
public sealed record MarkCarry
{
    /// <summary>The STAGING element ID the item arrived with — the carry's origin across the cut
    /// (§13.3.2, §13.5). MUST NOT be confused with the mark's stable ID.</summary>
    [JsonPropertyName("fromVersion")] public required int FromVersion { get; init; }

    /// <summary>How the item's identity was matched: "source" in V1 (§13.3.2 passthrough, byte-identical,
    /// candidate excluded by definition — nothing changed, §7.3.1); "matched"/"adopted" after a Phase-5
    /// §16.2.2 re-materialization (§13.3.2, §11.4.1).</summary>
    [JsonPropertyName("match")] public required MarkCarryMatch Match { get; init; }

    /// <summary>Editing system's (0–1) for "matched"/"adopted"; absent for byte-identical ("source").</summary>
    [JsonPropertyName("quality"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public double? Quality { get; init; }

    /// <summary>Who placed the item's marks — why the carry resolves against the closed set (§13.3.2,
    /// §6.9.1): omitted = the plan (absence IS the default — empty-is-not-stamped); "person" = a respected
    /// pin, which composes with ANY match outcome — strongest of the Phase-5 provenance axes (§16.2.2
    /// rule 4) — never a same-page requirement.</summary>
    [JsonPropertyName("placedBy"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public MarkCarryPlacedBy? PlacedBy { get; init; }
}

/// <summary>What a Phase-5 move (§16.3.1) or report insert folds in about its item's placement
/// (§13.3.2's deferred set): the desired placement — OMITTABLE, ANY phase, and the
/// §12.1 inference gate (a plan stamping marks is an edit, Principle 3/§16.1). The plan's PRECEDENCE that
/// follows this present-ness signal — positioned move landed(none)/re-targeted(wins) then stale, then the
/// chosen item's zone, then chooser marks, then independent item marks — places the item (§16.2.2 sets
/// placedBy "plan"): intent NEVER overrides an accepted move (§12.2 ¶214, ¶239). A respected marks
/// decision (someone-elses pin) OVERRIDES intent.
/// [DEFERRED PHASE 4] Marks carried have no stable IDs to carry or move until a Camino move publishes.</summary>
public sealed record MarkIntent
{
    /// <summary>Glyph refs instead of the array frame, resolved against the item's own extraction — a
    /// negative-space erase arrives as the GAP of the kept glyphs (§12.1.2-RESIDUAL; §13.4 ¶354).
    /// [RESIDUAL, MINIMUM EFFORT] bodies only (invalid `outOf` is schema-impossible, §13.7.4).</summary>
    [JsonPropertyName("glyphs"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public IReadOnlyList<string>? Glyphs { get; init; }

    /// <summary>Page-space rects (§6.4.1) instead of the array frame. Exactly one of rects/glyphs
    /// (invalid `outOf` is schema-impossible, §13.7.4). [RESIDUAL, MINIMUM EFFORT] whole-page sources —
    /// the stable-ID mark check (§13.7.4) targets page stamps, never a Camino draw.</summary>
    [JsonPropertyName("rects"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public IReadOnlyList<PdfRect>? Rects { get; init; }
}

/// <summary>Where the item's marks went (§6.6.2 finals): the kit's bundles share one final number, a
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

    /// <summary>Scope-unique (§6.7) — the scope is the session on the trail record; never globally unique
    /// (§6.6.2).</summary>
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

/// <summary>What you hit with Reveal Marks — one stable ID, the whole lineage (§13.6.5, §6.6.2).
/// Idle/live, never park-gated (§6.9.2). The single marks trail dialog, opened by hitting Reveal Marks
/// on a selected item (§6.1.1 ¶94 / §13.6.4 ¶677), is the one place this lineage is NAVIGATED — via
/// jump-to-version rows, never this command's hits.
/// [NOTE] Reveal Mark's move voice (§6.6.2) is the hit SPEECH (`RevealMarkLink`); the `markTrailOpened`
/// notice means only "dialog opened" (§6.8).
/// [DEFERRED PHASE 4] Resolvable TODAY for session-import/report-insert/matched-gap-bridge marks or a
/// NON-member selection (a lineage walk over those self/matched-gap chains, canon-local, §16.7); empty on
/// a move-only lineage until Camino's applied.mark.* grammar lands (§13.5.1, §13.5.2).</summary>
public sealed record MarkTrailDto
{
    /// <summary>The op that opened the dialog.</summary>
    [JsonPropertyName("operationId")] public required string OperationId { get; init; }

    /// <summary>The STABLE mark ID the command hit — ABSENT when the target was a lineage member not yet
    /// republished by a move and not a self/matched-gap mark title (walk over those chains, §13.7.9).</summary>
    [JsonPropertyName("markId"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? MarkId { get; init; }

    /// <summary>One entry per version, oldest first: import, each move state that changed placement,
    /// hides/shows, accepts (§13.5 — never plain relabels, §13.7.2).</summary>
    [JsonPropertyName("records")] public required IReadOnlyList<MarkTrailRecordDto> Records { get; init; }

    /// <summary>Set when the commanded history is a whole descendant GROUP (§16.6.1/§16.7, tip106) — the
    /// commanded item had [DEFERRED PHASE 5] kit members at command time, so the hits cover every member: each
    /// kit hop's records carry the members hidden there (`records[].hiddenIn`), and `shownIn` names the
    /// members the lineage re-shows after the TOP hop.</summary>
    [JsonPropertyName("groupId"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? GroupId { get; init; }

    /// <summary>Members hidden at each version (ENTRY hop, §6.6.2 tip102). The editing system's (Reveal Mark)
    /// sum for an accepted entry = the version's "hidden another bundle" lines plus the first hop's "no route for…"
    /// lines (§6.8/§6.9.1).</summary>
    [JsonPropertyName("hiddenIn")]
    public required IReadOnlyList<BundleRefDto> HiddenIn { get; init; }

    /// <summary>Members the move's exit hop re-shows (builds the seam, §16.6.1 rule 13) — the topmost
    /// ancestor's `hiddenIn`. The editing system's sum = the exiting move's "show another bundle" lines;
    /// null on an entry or individual (ordinary-item) move.</summary>
    [JsonPropertyName("shownIn")]
    public required IReadOnlyList<BundleRefDto>? ShownIn { get; init; }

    /// <summary>Every bundle the mark has been in, collapsing kit siblings into one
    /// hide/show lifetime (§6.6.2) — computed over the trail span; a stored projection of the same
    /// records (§18.1 finals) never disagrees.</summary>
    [JsonPropertyName("finals")] public required IReadOnlyList<MarkTrailFinalDto> Finals { get; init; }
}
