namespace Lornetec.CompareTool.CompareSelector.RecentDocuments;

/// <summary>
/// Sent by the recent files dialog's view model to ask the dialog window to close.
/// </summary>
public class CloseRecentFilesDialogWindowMessage
{
}
