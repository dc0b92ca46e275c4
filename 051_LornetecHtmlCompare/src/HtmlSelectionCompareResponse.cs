/*
 * Selection compare result in camelCase JSON, where only Status is required.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Lornetec.Html.Compare;

/// <summary>
/// Every member after Status defaults to null and may be absent from the JSON, so readers must
/// check each for null.
/// </summary>
[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public record HtmlSelectionCompareResponse(
    [property: JsonProperty(Required = Required.Always)] HtmlSelectionCompareStatus Status,
    string? SelectionHtml = null,
    string? RightHtml = null,
    HtmlChangeCounts? ChangeCounts = null,
    HtmlSelectionCompareErrorCode? ErrorCode = null,
    string? ErrorMessage = null,
    string? Stack = null
);
