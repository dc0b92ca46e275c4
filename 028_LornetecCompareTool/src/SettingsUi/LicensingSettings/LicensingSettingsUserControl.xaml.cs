/*
 * Code-behind for the licensing settings view; constructing it only loads the content defined in
 * its XAML.
 */
using System.Windows.Controls;

namespace Lornetec.CompareTool.SettingsUi.LicensingSettings;

/// <summary>
///     Interaction logic for LicensingSettingsUserControl.xaml
/// </summary>
public partial class LicensingSettingsUserControl : UserControl
{
    public LicensingSettingsUserControl()
    {
        InitializeComponent();
    }
}
