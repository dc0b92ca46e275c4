/*
 * Result types for DMS lookups, recent files, capabilities and profiles; they closely follow the
 * query response shapes, with capabilities held in structured form instead of an untyped object.
 */
namespace Lornetec.HttpListener.CompareTool.Services.V2;

public class DmsQueryResult
{
    public bool IsDms { get; set; }
    public string DmsType { get; set; } = "";
    /// <summary>
    /// Nullable but starts as an empty string, so it is null only when null is assigned.
    /// </summary>
    public string? Path { get; set; } = "";
    public string? DocumentId { get; set; }
    public string? Version { get; set; }
    public string? Comments { get; set; }
    public string? DisplayName { get; set; }
    public string? NormalizedPath { get; set; }
}

public class RecentFilesResult
{
    /// <summary>
    /// Defaults to a shared empty array rather than null.
    /// </summary>
    public RecentFileDto[] Files { get; set; } = System.Array.Empty<RecentFileDto>();
    public int Total { get; set; }
    public int Count { get; set; }
}

public class CapabilitiesResult
{
    public string Version { get; set; } = "";
    public string Channel { get; set; } = "";
    public string ProtocolVersion { get; set; } = "";
    public StructuredDesktopCapabilities StructuredCapabilities { get; set; } = new();
    public string Locale { get; set; } = "";
    public bool McpEnabled { get; set; }
}

public class ProfilesResult
{
    public string[] Profiles { get; set; } = System.Array.Empty<string>();
    public string CurrentProfile { get; set; } = "";
}
