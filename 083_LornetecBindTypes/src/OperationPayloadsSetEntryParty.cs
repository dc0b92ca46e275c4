/*
 * Pairs an entry id with a side string; both are required and always written to JSON, and ToString
 * prints them as "OperationPayloadsSetEntryParty { EntryId = x, Side = y }".
 */
#nullable enable

using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

public sealed record OperationPayloadsSetEntryParty {
    [JsonPropertyName("entryId")]
    public required string EntryId { get; init; }

    [JsonPropertyName("side")]
    public required string Side { get; init; }

    public override string ToString() {
        var sb = new StringBuilder();
        sb.Append("OperationPayloadsSetEntryParty");
        sb.Append(" { ");
        if (PrintMembers(sb)) {
            sb.Append(' ');
        }
        sb.Append('}');
        return sb.ToString();
    }
    private bool PrintMembers(StringBuilder sb) {
        // Throws InsufficientExecutionStackException if the stack is nearly exhausted, rather than
        // overflowing while the members are formatted.
        RuntimeHelpers.EnsureSufficientExecutionStack();
        sb.Append("EntryId = ");
        sb.Append((object?)EntryId);
        sb.Append(", Side = ");
        sb.Append((object?)Side);
        return true;
    }
}
