/*
 * An immutable record holds one matter's complete state as JSON-serialisable data: identity
 * strings, case details, and read-only lists of the items the matter owns. Every member is
 * required and init-only, so an instance must be built in a single object initializer and can only
 * be altered by copying with a with-expression. When System.Text.Json deserialises it, a JSON
 * object missing any of these keys fails with an exception.
 */
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

public sealed record Matter
{
    /// <summary>
    /// The JSON names are set on each property, so renaming a C# property leaves the wire format
    /// unchanged.
    /// </summary>
    [JsonPropertyName("id")]
    public required string Id { get; init; }

    [JsonPropertyName("name")]
    public required string Name { get; init; }

    [JsonPropertyName("reference")]
    public required string Reference { get; init; }

    [JsonPropertyName("case")]
    public required CaseDetails Case { get; init; }

    /// <summary>
    /// The collections are exposed as IReadOnlyList, so callers get no add or remove methods
    /// through this record.
    /// </summary>
    [JsonPropertyName("sources")]
    public required IReadOnlyList<DocumentSource> Sources { get; init; }

    [JsonPropertyName("library")]
    public required IReadOnlyList<LibraryDocument> Library { get; init; }

    [JsonPropertyName("bundles")]
    public required IReadOnlyList<Bundle> Bundles { get; init; }

    [JsonPropertyName("rulePacks")]
    public required IReadOnlyList<RulePack> RulePacks { get; init; }

    [JsonPropertyName("assignedIdentifiers")]
    public required IReadOnlyList<AssignedIdentifier> AssignedIdentifiers { get; init; }

    [JsonPropertyName("audienceList")]
    public required AudienceList AudienceList { get; init; }

    [JsonPropertyName("customAudiences")]
    public required IReadOnlyList<CustomAudience> CustomAudiences { get; init; }

    [JsonPropertyName("redactionSets")]
    public required IReadOnlyList<RedactionSet> RedactionSets { get; init; }

    /// <summary>
    /// This is a bare id string, and nothing in this record checks that it matches an entry in
    /// RedactionSets.
    /// </summary>
    [JsonPropertyName("defaultRedactionSetId")]
    public required string DefaultRedactionSetId { get; init; }

    [JsonPropertyName("terms")]
    public required IReadOnlyList<MatterTerm> Terms { get; init; }

    [JsonPropertyName("marks")]
    public required IReadOnlyList<Mark> Marks { get; init; }

    [JsonPropertyName("operations")]
    public required IReadOnlyList<Operation> Operations { get; init; }

    [JsonPropertyName("records")]
    public required IReadOnlyList<MatterRecord> Records { get; init; }
}
