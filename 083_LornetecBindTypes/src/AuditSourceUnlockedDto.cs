using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// Record describing an audited <c>overrideLock</c> call that landed in a
/// <see cref="BundleManifestDto.SourceUnlocked"/> slot on the manifest.
/// </summary>
/// <remarks>
/// <para>
/// Distinct from the in-chain <c>audit.ndjson</c> row that the sidecar also
/// emits — that file is the per-bundle log of every <c>SetState</c>-mutating
/// verb the caller invoked. <c>AuditSourceUnlockedDto</c> is the manifest
/// summary so a downstream verifier can answer "was the source ever unlocked
/// on this bundle, and if so by whom and at what time?" without scanning every
/// audit row.
/// </para>
/// <para>
/// <strong>Auth-gate metadata is not recorded here.</strong> The policy
/// decision, PIN request, presented token, matched grant, and denial reason
/// live in current host/gateway audit surfaces. These fields intentionally
/// remain local bundle provenance and must not be copied from a caller-supplied
/// audit block without host/gateway enforcement.
/// </para>
/// </remarks>
public sealed record AuditSourceUnlockedDto
{
    /// <summary>
    /// Lower-case hex SHA-256 of the canonical <c>source.json</c>
    /// bytes the caller observed BEFORE mutating it. Ties the
    /// unlock event to a specific pre-edit source state — without
    /// this, two successive unlocks separated by an intervening
    /// edit could not be distinguished.
    /// </summary>
    [JsonPropertyName("sha256")] public required string Sha256 { get; init; }

    /// <summary>
    /// Caller-supplied identifier of the user performing the
    /// unlock. Required by <c>SourceAudit.By</c> validation;
    /// surfaced verbatim here so the manifest summary matches
    /// the per-bundle audit row.
    /// </summary>
    [JsonPropertyName("by")] public required string By { get; init; }

    /// <summary>
    /// UTC timestamp the unlock was applied — round-trip ISO 8601
    /// (<c>"O"</c>) format. Surfaced verbatim from the audit row.
    /// </summary>
    [JsonPropertyName("at")] public required string At { get; init; }
}
