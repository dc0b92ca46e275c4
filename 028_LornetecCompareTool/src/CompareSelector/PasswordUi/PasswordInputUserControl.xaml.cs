/*
 * Code-behind for a password input control that passes the typed password to its
 * PasswordInputViewModel when OK is clicked or Enter is pressed, and keeps OK disabled while the
 * box is empty. If the data context is some other type, ViewModel is null and both triggers do
 * nothing.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Lornetec.CompareTool.CompareSelector.PasswordUi
{
    public partial class PasswordInputUserControl: UserControl
    {
        public PasswordInputUserControl()
        {
            InitializeComponent();
        }

        public PasswordInputViewModel ViewModel => DataContext as PasswordInputViewModel;

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            ViewModel?.CheckPassword(PasswordBox.Password);
        }

        private void PasswordBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                ViewModel?.CheckPassword(PasswordBox.Password);
            }
        }

        private void PasswordBox_OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            OkButton.IsEnabled = !string.IsNullOrEmpty(PasswordBox.Password);
        }
    }
}
