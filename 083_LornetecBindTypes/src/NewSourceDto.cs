using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// The set of document sources to sync.
/// </summary>
[JsonDerivedType(typeof(NewSourceDmsWorkspaceDto), "dmsWorkspace")]
[JsonDerivedType(typeof(NewSourceFilesDto), "files")]
[JsonDerivedType(typeof(NewSourceFolderDto), "folder")]
[JsonPolymorphic(TypeDiscriminatorPropertyName = "kind")]
public abstract record NewSourceDto;
