namespace Lornetec.Sweeper.UI.Shell.Dms.QuaritraDialogs;

/// <summary>
/// A local file served to a Renvobex 365 dialog at a fixed URL.
/// </summary>
/// <param name="Url">Absolute URL at which the file is served.</param>
/// <param name="FilePath">Local file to serve when the dialog fetches <paramref name="Url"/>.</param>
internal sealed record QuaritraDialogResource(
    Uri Url,
    string FilePath);
