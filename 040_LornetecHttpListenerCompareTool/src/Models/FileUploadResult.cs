using Newtonsoft.Json;

namespace Lornetec.HttpListener.CompareTool.Models;

/// <summary>
/// Result of an upload operation.
/// </summary>
[JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
public record FileUploadResult(
    string Token,
    string OriginalFileName,
    long FileSizeBytes,
    DateTime ExpiresAt);
