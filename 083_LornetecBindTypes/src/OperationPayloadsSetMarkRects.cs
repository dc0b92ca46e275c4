/*
 * Gives a mark a list of PDF rectangles and an optional intent; MarkId and Rects are required, and
 * Intent is left out of written JSON when null.
 */
#nullable enable

using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

public sealed record OperationPayloadsSetMarkRects {
    [JsonPropertyName("markId")]
    public required string MarkId { get; init; }

    /// <summary>
    /// Record equality compares this list with its type's default Equals, so two payloads holding
    /// equal rectangles in separate list instances are unequal unless that type overrides Equals.
    /// </summary>
    [JsonPropertyName("rects")]
    public required IReadOnlyList<PdfRect> Rects { get; init; }

    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    [JsonPropertyName("intent")]
    public MarkIntent? Intent { get; init; }

    public override string ToString() {
        var sb = new StringBuilder();
        sb.Append("OperationPayloadsSetMarkRects");
        sb.Append(" { ");
        if (PrintMembers(sb)) {
            sb.Append(' ');
        }
        sb.Append('}');
        return sb.ToString();
    }
    private bool PrintMembers(StringBuilder sb) {
        RuntimeHelpers.EnsureSufficientExecutionStack();
        sb.Append("MarkId = ");
        sb.Append((object?)MarkId);
        sb.Append(", Rects = ");
        // Appends the list object's own ToString, not its elements, so the rectangles appear only
        // if the concrete list type formats them.
        sb.Append((object?)Rects);
        sb.Append(", Intent = ");
        sb.Append(Intent);
        return true;
    }
}
