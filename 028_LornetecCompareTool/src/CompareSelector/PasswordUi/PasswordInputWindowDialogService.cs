/*
 * Shows the password window modally and returns whether the entry was accepted, along with the
 * text left in the box. Each call creates a new view model. The window is built, optionally
 * prefilled with an earlier password, positioned relative to CompareSelectorWindow and shown
 * through the dispatcher wrapper.
 */
using Lornetec.CompareTool.CustomControls;
using Lornetec.Utilities.NetFramework.Windows;

namespace Lornetec.CompareTool.CompareSelector.PasswordUi
{
    public class PasswordInputWindowDialogService
    {
        private readonly IDispatcherWrapper _dispatcherWrapper;
        private readonly IWindowConfigurationProvider _windowConfigurationProvider;

        public PasswordInputWindowDialogService(
            IDispatcherWrapper dispatcherWrapper, 
            IWindowConfigurationProvider windowConfigurationProvider
        )
        {
            _dispatcherWrapper = dispatcherWrapper;
            _windowConfigurationProvider = windowConfigurationProvider;
        }

        public (bool Success, string Password) ShowDialog(
            string fileName, 
            string password = null, 
            string errorMessage = null)
        {
            PasswordInputViewModel viewModel = new PasswordInputViewModel(fileName, _windowConfigurationProvider, _dispatcherWrapper, errorMessage);
            string enteredPassword = null;
            _dispatcherWrapper.Run(() =>
            {
                PasswordInputWindow dialog = new PasswordInputWindow
                {
                    DataContext = viewModel
                };
                if (!string.IsNullOrEmpty(password))
                {
                    dialog.PasswordBox.Password = password;
                }

                WindowDialogHelper.SetWindowStartupLocation(dialog, typeof(CompareSelectorWindow));
                
                // ShowDialog blocks until the window closes, either through the view model's close
                // message or because the user dismisses it, in which case Success stays false.
                dialog.ShowDialog();

                enteredPassword = dialog.PasswordBox.Password;
            });
            // enteredPassword is assigned only inside the dispatched action, so the result holds
            // whatever value it had when Run returned.
            return (viewModel.Success, enteredPassword);
        }
    }
}
