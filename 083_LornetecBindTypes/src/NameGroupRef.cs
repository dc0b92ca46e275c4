/*
 * Immutable record serialized as a JSON object with key, type and label, and all three must be set
 * in the object initializer.
 */
#nullable enable

#pragma warning disable

namespace Lornetec.Bind.Types
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Text.Json.Serialization;

    public sealed record NameGroupRef
    {
        [JsonPropertyName("key")]
        public required string Key { get; init; }

        [JsonPropertyName("type")]
        public required NameGroupRefType Type { get; init; }

        [JsonPropertyName("label")]
        public required string Label { get; init; }
    }
}
