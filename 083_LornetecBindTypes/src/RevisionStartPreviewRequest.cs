namespace Lornetec.Bind.Types;

using System.Runtime.CompilerServices;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System = global::System;

#nullable enable annotations
#nullable disable warnings

/// <summary>
/// RevisionStartPreviewRequest
/// </summary>
public sealed record RevisionStartPreviewRequest
{
    /// <summary>
    /// Default target bundle to compare against when no companion bundle context is available.
    /// </summary>
#nullable enable annotations
#nullable disable warnings
#pragma warning disable CS8618
    [JsonPropertyName("bundleId")]
#pragma warning restore CS8618
    public required string BundleId { get; init; }
#nullable enable annotations
#nullable disable warnings

    /// <summary>
    /// When true, ask for the latest companion bundle instead of a fixed bundle.
    /// </summary>
    [JsonPropertyName("useLatest")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public bool? UseLatest { get; init; }
}
