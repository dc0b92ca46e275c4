using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

public sealed record AudienceListsDeleteRequest
{
    [JsonPropertyName("listId")]
    public required string ListId { get; init; }
}

/// <summary>Unlocks one version of a document, with its password when it has one.</summary>
public sealed record DocumentUnlockRequest
{
    [JsonPropertyName("documentId")]
    public required string DocumentId { get; init; }

    [JsonPropertyName("sourceVersion")]
    public required int SourceVersion { get; init; }

    [JsonPropertyName("password")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Password { get; init; }
}

public sealed record JobCancelCommand
{
    [JsonPropertyName("jobId")]
    public required string JobId { get; init; }
}

public sealed record JobRetryRequest
{
    [JsonPropertyName("jobId")]
    public required string JobId { get; init; }
}

/// <summary>The id of the job the retry started.</summary>
public sealed record JobRetryResponse
{
    [JsonPropertyName("jobId")]
    public required string JobId { get; init; }
}

public sealed record LibraryDocumentRequest
{
    [JsonPropertyName("documentId")]
    public required string DocumentId { get; init; }
}

public sealed record RedactionTrailRequest
{
    [JsonPropertyName("operationId")]
    public required string OperationId { get; init; }
}

/// <summary>Undoes the latest redaction decision, within the reach when one is given.</summary>
public sealed record RedactionUndoDecisionRequest
{
    [JsonPropertyName("reach")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public Reach? Reach { get; init; }
}

public sealed record RevisionDiscardPreviewRequest
{
    [JsonPropertyName("bundleId")]
    public required string BundleId { get; init; }
}

/// <summary>Previews customising a bundle's rule pack with the patch.</summary>
public sealed record RulePackCustomisePreviewRequest
{
    [JsonPropertyName("bundleId")]
    public required string BundleId { get; init; }

    [JsonPropertyName("patch")]
    public required RulePackPatch Patch { get; init; }
}

/// <summary>The firm library's published versions, for the admin editor.</summary>
public sealed record LibraryHistoryDto
{
    [JsonPropertyName("location")]
    public required string Location { get; init; }

    /// <summary>The version the library points at now; absent when unreadable.</summary>
    [JsonPropertyName("current")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public int? Current { get; init; }

    /// <summary>The version the editor has loaded.</summary>
    [JsonPropertyName("loaded")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public int? Loaded { get; init; }

    /// <summary>The number the next publication gets.</summary>
    [JsonPropertyName("next")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public int? Next { get; init; }

    [JsonPropertyName("history")]
    public required IReadOnlyList<LibraryHistoryEntryDto> History { get; init; }

    /// <summary>Why the library could not be read.</summary>
    [JsonPropertyName("unreadable")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Unreadable { get; init; }
}

/// <summary>The people found in the matter's documents.</summary>
public sealed record PeopleListDto
{
    [JsonPropertyName("revision")]
    public required int Revision { get; init; }

    [JsonPropertyName("persons")]
    public required IReadOnlyList<PersonDto> Persons { get; init; }
}

/// <summary>One person: the label, name parts, every written form and the documents naming them.</summary>
public sealed record PersonDto
{
    [JsonPropertyName("id")]
    public required string Id { get; init; }

    [JsonPropertyName("label")]
    public required string Label { get; init; }

    [JsonPropertyName("given")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Given { get; init; }

    [JsonPropertyName("surname")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Surname { get; init; }

    [JsonPropertyName("forms")]
    public required IReadOnlyList<string> Forms { get; init; }

    [JsonPropertyName("documents")]
    public required IReadOnlyList<string> Documents { get; init; }
}
