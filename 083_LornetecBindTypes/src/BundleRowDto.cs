/*
 * Defines the JSON shape of one bundle-list row as an immutable record whose property keys are
 * fixed by JsonPropertyName, so renaming a C# property leaves the wire format unchanged. Seven
 * members are required, and the rest are optional and nullable with WhenWritingNull, so a row's
 * JSON carries only the keys that have values. The record can be built with object initializers or
 * copied with a `with` expression. Its generated value equality compares the list members by
 * reference, not by their contents.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// One row in a bundle list. <see cref="Id"/> is the row id.
/// <see cref="Label"/> is the display label for the row.
/// </summary>
public sealed record BundleRowDto
{
    /// <summary>
    /// Kind, Id, Index, Depth, Title, Label and Actions are marked required, so every object
    /// initializer must set them. They are also written on every serialization, even as an empty
    /// string or 0.
    /// </summary>
    [JsonPropertyName("kind")]         public required BundleRowKind Kind { get; init; }
    [JsonPropertyName("id")]           public required string Id { get; init; }
    /// <summary>
    /// When ParentId is null the "parentId" key is left out of the output entirely rather than
    /// written as null, so readers must treat a missing key as no parent.
    /// </summary>
    [JsonPropertyName("parentId")]     [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public string? ParentId { get; init; }
    [JsonPropertyName("index")]        public required int Index { get; init; }
    [JsonPropertyName("depth")]        public required int Depth { get; init; }
    [JsonPropertyName("title")]        public required string Title { get; init; }
    /// <summary>
    /// A nullable bool has three states here: null drops the "titleOverridden" key, while false is
    /// still written explicitly as false.
    /// </summary>
    [JsonPropertyName("titleOverridden")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public bool? TitleOverridden { get; init; }
    [JsonPropertyName("label")]        public required string Label { get; init; }
    [JsonPropertyName("number")]       [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public string? Number { get; init; }
    [JsonPropertyName("previous")]     [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public string? Previous { get; init; }
    [JsonPropertyName("status")]       [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public NumberingRowStatus? Status { get; init; }
    [JsonPropertyName("entryState")]   [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public EntryState? EntryState { get; init; }
    [JsonPropertyName("removalKind")]  [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public RemovalKind? RemovalKind { get; init; }
    [JsonPropertyName("documentId")]   [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public string? DocumentId { get; init; }
    [JsonPropertyName("sourceVersion")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public int? SourceVersion { get; init; }
    [JsonPropertyName("pinned")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public bool? Pinned { get; init; }
    [JsonPropertyName("addedForFinal")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public int? AddedForFinal { get; init; }
    /// <summary>
    /// A null PageSelection drops the key, but an empty list is still written as []. A consumer can
    /// therefore tell "no selection given" apart from "empty selection".
    /// </summary>
    [JsonPropertyName("pageSelection")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public IReadOnlyList<int>? PageSelection { get; init; }
    [JsonPropertyName("pageCount")]    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public int? PageCount { get; init; }
    [JsonPropertyName("excludedReason")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public string? ExcludedReason { get; init; }
    [JsonPropertyName("preparation")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public DocumentPreparationDto? Preparation { get; init; }
    /// <summary>
    /// Duplicate follows the same pattern as the other nullable flags: only true or false reach the
    /// JSON, and null leaves the "duplicate" key out.
    /// </summary>
    [JsonPropertyName("duplicate")]    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public bool? Duplicate { get; init; }
    [JsonPropertyName("newerVersion")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public int? NewerVersion { get; init; }
    [JsonPropertyName("newerInBundle")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public bool? NewerInBundle { get; init; }
    [JsonPropertyName("missingAtSource")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public bool? MissingAtSource { get; init; }
    [JsonPropertyName("sourceCheck")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public BundleRowSourceCheckDto? SourceCheck { get; init; }
    [JsonPropertyName("party")]        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public string? Party { get; init; }
    [JsonPropertyName("note")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public BundleRowNoteDto? Note { get; init; }
    /// <summary>
    /// Actions is required and has no ignore condition, so a row with no allowed actions is
    /// serialized as "actions": [] rather than omitting the key.
    /// </summary>
    [JsonPropertyName("actions")]      public required IReadOnlyList<AllowedActionDto> Actions { get; init; }
}
