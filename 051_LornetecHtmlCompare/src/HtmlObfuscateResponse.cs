using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Lornetec.Html.Compare;

/// <summary>
/// The two masked e-mail bodies, in the order they were given.
/// </summary>
[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public record HtmlObfuscateResponse(
    [property: JsonProperty(Required = Required.Always)] string Original,
    [property: JsonProperty(Required = Required.Always)] string Modified
);
