using System.Windows.Controls;

namespace Lornetec.CompareTool.SettingsUi.CloudStorageSettings;

/// <summary>
///     Interaction logic for DmsSettingsUserControl.xaml
/// </summary>
public partial class DmsSettingsUserControl : UserControl
{
    /// <summary>
    /// Loads the XAML layout for the document-management settings panel.
    /// </summary>
    public DmsSettingsUserControl()
    {
        InitializeComponent();
    }
}
