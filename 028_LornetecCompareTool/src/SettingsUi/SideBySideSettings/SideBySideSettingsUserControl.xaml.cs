/*
 * Code-behind for the side-by-side settings view, whose only job is to load its XAML-defined
 * layout when constructed.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;

namespace Lornetec.CompareTool.SettingsUi.SideBySideSettings;

public partial class SideBySideSettingsUserControl : UserControl
{
    public SideBySideSettingsUserControl() => InitializeComponent();
}
