using Newtonsoft.Json;

namespace Lornetec.HttpListener.CompareTool.Models;

/// <summary>
/// Standard error entry.
/// </summary>
public class StandardError
{
    /// <summary>
    /// Explicit property names take precedence over any naming strategy, keeping the wire keys
    /// lowercase and stable.
    /// </summary>
    [JsonProperty("category")]
    public string Category { get; set; } = "";

    [JsonProperty("message")]
    public string Message { get; set; } = "";

    /// <summary>
    /// Details is an untyped object, so any of the detail models above can be attached. It is
    /// omitted from the output entirely when null.
    /// </summary>
    [JsonProperty("details", NullValueHandling = NullValueHandling.Ignore)]
    public object? Details { get; set; }
}

/// <summary>
/// Container for standard error response.
/// </summary>
public class StandardErrorResponse
{
    [JsonProperty("errors")]
    public List<StandardError> Errors { get; set; } = [];
}
