using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Lornetec.HttpListener.Models;

/// <summary>
/// File heartbeat tracking information
/// </summary>
[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public class FileHeartbeat
{
    /// <summary>
    /// Unique instance identifier
    /// </summary>
    public string InstanceId { get; set; } = "";

    /// <summary>
    /// Full file path
    /// </summary>
    public string FilePath { get; set; } = "";

    /// <summary>
    /// File name
    /// </summary>
    public string FileName { get; set; } = "";

    /// <summary>
    /// Source application
    /// </summary>
    public string Source { get; set; } = "";
}

/// <summary>
/// Information about an open file
/// </summary>
[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public class OpenFileInfo
{
    /// <summary>
    /// Full file path
    /// </summary>
    public string FilePath { get; set; } = "";

    /// <summary>
    /// File name
    /// </summary>
    public string FileName { get; set; } = "";

    /// <summary>
    /// Source application
    /// </summary>
    public string Source { get; set; } = "";

    /// <summary>
    /// Instance identifier
    /// </summary>
    public string InstanceId { get; set; } = "";

    /// <summary>
    /// When the file was last seen
    /// </summary>
    public DateTime LastSeen { get; set; } = DateTime.UtcNow;

    /// <summary>
    /// Document ID if known
    /// </summary>
    public string? DocumentId { get; set; }

    /// <summary>
    /// Document version if known
    /// </summary>
    public string? Version { get; set; }

    /// <summary>
    /// Comments about the file
    /// </summary>
    public string? Comments { get; set; }

    /// <summary>
    /// Display name
    /// </summary>
    public string? DisplayName { get; set; }
}
