using System.Windows;
using Lornetec.CompareTool.Keyboard;
using ElraVan.Hosting.Avalonia;

namespace Lornetec.CompareTool.Shell.Content;

/// <summary>
/// Builds <see cref="WpfTabContent"/> from an already-instantiated WPF <see cref="FrameworkElement"/>,
/// passing along the shared keyboard command registry.
/// </summary>
public sealed class WpfTabContentFactory
{
    private readonly KeyboardCommandRegistry _keyboardRegistry;

    public WpfTabContentFactory(KeyboardCommandRegistry keyboardRegistry)
    {
        _keyboardRegistry = keyboardRegistry;
    }

    /// <summary>
    /// Every content made here shares one registry, so shortcuts behave the same in every WPF tab.
    /// </summary>
    public INativeTabContent Create(string name, FrameworkElement element)
    {
        return new WpfTabContent(name, element, _keyboardRegistry);
    }
}
