namespace Lornetec.Dms.Avalonia.Imanage;

/// <summary>
/// A folder (or whole workspace) chosen in iManage's native picker.
///
/// <para><see cref="Id"/> is the folder's own resource id.
/// <see cref="WorkspaceId"/> and <see cref="WorkspaceName"/> are the
/// enclosing workspace, and <see cref="IsWorkspace"/> says whether the node
/// the user clicked was that workspace itself rather than a folder inside
/// it.</para>
/// </summary>
public sealed record ImanageFolderSelection(
    string Id,
    string Name,
    string WorkspaceId,
    string WorkspaceName,
    bool IsWorkspace);
