namespace Lornetec.Dms;

/// <summary>
/// Chooses the folder a save dialog opens in first. None is the default (My Documents).
/// </summary>
public enum ExportInitialDirectoryPolicy
{
    None,
    Older,
    Newer,
    PreviousLocation,
}
