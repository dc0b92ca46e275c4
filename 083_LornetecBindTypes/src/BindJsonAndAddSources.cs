/*
 * Defines one shared set of JSON serializer settings and the records used to add a batch of new
 * sources and report the outcome. The request record holds the sources, an optional placement and
 * an optional bundle id. The result record holds job and operation ids, the created document ids,
 * skip counts and optional version offers. Each record overrides ToString to print its members by
 * name.
 */
namespace Lornetec.Bind.Types
{
    #pragma warning disable CS1591
    using System.Text.Json.Serialization;

    public static class BindJson
    {
        /// <summary>
        /// Web defaults give camelCase names and case-insensitive reading. Out-of-order metadata
        /// lets type discriminators appear anywhere in an object. With nullable annotations
        /// respected, a JSON null for a non-nullable reference property such as Sources or JobId
        /// fails. Enums go through CamelCaseEnumConverter. The instance becomes read-only once
        /// first used, so it must not be changed later.
        /// </summary>
        public static System.Text.Json.JsonSerializerOptions Options { get; } = new(System.Text.Json.JsonSerializerDefaults.Web)
        {
            AllowOutOfOrderMetadataProperties = true,
            RespectNullableAnnotations = true,
            Converters =
            {
                new CamelCaseEnumConverter(),
            },
        };
    }

    public sealed record AddSourcesDto
    {
        /// <summary>
        /// Because the property is required, JSON without "sources" fails to deserialize, and
        /// object initializers must set it.
        /// </summary>
        [JsonPropertyName("sources")]
        public required System.Collections.Generic.IReadOnlyList<NewSourceDto> Sources { get; init; }

        /// <summary>
        /// When Place is null it is left out of the output, and an absent property reads back as
        /// null.
        /// </summary>
        [JsonPropertyName("place"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public AddSourcesPlaceDto? Place { get; init; }

        [JsonPropertyName("bundleId"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string? BundleId { get; init; }

        /// <summary>
        /// Produces text like "AddSourcesDto { Sources = ..., Place = ..., BundleId = x }".
        /// Collections print their own ToString, which for common list types is the type name, not
        /// the items.
        /// </summary>
        public override string ToString()
        {
            var sb = new System.Text.StringBuilder();
            sb.Append("AddSourcesDto");
            sb.Append(" { ");
            // PrintMembers always returns true, so a space always comes before the closing brace.
            if (PrintMembers(sb))
                sb.Append(' ');
            sb.Append('}');
            return sb.ToString();
        }

        private bool PrintMembers(System.Text.StringBuilder sb)
        {
            // Throws InsufficientExecutionStackException rather than overflowing the stack, since
            // printing Place calls its own ToString.
            System.Runtime.CompilerServices.RuntimeHelpers.EnsureSufficientExecutionStack();
            sb.Append($"Sources = ");
            sb.Append(Sources);
            sb.Append($", Place = ");
            // A null Place appends nothing, so the output reads "Place = , BundleId = ".
            sb.Append(Place);
            sb.Append($", BundleId = ");
            sb.Append(BundleId);
            return true;
        }
    }

    public sealed record AddSourcesPlaceDto
    {
        [JsonPropertyName("bundleId")]
        public required string BundleId { get; init; }

        [JsonPropertyName("parentId"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string? ParentId { get; init; }

        /// <summary>
        /// Index is nullable, so a missing index stays distinct from index 0.
        /// </summary>
        [JsonPropertyName("index"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public int? Index { get; init; }

        public override string ToString()
        {
            var sb = new System.Text.StringBuilder();
            sb.Append("AddSourcesPlaceDto");
            sb.Append(" { ");
            if (PrintMembers(sb))
                sb.Append(' ');
            sb.Append('}');
            return sb.ToString();
        }

        private bool PrintMembers(System.Text.StringBuilder sb)
        {
            System.Runtime.CompilerServices.RuntimeHelpers.EnsureSufficientExecutionStack();
            sb.Append($"BundleId = ");
            sb.Append(BundleId);
            sb.Append($", ParentId = ");
            sb.Append(ParentId);
            sb.Append($", Index = ");
            // A null Index appends nothing, while a value of 3 appends "3".
            sb.Append(Index);
            return true;
        }
    }

    public sealed record AddSourcesResultDto
    {
        [JsonPropertyName("jobId")]
        public required string JobId { get; init; }

        [JsonPropertyName("operationId")]
        public required string OperationId { get; init; }

        [JsonPropertyName("documentIds")]
        public required System.Collections.Generic.IReadOnlyList<string> DocumentIds { get; init; }

        /// <summary>
        /// Skipped is required, so a result always carries the skip counts object even when every
        /// count is zero.
        /// </summary>
        [JsonPropertyName("skipped")]
        public required AddSourcesResultSkippedDto Skipped { get; init; }

        [JsonPropertyName("versionOf"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public System.Collections.Generic.IReadOnlyList<VersionOfferDto>? VersionOf { get; init; }

        public override string ToString()
        {
            var sb = new System.Text.StringBuilder();
            sb.Append("AddSourcesResultDto");
            sb.Append(" { ");
            if (PrintMembers(sb))
                sb.Append(' ');
            sb.Append('}');
            return sb.ToString();
        }

        private bool PrintMembers(System.Text.StringBuilder sb)
        {
            System.Runtime.CompilerServices.RuntimeHelpers.EnsureSufficientExecutionStack();
            sb.Append($"JobId = ");
            sb.Append(JobId);
            sb.Append($", OperationId = ");
            sb.Append(OperationId);
            sb.Append($", DocumentIds = ");
            sb.Append(DocumentIds);
            sb.Append($", Skipped = ");
            sb.Append(Skipped);
            sb.Append($", VersionOf = ");
            sb.Append(VersionOf);
            return true;
        }
    }

    public sealed record AddSourcesResultSkippedDto
    {
        [JsonPropertyName("filteredOut")]
        public required int FilteredOut { get; init; }

        [JsonPropertyName("alreadyInMatter")]
        public required int AlreadyInMatter { get; init; }

        /// <summary>
        /// Unlike the two required counts, a null here means the count was not given, and it is
        /// left out of the JSON rather than written as 0.
        /// </summary>
        [JsonPropertyName("alreadyInBundle"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public int? AlreadyInBundle { get; init; }

        /// <summary>
        /// Left out of the JSON when null, so a missing list is not the same as an empty one.
        /// </summary>
        [JsonPropertyName("unsupported"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public System.Collections.Generic.IReadOnlyList<string>? Unsupported { get; init; }

        public override string ToString()
        {
            var sb = new System.Text.StringBuilder();
            sb.Append("AddSourcesResultSkippedDto");
            sb.Append(" { ");
            if (PrintMembers(sb))
                sb.Append(' ');
            sb.Append('}');
            return sb.ToString();
        }

        private bool PrintMembers(System.Text.StringBuilder sb)
        {
            System.Runtime.CompilerServices.RuntimeHelpers.EnsureSufficientExecutionStack();
            sb.Append($"FilteredOut = ");
            sb.Append(FilteredOut);
            sb.Append($", AlreadyInMatter = ");
            sb.Append(AlreadyInMatter);
            sb.Append($", AlreadyInBundle = ");
            sb.Append(AlreadyInBundle);
            sb.Append($", Unsupported = ");
            sb.Append(Unsupported);
            return true;
        }
    }
}
