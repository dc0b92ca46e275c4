/*
 * Names an entry and an integer source version, both required, and serialized under "entryId" and
 * "sourceVersion".
 */
#nullable enable

using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

public sealed record OperationPayloadsSetEntryVersion {
    [JsonPropertyName("entryId")]
    public required string EntryId { get; init; }

    [JsonPropertyName("sourceVersion")]
    public required int SourceVersion { get; init; }

    public override string ToString() {
        var sb = new StringBuilder();
        sb.Append("OperationPayloadsSetEntryVersion");
        sb.Append(" { ");
        if (PrintMembers(sb)) {
            sb.Append(' ');
        }
        sb.Append('}');
        return sb.ToString();
    }
    /// <summary>
    /// Returns true so that ToString adds the space before the closing brace.
    /// </summary>
    private bool PrintMembers(StringBuilder sb) {
        RuntimeHelpers.EnsureSufficientExecutionStack();
        sb.Append("EntryId = ");
        sb.Append((object?)EntryId);
        sb.Append(", SourceVersion = ");
        // With EntryId "e1" and SourceVersion 3 the whole string is
        // "OperationPayloadsSetEntryVersion { EntryId = e1, SourceVersion = 3 }".
        sb.Append(this.SourceVersion.ToString());
        return true;
    }
}
