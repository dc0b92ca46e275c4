using System.Diagnostics.CodeAnalysis;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Nodes;

using System.Collections.Generic;

#nullable enable
namespace Lornetec.Bind.Types
{
    /// <summary>
    /// Change policy list entry: a kind plus its parameters and optional operation/entry ids.
    /// </summary>
    public sealed record ChangeItemDto
    {
        /// <summary>
        /// Kind of the change item; its parameters are in <i>params</i>.
        /// </summary>
        [global::System.Text.Json.Serialization.JsonPropertyName("kind")]
        public required string Kind { get; init; }
        /// <summary>
        /// Parameters for <i>kind</i>.
        /// </summary>
        [global::System.Text.Json.Serialization.JsonPropertyName("params")]
        public required IReadOnlyDictionary<string, object> Params { get; init; }
        /// <summary>
        /// Optional operation id; omitted when null.
        /// </summary>
        [global::System.Text.Json.Serialization.JsonPropertyName("operationId")]
        [global::System.Text.Json.Serialization.JsonIgnore(Condition = global::System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull)]
        public string? OperationId { get; init; }
        /// <summary>
        /// Optional entry id; omitted when null.
        /// </summary>
        [global::System.Text.Json.Serialization.JsonPropertyName("entryId")]
        [global::System.Text.Json.Serialization.JsonIgnore(Condition = global::System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull)]
        public string? EntryId { get; init; }
    }
}
#nullable restore
