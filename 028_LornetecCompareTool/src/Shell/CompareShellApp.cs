using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Data.Core;
using Avalonia.Data.Core.Plugins;
using Avalonia.Styling;
using Avalonia.Themes.Fluent;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.Styling;

namespace Lornetec.CompareTool.Shell;

/// <summary>
/// The app's own <see cref="Application"/> subclass used for the compare shell host.
/// Brings in Fluent base styles plus the Tabs.Avalonia redline UI styles.
/// </summary>
internal sealed class CompareShellApp : Application
{
    /// <summary>
    /// Fluent is added first so the tab theme added after it can override its base styles.
    /// </summary>
    public override void Initialize()
    {
        // Fluent base styles → themed Button/TabItem/ToggleButton controls show up properly.
        Styles.Add(new FluentTheme());

        // Tabs.Avalonia redline UI styles(StyleInclude is lazy —
        // the resource URI is only resolved when the runtime styles this scope)
        Styles.Add(new StyleInclude(new Uri("avares://Lornetec.Tabs.Avalonia/Themes/"))
        {
            Source = new Uri("avares://Lornetec.Tabs.Avalonia/Themes/LornetecTabsTheme.axaml")
        });
    }
}
