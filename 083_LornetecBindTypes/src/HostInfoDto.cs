using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// Information about the host application.
/// </summary>
public sealed record HostInfoDto
{
    /// <summary>The client version of Bind Web Add-In.</summary>
    [JsonPropertyName("appVersion")]
    public required string AppVersion { get; init; }

    /// <summary>The folder for the client's matter data.</summary>
    [JsonPropertyName("matterFolder")]
    public required string MatterFolder { get; init; }

    /// <summary>Whether the client is to show the admin editor, or not.</summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    [JsonPropertyName("adminEditor")]
    public bool? AdminEditor { get; init; }

    /// <summary>
    /// The folder that documents are saved to.
    /// </summary>
    [JsonPropertyName("documentsFolder")]
    public required string DocumentsFolder { get; init; }
}
