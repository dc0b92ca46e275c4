using System.Linq;
using System.Reflection;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Platform.Storage;
using log4net;

namespace Lornetec.Sweeper.UI.Shell.Metadata;

/// <summary>
/// Resolves the <see cref="IStorageProvider" /> of the foreground application
/// window - the shell's equivalent of the backend's
/// <c>GetParentWindow()?.StorageProvider</c>.
/// </summary>
internal static class ShellStorage
{
    private static readonly ILog Log = LogManager.GetLogger( MethodBase.GetCurrentMethod()?.DeclaringType );

    public static IStorageProvider? ResolveProvider( string purpose )
    {
        // Null outside a classic desktop lifetime, as with a single-view platform.
        if ( Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime lifetime )
        {
            return null;
        }

        // The application's visible window; the last visible one when several are open.
        var window = lifetime.Windows.LastOrDefault( w => w.IsVisible );

        if ( window is null )
        {
            Log.Warn( $"{purpose} requested with no visible window to host the picker." );
            return null;
        }

        return window.StorageProvider;
    }
}
