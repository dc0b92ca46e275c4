namespace Lornetec.Bind.Types;

using System.Text.Json.Serialization;

/// <summary>
/// A reference to a Source in the shape the frontend's picker produces and
/// <c>POST /source/preview</c> and <c>POST /source/expand</c> both accept.
/// Local is an on-disk folder or file path; DMS is a system-qualified Source
/// id — the <c>system</c> field names which <see cref="DmsSystem"/> owns the
/// id, avoiding ambiguity across systems.
///
/// Serialized with a <c>kind</c> discriminator so the JSON is
/// plain — <c>{kind: "local", path: "..."}</c> / <c>{kind: "dms", system:
/// "worksite", id: "..."}</c> — with no wrapper object, which is what the
/// frontend constructs.
/// </summary>
[JsonPolymorphic(TypeDiscriminatorPropertyName = "kind")]
[JsonDerivedType(typeof(SourceRefLocal), "local")]
[JsonDerivedType(typeof(SourceRefDms), "dms")]
public abstract record SourceRef;

/// <summary>
/// Serializing a derived record through its own static type leaves out kind; declare it as
/// SourceRef so the discriminator is written. When reading, kind must by default be the object's
/// first property.
/// </summary>
public sealed record SourceRefLocal : SourceRef
{
    [JsonPropertyName("path")]
    public required string Path { get; init; }
}

public sealed record SourceRefDms : SourceRef
{
    [JsonPropertyName("system")]
    public required DmsSystem System { get; init; }

    [JsonPropertyName("id")]
    public required string Id { get; init; }
}
