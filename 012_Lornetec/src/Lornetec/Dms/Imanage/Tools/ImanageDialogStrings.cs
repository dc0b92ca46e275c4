namespace Lornetec.Dms.Imanage.Tools;

/// <summary>
/// Window titles for iManage dialogs.
/// </summary>
public sealed record ImanageDialogStrings(
    string SaveDocumentTitle,
    string SelectDocumentForNewVersionTitle,
    string SaveNewVersionTitle,
    string SelectFolderTitle);
