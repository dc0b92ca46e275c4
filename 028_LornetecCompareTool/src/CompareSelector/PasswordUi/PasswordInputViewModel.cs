/*
 * Holds the state behind the password prompt: the document name to show, an optional starting
 * error message, and whether the entry was accepted. CheckPassword accepts any non-blank entry,
 * sets Success and asks the window to close by sending ClosePasswordInputWindowMessage through the
 * dispatcher. A blank entry sets ErrorMessage instead. The password itself is not kept here; the
 * dialog service reads it from the box after the window closes.
 */
using CommunityToolkit.Mvvm.Messaging;
using Lornetec.CompareTool.CustomControls;
using Lornetec.Utilities.NetFramework.Windows;

namespace Lornetec.CompareTool.CompareSelector.PasswordUi
{
    public class PasswordInputViewModel: LornetecViewModelBase
    {
        private string _errorMessage;
        private readonly IDispatcherWrapper _dispatcherWrapper;
        private bool _success;
        private readonly string _documentName;

        public PasswordInputViewModel(
            string documentName, 
            IWindowConfigurationProvider windowConfigurationProvider, 
            IDispatcherWrapper dispatcherWrapper, 
            string errorMessage = null
        )
            : base(windowConfigurationProvider)
        {
            _errorMessage = errorMessage;
            _dispatcherWrapper = dispatcherWrapper;
            _documentName = documentName;
        }

        public bool Success
        {
            get => _success;
            private set => _success = value;
        }

        public string DocumentName => _documentName;

        public string ErrorMessage
        {
            get => _errorMessage;
            set
            {
                if (value == _errorMessage)
                {
                    return;
                }

                _errorMessage = value;
                // HasErrorMessage is derived from ErrorMessage, so both notifications are raised
                // on each real change.
                OnPropertyChanged(nameof(ErrorMessage));
                OnPropertyChanged(nameof(HasErrorMessage));
            }
        }
        public bool HasErrorMessage => ErrorMessage != null;

        public void CheckPassword(string enteredPassword)
        {
            // Whitespace-only input such as three spaces enables OK, since the box is not empty,
            // but it lands in the error branch here.
            if (!string.IsNullOrWhiteSpace(enteredPassword))
            {
                Success = true;
                CloseWindow();
            }
            else
            {
                ErrorMessage = "Password can't be an empty string.";
            }
        }

        private void CloseWindow()
        {
            _dispatcherWrapper.Run(() => WeakReferenceMessenger.Default.Send(new ClosePasswordInputWindowMessage()));
        }
    }
}
