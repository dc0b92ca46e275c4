/*
 * Carries an optional title and date as the JSON keys "title" and "date", each left out of written
 * JSON when null, and gives the record a readable ToString that PrintMembers fills in.
 */
#nullable enable

using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

public sealed record OperationPayloadsSetDocumentDetails {
    [JsonPropertyName("title")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Title { get; init; }

    [JsonPropertyName("date")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Date { get; init; }

    /// <summary>
    /// With Title "A" and Date null this returns "OperationPayloadsSetDocumentDetails { Title = A,
    /// Date =  }", because appending a null object adds no text.
    /// </summary>
    public override string ToString() {
        var sb = new StringBuilder();
        sb.Append("OperationPayloadsSetDocumentDetails");
        sb.Append(" { ");
        if (PrintMembers(sb)) {
            sb.Append(' ');
        }
        sb.Append('}');
        return sb.ToString();
    }
    private bool PrintMembers(StringBuilder sb) {
        RuntimeHelpers.EnsureSufficientExecutionStack();
        sb.Append("Title = ");
        sb.Append((object?)Title);
        sb.Append(", Date = ");
        sb.Append((object?)Date);
        return true;
    }
}
