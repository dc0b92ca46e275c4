namespace Lornetec.Bind.Types;

using System;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System = global::System;

#nullable enable annotations
#nullable disable warnings

/// <summary>
/// Metadata, source material and redaction settings for one conservation rule pack.
/// </summary>
public sealed record RulePack
{
    /// <summary>
    /// Stable identifier used by the CLI and API, for example nryc.
    /// </summary>
#nullable enable annotations
#nullable disable warnings
#pragma warning disable CS8618
    [JsonPropertyName("id")]
#pragma warning restore CS8618
    public required string Id { get; init; }
#nullable enable annotations
#nullable disable warnings

    /// <summary>
    /// Human-readable title shown in app before/after UI.
    /// </summary>
#nullable enable annotations
#nullable disable warnings
#pragma warning disable CS8618
    [JsonPropertyName("name")]
#pragma warning restore CS8618
    public required string Name { get; init; }
#nullable enable annotations
#nullable disable warnings

    /// <summary>
    /// Rule-pack version, including rule logic, naming, exemption handling and redaction coverage.
    /// </summary>
#nullable enable annotations
#nullable disable warnings
#pragma warning disable CS8618
    [JsonPropertyName("version")]
#pragma warning restore CS8618
    public required string Version { get; init; }
#nullable enable annotations
#nullable disable warnings

    /// <summary>
    /// Optional machine-readable jurisdiction or institution scope.
    /// </summary>
#nullable enable annotations
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    [JsonPropertyName("jurisdiction")]
    public string? Jurisdiction { get; init; }
#nullable enable annotations
#nullable disable warnings

    /// <summary>
    /// Licence, provenance and review status for the rule content.
    /// </summary>
#nullable enable annotations
#nullable disable warnings
#pragma warning disable CS8618
    [JsonPropertyName("source")]
#pragma warning restore CS8618
    public required RulePackSource Source { get; init; }
#nullable enable annotations
#nullable disable warnings

    /// <summary>
    /// How a new/updated pin set should be derived for this pack.
    /// </summary>
#nullable enable annotations
#nullable disable warnings
#pragma warning disable CS8618
    [JsonPropertyName("changePolicy")]
#pragma warning restore CS8618
    public required ChangePolicy ChangePolicy { get; init; }
#nullable enable annotations
#nullable disable warnings

    /// <summary>
    /// Optional numbering series for accession or change IDs.
    /// </summary>
#nullable enable annotations
#nullable disable warnings
#pragma warning disable CS8618
    [JsonPropertyName("identifierSeries")]
#pragma warning restore CS8618
    public required IReadOnlyList<IdentifierSeries> IdentifierSeries { get; init; }
#nullable enable annotations
#nullable disable warnings

    /// <summary>
    /// Custom stamp definitions supported by API/app redaction exports.
    /// </summary>
#nullable enable annotations
#nullable disable warnings
#pragma warning disable CS8618
    [JsonPropertyName("stamps")]
#pragma warning restore CS8618
    public required IReadOnlyList<StampDefinition> Stamps { get; init; }
#nullable enable annotations
#nullable disable warnings

    /// <summary>
    /// Paper or canvas constraints and page-name allow list.
    /// </summary>
#nullable enable annotations
#nullable disable warnings
#pragma warning disable CS8618
    [JsonPropertyName("paper")]
#pragma warning restore CS8618
    public required PaperPolicy Paper { get; init; }
#nullable enable annotations
#nullable disable warnings

    /// <summary>
    /// Optional templates that can be instantiated before files are uploaded.
    /// </summary>
#nullable enable annotations
#nullable disable warnings
#pragma warning disable CS8618
    [JsonPropertyName("templates")]
#pragma warning restore CS8618
    public required TemplateSettings Templates { get; init; }
#nullable enable annotations
#nullable disable warnings

    /// <summary>
    /// Whether generated output must not export source OCR or embedded text layers.
    /// </summary>
#nullable enable annotations
#nullable disable warnings
#pragma warning disable CS8618
    [JsonPropertyName("ocrTextLayer")]
#pragma warning restore CS8618
    public required TextLayerPolicy OcrTextLayer { get; init; }
#nullable enable annotations
#nullable disable warnings

    /// <summary>
    /// Optional exchange or document sections covered by the rule pack.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    [JsonPropertyName("sections")]
    public IReadOnlyList<RulePackSection>? Sections { get; init; }

    /// <summary>
    /// Advisory default review audience. Authoritative users come from policy version.
    /// </summary>
    [JsonPropertyName("defaultAudience")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? DefaultAudience { get; init; }

    /// <summary>
    /// Whether clients may use terminology suggestions when this pack is selected.
    /// </summary>
    [JsonPropertyName("suggestTerms")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public bool? SuggestTerms { get; init; }

    /// <summary>
    /// Bundled policy audience list to load in a terminology picker.
    /// </summary>
    [JsonPropertyName("audienceList")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? AudienceList { get; init; }

    /// <summary>
    /// Advisory submission requirements for rule declarations that inform change justification.
    /// </summary>
    [JsonPropertyName("requiredDetails")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public IReadOnlyList<RequiredDetail>? RequiredDetails { get; init; }

    /// <summary>
    /// Page-size preset constraints for redaction authoring. Relaxation should be named and reviewed; 0 targets only inform UI guidance.
    /// </summary>
    [JsonPropertyName("redactionBox")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public RulePackRedactionBox? RedactionBox { get; init; }

    /// <summary>
    /// Evidence captured when this pack was customised from another pack.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    [JsonPropertyName("customisedFrom")]
    public RulePackCustomisedFrom? CustomisedFrom { get; init; }
}
