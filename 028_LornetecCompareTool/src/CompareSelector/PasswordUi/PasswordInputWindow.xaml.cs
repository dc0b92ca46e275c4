/*
 * Code-behind for the modal password window, which wires OK and Enter to CheckPassword and enables
 * OK only while the box is non-empty. The constructor subscribes to
 * ClosePasswordInputWindowMessage on the default messenger, so the view model can close the window
 * without holding a reference to it. The message names no target, so each window registered for it
 * closes.
 */
using System.Windows;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Messaging;
using Lornetec.CompareTool.CustomControls;

namespace Lornetec.CompareTool.CompareSelector.PasswordUi
{
    public partial class PasswordInputWindow: LornetecWindowBase
    {
        public PasswordInputWindow()
        {
            InitializeComponent();
            WeakReferenceMessenger.Default.Register<ClosePasswordInputWindowMessage>(this, (_, _) =>
            {
                Close();
            });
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

    public class ClosePasswordInputWindowMessage
    {
    }
}
