/*
 * Immutable record that System.Text.Json reads and writes under the camelCase keys given, and
 * every member except Place must be set in the object initializer.
 */
#nullable enable

#pragma warning disable

namespace Lornetec.Bind.Types
{
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Text.Json.Serialization;

    public sealed record MatterSummaryDto
    {
        [JsonPropertyName("closedAt")]
        public required string ClosedAt { get; init; }

        /// <summary>
        /// Omitted from written JSON when null instead of being written as null.
        /// </summary>
        [JsonPropertyName("place")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public MatterPlaceDto? Place { get; init; }

        [JsonPropertyName("bundles")]
        public required IReadOnlyList<StartBundleDto> Bundles { get; init; }

        [JsonPropertyName("dmsSystems")]
        public required IReadOnlyList<DmsSystem> DmsSystems { get; init; }
    }
}
