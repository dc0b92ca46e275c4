/*
 * JSON payload pairing an annotated redline with a revision id, readable by both System.Text.Json
 * and Json.NET.
 */
using System.Text.Json.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Lornetec.Html.Compare;

/// <summary>
/// Both serializers keep the PascalCase names, and Json.NET rejects a missing or null value.
/// </summary>
[JsonObject(NamingStrategyType = typeof(DefaultNamingStrategy))]
public record HtmlAcceptData(
	[property: JsonPropertyName("AnnotatedRedline")] [property: JsonProperty(Required = Required.Always)] string AnnotatedRedline,
	[property: JsonPropertyName("RevisionId")] [property: JsonProperty(Required = Required.Always)] string RevisionId
);
