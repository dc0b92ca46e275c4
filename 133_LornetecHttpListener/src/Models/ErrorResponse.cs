using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Lornetec.HttpListener.Models;

/// <summary>
/// Enhanced error response model for API endpoints
/// </summary>
[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public record ErrorResponse(bool Success, string Message, string? StackTrace = null);
