namespace Lornetec.Dms;

/// <summary>
/// Quick save settings: the folder files are saved into without a dialog, and whether that
/// folder is shown after saving.
/// </summary>
public record ExporterQuickSaveOptions(string AutomaticSavePath, bool OpenFolderAfterSave);
