/*
 * Sets an entry's state, with an optional removal reason and an optional id of the replacing
 * entry; EntryId and State must be given when the record is created, while Reason and ReplacedBy
 * may stay unset.
 */
#nullable enable

using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

public sealed record OperationPayloadsSetEntryState {
    [JsonPropertyName("entryId")]
    public required string EntryId { get; init; }

    [JsonPropertyName("state")]
    public required EntryState State { get; init; }

    /// <summary>
    /// Omitted when null, so the written JSON has no "reason" key at all instead of a null value.
    /// </summary>
    [JsonPropertyName("reason")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public RemovalReason? Reason { get; init; }

    [JsonPropertyName("replacedBy")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? ReplacedBy { get; init; }

    public override string ToString() {
        var sb = new StringBuilder();
        sb.Append("OperationPayloadsSetEntryState");
        sb.Append(" { ");
        if (PrintMembers(sb)) {
            sb.Append(' ');
        }
        sb.Append('}');
        return sb.ToString();
    }
    private bool PrintMembers(StringBuilder sb) {
        RuntimeHelpers.EnsureSufficientExecutionStack();
        sb.Append("EntryId = ");
        sb.Append((object?)EntryId);
        sb.Append(", State = ");
        sb.Append(State.ToString());
        sb.Append(", Reason = ");
        sb.Append(Reason.ToString());
        sb.Append(", ReplacedBy = ");
        // A null ReplacedBy adds nothing after its label, so the text ends "ReplacedBy =  }".
        sb.Append((object?)ReplacedBy);
        return true;
    }
}
