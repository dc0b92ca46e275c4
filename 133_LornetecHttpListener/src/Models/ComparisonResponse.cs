using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Lornetec.HttpListener.Models
{
/// <summary>
/// Response model for comparison endpoint.
/// Provides a success indicator, optional informational message, and optional error details.
/// </summary>
[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public record ComparisonResponse(bool Success, string? Message = null, string? ErrorMessage = null);
}
