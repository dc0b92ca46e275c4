using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// DMS destination. Workspace (matter / library) to upload the resulting document to.
/// </summary>
public sealed record PackOptionsDestinationDmsDto : PackOptionsDestinationDto
{
    /// <summary>DMS system identifier.</summary>
    [JsonPropertyName("system")]
    public required DmsSystem System { get; init; }

    /// <summary>
    /// DMS system-side workspace identifier when known. <see langword="null"/> if
    /// identified only by <see cref="WorkspaceName"/>.
    /// </summary>
    [JsonPropertyName("workspaceId")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? WorkspaceId { get; init; }

    /// <summary>Display name of the DMS workspace. Required.</summary>
    [JsonPropertyName("workspaceName")]
    public required string WorkspaceName { get; init; }

    /// <summary>DMS folder path where the document will be uploaded.</summary>
    [JsonPropertyName("folder")]
    public required string Folder { get; init; }
}
