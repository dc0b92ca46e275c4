using System;
using Avalonia;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using Avalonia.Skia;
using Xunit;

namespace Lornetec.Sweeper.Tests;

/// <summary>
/// The tray icon (App.axaml) and the window icon (MainWindow.axaml) name /Resources/lornetec-blue.ico;
/// the XAML loads it from the shell's assembly resources, so the window cannot come up without it.
/// </summary>
public class ShellIconTests
{
    [Fact]
    public void The_shell_icon_is_an_avalonia_resource_that_decodes()
    {
        // no windowing platform here: the standard asset loader (the one AssetLoader.Open uses on the
        // desktop platforms) and Skia's render interface to decode the image
        SkiaPlatform.Initialize();
        using var stream = new StandardAssetLoader().Open(new Uri("avares://Lornetec.Sweeper.UI.Shell/Resources/lornetec-blue.ico"));
        using var icon = new Bitmap(stream);
        Assert.Equal(new PixelSize(16, 16), icon.PixelSize);
    }
}
