using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// Polymorphic discriminated union capturing the bundle or export an
/// event recorded as its target. Mirrors the wire shape of
/// <see cref="Lornetec.Bind.Core.ChainAuditEvent.Target"/> —
/// a target is one of the union arms (<see cref="AuditTargetFinaliseDto"/>
/// or <see cref="AuditTargetExportDto"/>). Modelled as polymorphic so a new event type can join the
/// discriminated union without breaking deserialisers that
/// switch on the <c>kind</c> discriminator value.
/// </summary>
[JsonPolymorphic(TypeDiscriminatorPropertyName = "kind")]
[JsonDerivedType(typeof(AuditTargetFinaliseDto), typeDiscriminator: "finalise")]
[JsonDerivedType(typeof(AuditTargetExportDto), typeDiscriminator: "export")]
public abstract record AuditTargetDto;

/// <summary>
/// <see cref="AuditTargetDto"/> variant identifying the finalised bundle by
/// id + final number. Mirrors the shape of the in-chain
/// <c>SidecarUtils.FinaliseTarget</c> + <c>FinaliseTargetJson</c> pair —
/// the same record the bundle was hashed against on
/// <c>shape-history.json</c>.
/// </summary>
public sealed record AuditTargetFinaliseDto : AuditTargetDto
{
    /// <summary>
    /// Global bundle id of the finalised bundle. Round-trips against
    /// <see cref="BundleManifestDto.BundleId"/>; lets a verifier reconstruct the
    /// finalise target without re-identifying the bundle.
    /// </summary>
    [JsonPropertyName("bundleId")] public required string BundleId { get; init; }

    /// <summary>
    /// Final chain number assigned to the bundle by the finalise call (root =
    /// <c>1</c>, descendants per <see
    /// cref="Lornetec.Bind.Core.FinaliseFinalNumber"/> for the formula). Mirrors
    /// the in-chain <c>FinaliseTargetJson.finalNumber</c> field.
    /// </summary>
    [JsonPropertyName("finalNumber")] public required int FinalNumber { get; init; }
}

/// <summary>
/// <see cref="AuditTargetDto"/> variant identifying the bundle exported by
/// export id. Mirrors the shape of the in-chain
/// <c>SidecarUtils.ExportTarget</c> record.
/// </summary>
public sealed record AuditTargetExportDto : AuditTargetDto
{
    /// <summary>
    /// Export id of the produced <c>.pptx</c> (<c>exp_&lt;ULID&gt;</c>). Round-trips
    /// against <see cref="BundleManifestDto.ExportId"/>; lets a verifier
    /// reconstruct the export target without re-identifying the export.
    /// </summary>
    [JsonPropertyName("exportId")] public required string ExportId { get; init; }
}
