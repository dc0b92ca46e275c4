using ElraVan.Hosting.Avalonia;
using log4net;

namespace Lornetec.CompareTool.Shell;

/// <summary>
/// Builds the one <see cref="NativeContentStore"/> that the shell windows and the main window share,
/// so a tab's native content survives moving the tab between windows.
/// </summary>
public static class ShellContentStore
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(ShellContentStore));

    /// <summary>
    /// The store's low-level host messages go to the debug log.
    /// </summary>
    public static NativeContentStore Create() => new(message => Log.Debug(message));
}
