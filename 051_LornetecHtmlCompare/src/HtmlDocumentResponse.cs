/*
 * Wraps a single document string as JSON.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Lornetec.Html.Compare;

/// <summary>
/// Default naming keeps the key as "Document", unlike the camelCase records.
/// </summary>
[JsonObject(NamingStrategyType = typeof(DefaultNamingStrategy))]
public record HtmlDocumentResponse(
    [property: JsonProperty(Required = Required.Always)] string Document
);
