using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>What a query is asked to reach over — everything, or a definite slice of it.</summary>
[JsonPolymorphic(TypeDiscriminatorPropertyName = "kind")]
[JsonDerivedType(typeof(ReachLibrary), "library")]
[JsonDerivedType(typeof(ReachBundle), "bundle")]
[JsonDerivedType(typeof(ReachDocuments), "documents")]
[JsonDerivedType(typeof(ReachSection), "section")]
public abstract record Reach;

/// <summary>The whole library.</summary>
public sealed record ReachLibrary : Reach;

/// <summary>One bundle.</summary>
public sealed record ReachBundle : Reach
{
    /// <summary>The bundle.</summary>
    [JsonPropertyName("bundleId")]
    public required string BundleId { get; init; }
}

/// <summary>A set of documents.</summary>
public sealed record ReachDocuments : Reach
{
    /// <summary>The documents.</summary>
    [JsonPropertyName("documentIds")]
    public required IReadOnlyList<string> DocumentIds { get; init; }

    /// <summary>The bundle they live in, if that is how they are being reached.</summary>
    [JsonPropertyName("bundleId"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? BundleId { get; init; }
}

/// <summary>One section of a bundle.</summary>
public sealed record ReachSection : Reach
{
    /// <summary>The bundle.</summary>
    [JsonPropertyName("bundleId")]
    public required string BundleId { get; init; }

    /// <summary>The section.</summary>
    [JsonPropertyName("sectionId")]
    public required string SectionId { get; init; }
}
