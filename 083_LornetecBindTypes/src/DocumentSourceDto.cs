/*
 * Serves as the DTO base for document sources, using the same "kind" discriminator values as
 * DocumentSource. It adds a required document count and list of DmsSystem values shared by all
 * three variants.
 */
namespace Lornetec.Bind.Types;

using System.Collections.Generic;
using System.Text.Json.Serialization;

[JsonPolymorphic(TypeDiscriminatorPropertyName = "kind")]
[JsonDerivedType(typeof(DocumentSourceFilesDto), "files")]
[JsonDerivedType(typeof(DocumentSourceFolderDto), "folder")]
[JsonDerivedType(typeof(DocumentSourceDmsWorkspaceDto), "dmsWorkspace")]
public abstract record DocumentSourceDto
{
    [JsonPropertyName("id")]
    public required string Id { get; init; }

    [JsonPropertyName("documents")]
    public required int Documents { get; init; }

    [JsonPropertyName("dmsSystems")]
    public required IReadOnlyList<DmsSystem> DmsSystems { get; init; }
}
