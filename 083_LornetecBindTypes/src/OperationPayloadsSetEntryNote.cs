/*
 * Attaches note text to an entry and says whether it prints on the index; all three members are
 * required, so every initializer must set each one, and the JSON key names come from the
 * attributes.
 */
#nullable enable

using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

public sealed record OperationPayloadsSetEntryNote {
    [JsonPropertyName("entryId")]
    public required string EntryId { get; init; }

    [JsonPropertyName("text")]
    public required string Text { get; init; }

    [JsonPropertyName("printOnIndex")]
    public required bool PrintOnIndex { get; init; }

    public override string ToString() {
        var sb = new StringBuilder();
        sb.Append("OperationPayloadsSetEntryNote");
        sb.Append(" { ");
        // PrintMembers always returns true, so a space always comes before the closing brace.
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
        sb.Append(", Text = ");
        sb.Append((object?)Text);
        sb.Append(", PrintOnIndex = ");
        // bool.ToString yields "True" or "False" with a capital letter, unlike the lowercase JSON
        // literals.
        sb.Append(PrintOnIndex.ToString());
        return true;
    }
}
