/*
 * Loads the shell window's icon from an assembly resource through the pack URI scheme and caches
 * it for reuse. The first read of `Current` tries the load once. A failure is logged and yields
 * null, which is also cached, so later reads do not retry.
 */
using System;
using System.IO;
using System.IO.Packaging;
using System.Windows;
using Avalonia.Controls;
using log4net;

namespace Lornetec.CompareTool.Shell;

/// <summary>The desktop icon for the shell window.</summary>
internal static class ShellWindowIcon
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(ShellWindowIcon));
    private static readonly Lazy<WindowIcon?> WindowIconLazy = new Lazy<WindowIcon?>(LoadCurrent);

    internal static WindowIcon? Current => WindowIconLazy.Value;

    internal static WindowIcon Load(string resourcePath)
    {
        // Touching `PackUriHelper` runs its static setup, which registers the pack scheme so the
        // URI below parses.
        _ = PackUriHelper.UriSchemePack;
        var res = Application.GetResourceStream(
                new Uri($"pack://application:,,,/ElraVan;component/{resourcePath}"))
            ?? throw new FileNotFoundException("Icon resource not found.", resourcePath);
        // The resource stream is disposed when the method ends. The in-memory copy stays open for
        // the icon.
        using var stream = res.Stream;
        var memoryStream = new MemoryStream();
        stream.CopyTo(memoryStream);
        // Rewinds the copy so the icon reads it from the start.
        memoryStream.Position = 0;
        return new WindowIcon(memoryStream);
    }

    private static WindowIcon? LoadCurrent()
    {
        try
        {
            return Load(ThemeHelper.GetIconPath());
        }
        catch (Exception ex)
        {
            Log.Error("Unable to load the shell window icon.", ex);
            return null;
        }
    }
}
