/*
 * Code-behind for the internal settings view; constructing it only loads the content defined in
 * its XAML.
 */
using System.Windows.Controls;

namespace Lornetec.CompareTool.SettingsUi.InternalSettings;

/// <summary>
///     Interaction logic for InternalSettingsUserControl.xaml
/// </summary>
public partial class InternalSettingsUserControl : UserControl
{
    public InternalSettingsUserControl()
    {
        InitializeComponent();
    }
}
