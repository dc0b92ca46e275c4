using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types
{
    /// <summary>
    /// A DMS upload into a target workspace and folder.
    /// </summary>
    public sealed record ExportDestinationDmsDto : ExportDestinationDto
    {
        /// <summary>
        /// The DMS managing the target workspace.
        /// </summary>
        [JsonPropertyName("system")]
        public required DmsSystem System { get; init; } // 1. System (DmsSystem, required)

        /// <summary>
        /// Opaque target-workspace identifier; <c>null</c> when the target
        /// workspace is identified only by <see cref="WorkspaceName"/>.
        /// </summary>
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull), JsonPropertyName("workspaceId")]
        public string? WorkspaceId { get; init; } // 2. WorkspaceId (string?)

        /// <summary>
        /// Human-readable target-workspace label.
        /// </summary>
        [JsonPropertyName("workspaceName")]
        public required string WorkspaceName { get; init; } // 3. WorkspaceName (string, required)

        /// <summary>
        /// Target folder path inside the workspace.
        /// </summary>
        [JsonPropertyName("folder")]
        public required string Folder { get; init; } // 4. Folder (string, required)
    }
}
