using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types
{
    /// <summary>
    /// A history entry. Serialises with a <c>kind</c> discriminator:
    /// <c>operation</c> for an operation entry, or <c>record</c> for a record entry.
    /// </summary>
    [JsonPolymorphic(TypeDiscriminatorPropertyName = "kind")]
    [JsonDerivedType(typeof(HistoryEntryOperationDto), "operation")]
    [JsonDerivedType(typeof(HistoryEntryRecordDto), "record")]
    public abstract record HistoryEntryDto
    {
        /// <summary>The scope this entry targets.</summary>
        [JsonPropertyName("chain")]
        public required ScopeRefDto Chain { get; init; }

        /// <summary>What this entry is about.</summary>
        [JsonPropertyName("target")]
        public required HistoryTargetDto Target { get; init; }

        /// <summary>Named parameters describing the entry.</summary>
        [JsonPropertyName("params")]
        public required IReadOnlyDictionary<string, object> Params { get; init; }
    }
}
