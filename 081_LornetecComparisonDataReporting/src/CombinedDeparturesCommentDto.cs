/*
 * Defines the JSON shape of a comment in the combined departures output. Author, date and thread
 * root id are left out of the written JSON when null, while id and text carry no ignore condition
 * and start as empty strings.
 */
using System.Text.Json.Serialization;

namespace Lornetec.ComparisonData.Reporting
{
    /// <summary>A comment as serialized in the combined departures output.</summary>
    public sealed class CombinedDeparturesCommentDto
    {
        [JsonPropertyName("id")] public string Id { get; set; } = string.Empty;
        [JsonPropertyName("author"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public string? Author { get; set; }
        [JsonPropertyName("date"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public string? Date { get; set; }
        [JsonPropertyName("text")] public string Text { get; set; } = string.Empty;
        [JsonPropertyName("threadRootId"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public string? ThreadRootId { get; set; }
    }
}
