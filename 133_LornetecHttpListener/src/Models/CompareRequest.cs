/*
 * Describes the JSON body of a document comparison request. Every field defaults to null, so any
 * key the JSON omits stays null.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Lornetec.HttpListener.Models
{
    /// <summary>
    /// The nullable bools let a missing run, hideChanges or previewText key be told apart from an
    /// explicit false.
    /// </summary>
    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public record CompareRequest(
        string[]? FileTokens = null,
        string[]? DocumentUrls = null,
        string? OldFileToken = null,
        string? NewFileToken = null,
        string? OldDocumentUrl = null,
        string? NewDocumentUrl = null,
        string? Source = null,
        SourceInfo? SourceInfo = null,
        bool? Run = null,
        bool? HideChanges = null,
        bool? PreviewText = null);
}
