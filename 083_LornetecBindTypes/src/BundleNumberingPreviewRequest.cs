namespace Lornetec.Bind.Types;

using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;

/// <summary>Request body for <c>POST /draft/bundle/numbering/preview</c>. Pure dry-run - does not mutate the bundle. <c>pending</c> lets the caller speculate on draft ops (e.g. an edit-time insertion sim) without committing. Position lives on each op (<c>ops[*].position = {newBefore:&lt;id&gt;}</c> for opsToGroup / <c>newGroup.rel.before</c> for newGroup / per-op <c>position</c> for move), so the same op shape works pending & committed.</summary>
public sealed record BundleNumberingPreviewRequest
{
    /// <summary>
    /// Declaring the copy constructor removes the implicit parameterless one, so this keeps object
    /// initializers and System.Text.Json deserialization working.
    /// </summary>
    public BundleNumberingPreviewRequest() { }
    
    /// <summary>
    /// Used by with-expressions. The attribute marks that the required BundleId is assigned here.
    /// </summary>
    [SetsRequiredMembers]
    private BundleNumberingPreviewRequest(BundleNumberingPreviewRequest original)
    {
        BundleId = original.BundleId;
        // The pending list is shared with the original, not cloned.
        Pending = original.Pending;
    }

    /// <summary>Target bundle id.</summary>
    [JsonPropertyName("bundleId")]
    public required string BundleId { get; init; }

    /// <summary>Optional list of ops applied at the tail of the committed numbering, in order, to the dry-run only. Lets the UI preview draft state without committing, and replaces the prior client-side sim that re-implemented position resolution. Reuses the same wire shape as <c>numbering/apply</c>.</summary>
    [JsonPropertyName("pending"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public IReadOnlyList<OperationRequestDto>? Pending { get; init; }
}
