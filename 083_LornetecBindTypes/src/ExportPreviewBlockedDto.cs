/*
 * Abstract root of the blocked-reason records; the derived type is chosen by a string
 * discriminator.
 */
namespace Lornetec.Bind.Types;

using System.Text.Json;
using System.Text.Json.Serialization;

/// <summary>
/// System.Text.Json writes reasonKey first and reads it to pick the concrete record, so input with
/// a missing or unlisted reasonKey cannot be deserialized as this abstract type.
/// </summary>
[JsonPolymorphic(TypeDiscriminatorPropertyName = "reasonKey")]
[JsonDerivedType(typeof(ExportPreviewBlockedTermInPackTextDto), "termInPackText")]
[JsonDerivedType(typeof(ExportPreviewBlockedRecipientsNeedSeparateExportsDto), "recipientsNeedSeparateExports")]
[JsonDerivedType(typeof(ExportPreviewBlockedAuditOurSideOnlyDto), "auditOurSideOnly")]
[JsonDerivedType(typeof(ExportPreviewBlockedPendingForAudienceDto), "pendingForAudience")]
[JsonDerivedType(typeof(ExportPreviewBlockedAudienceGuardDto), "audienceGuard")]
public abstract record ExportPreviewBlockedDto
{
}
