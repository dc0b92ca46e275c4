using System.Drawing;
using ElraVan.WebHost;
using Lornetec.CompareTool.CompareSelector;
using Xunit;

namespace Lornetec.Desktop.Tests;

/// <summary>
/// The side-by-side palette key chosen for a redline colour.
/// </summary>
public class RedlineSideBySideColorsTests
{
    [Fact]
    public void An_orange_colour_takes_the_red_key()
    {
        Assert.Equal(ESideBySideColorPaletteKey.Red, RedlineSideBySideColors.ToPaletteKey(ColorTranslator.FromHtml("#E09A2B")));
    }
}
