/*
 * Code-behind for a WPF user control that only loads its XAML-defined content.
 */
using System.Windows.Controls;

namespace Lornetec.CompareTool.SettingsUi.QuickCompareSettings;

public partial class QuickCompareSettingsUserControl : UserControl
{
    public QuickCompareSettingsUserControl()
    {
        InitializeComponent();
    }
}
