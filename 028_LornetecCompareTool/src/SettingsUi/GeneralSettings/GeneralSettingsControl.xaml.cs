/*
 * Hosts the general settings view; its constructor hands the XAML-generated InitializeComponent to
 * StartupCodeInitializationChecker.RunInitialization instead of calling it directly.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;

namespace Lornetec.CompareTool.SettingsUi.GeneralSettings;

public partial class GeneralSettingsControl : UserControl
{
    [SuppressMessage(
        "Style",
        "IDE0161:Convert to file-scoped namespace",
        Justification = "XAML not updated to latest coding style."
    )]
    public GeneralSettingsControl() => StartupCodeInitializationChecker.RunInitialization(InitializeComponent);
}
