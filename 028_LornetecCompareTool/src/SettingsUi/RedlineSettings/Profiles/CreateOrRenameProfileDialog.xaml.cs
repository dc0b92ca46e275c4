/*
 * Modal WPF dialog whose OK and Cancel handlers set DialogResult to true or false and close it, so
 * a caller using ShowDialog can tell which button ended it.
 */
using System.Windows;

namespace Lornetec.CompareTool.SettingsUi.RedlineSettings.Profiles;

/// <summary>
///     Interaction logic for CreateOrRenameProfileDialog.xaml
/// </summary>
public partial class CreateOrRenameProfileDialog : Window
{
    public CreateOrRenameProfileDialog()
    {
        InitializeComponent();
    }

    private void OkButton_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = true;
        Close();
    }

    private void CancelButton_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
        Close();
    }
}
