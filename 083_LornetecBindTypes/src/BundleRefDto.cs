namespace Lornetec.Bind.Types;

using System.Diagnostics.CodeAnalysis;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;

/// <summary>Chrome-shaped pointer to a bundle, embedded into DCE's bundle output. Carries just the chrome the composer's bundle-summary panel needs after a render or row click: the bundle id, name, and the finalised / exported flags. Intentionally smaller than the full <c>BundleStatusDto</c> so the lightweight pointer rides alongside the chunk content without dragging the full report tree (numbering, attachments, tables counts, anchor / occurrence vaults) on every DCE response. Callers hydrate the full snapshot via a follow-up <c>/draft/bundle/status</c> call when they need it.</summary>
public sealed record BundleRefDto
{
    /// <summary>
    /// This is the copy constructor used by with-expressions. SetsRequiredMembers marks that the
    /// required BundleId and Name are assigned here. A property added to the record must also be
    /// copied here, or the copy loses it.
    /// </summary>
    [SetsRequiredMembers]
    private BundleRefDto(BundleRefDto original)
    {
        BundleId = original.BundleId;
        Name = original.Name;
        // Null is copied as null, so a copy of a never-finalised bundle still omits finalised on
        // the wire.
        Finalised = original.Finalised;
        // The same holds for exported: null stays absent from the JSON rather than becoming false.
        Exported = original.Exported;
    }

    /// <summary>Stable UUID assigned by the draft backend (v7, time-ordered for stable human-readable sort order). The single source of truth for identity - DCE / bundle / bundle.doc all pivot on this id. The composer's yre cabinet keys off this id when the user clicks through to open the bundle.</summary>
    [JsonPropertyName("bundleId")]
    public required string BundleId { get; init; }

    /// <summary>User-editable bundle label (book title, display label, summary-page title). Not unique.</summary>
    [JsonPropertyName("name")]
    public required string Name { get; init; }

    /// <summary>Nullable. null = bundle has no finalisation event yet (last-known-content state, or staging-only); non-null = Unix-epoch-seconds (UTC) of the most recent <c>bundle\_Complete</c> finalisation event. Matches the <c>finalised</c> wire-format on <c>bundle\_History</c> entries so the two are consistent. Drives the composer's row-level dirty pill (bind &gt; frost &gt; lamination comparison) and the yre cabinet's "open latest vs open at version N" pivot.</summary>
    [JsonPropertyName("finalised"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public int? Finalised { get; init; }

    /// <summary>Staged-edits-since-last-export flag. <c>false</c> = last-known-content. <c>true</c> = at least one staged edit (any rail event since the last successful render or export) hasn't yet been consumed by an export.</summary>
    [JsonPropertyName("exported"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public bool? Exported { get; init; }
}
