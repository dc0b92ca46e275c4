using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types
{
    /// <summary>
    /// An <c>operation</c> history entry. It carries the full set of operation attributes.
    /// </summary>
    public sealed record class HistoryEntryOperationDto : HistoryEntryDto
    {
        /// <summary>The stable operation id.</summary>
        [JsonPropertyName("operationId")]
        public required string OperationId { get; init; }

        /// <summary>The operation kind.</summary>
        [JsonPropertyName("opKind")]
        public required OperationKind OpKind { get; init; }

        /// <summary>Where the operation came from.</summary>
        [JsonPropertyName("origin")]
        public required Origin Origin { get; init; }

        /// <summary>The operation's group id, when grouped.</summary>
        [JsonPropertyName("groupId")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string? GroupId { get; init; }

        /// <summary>The batch this operation belongs to, when inside a batch.</summary>
        [JsonPropertyName("batchId")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string? BatchId { get; init; }

        /// <summary>
        /// The mark associated with this operation, when marked.
        /// </summary>
        [JsonPropertyName("markId")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string? MarkId { get; init; }

        /// <summary>The operation's state.</summary>
        [JsonPropertyName("state")]
        public required OperationState State { get; init; }

        /// <summary>The operation's records.</summary>
        [JsonPropertyName("records")]
        public required IReadOnlyList<HistoryRecordDto> Records { get; init; }

        /// <summary>How many child operations this one has.</summary>
        [JsonPropertyName("children")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public int? Children { get; init; }

        /// <summary>Latest local transaction number, when known.</summary>
        [JsonPropertyName("latestTx")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public int? LatestTx { get; init; }

        /// <summary>Whether the latest local transaction can be undone, when known.</summary>
        [JsonPropertyName("canUndo")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public bool? CanUndo { get; init; }

        /// <summary>Whether the latest local transaction can be redone, when known.</summary>
        [JsonPropertyName("canRedo")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public bool? CanRedo { get; init; }
    }
}
