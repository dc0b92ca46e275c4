/*
 * Keeps a WPF PasswordBox and the side view model in its DataContext in sync in both directions,
 * and lets Enter submit the typed password. PasswordBox.Password cannot be data-bound, so user
 * edits are pushed to DocumentPassword from the PasswordChanged handler. DocumentPassword changes
 * reported through PropertyChanged are copied back into the box. The control subscribes to
 * whichever view model becomes its DataContext and unsubscribes from the previous one, and a flag
 * suppresses the echo when the box is written from code.
 */
using System;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Input;
using Lornetec.CompareTool.CompareSelector.MultiplePairsUi;
using Lornetec.ExceptionHandling;

namespace Lornetec.CompareTool.CompareSelector
{
    /// <summary>
    /// Compact slot display showing only the adjacent FilenameDisplayControl and a password entry box when required.
    /// </summary>
    public partial class CompactFileSlotControl : UserControl
    {
        /// <summary>
        /// The view model currently subscribed to; it is replaced on every DataContext change.
        /// </summary>
        private SideViewModel? _observedSideViewModel;
        /// <summary>
        /// True only while UpdatePasswordBoxFromViewModel writes the box, so the PasswordChanged
        /// event that write raises is not sent back to the view model.
        /// </summary>
        private bool _isSynchronizingPassword;

        public CompactFileSlotControl()
        {
            InitializeComponent();
            DataContextChanged += OnDataContextChanged;
        }

        private SideViewModel? SideViewModel => DataContext as SideViewModel;

        private void PasswordBox_PasswordChanged(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // Ignores the echo from a write made in code, a sender that is not a PasswordBox,
                // and the case where there is no view model.
                if (_isSynchronizingPassword || sender is not PasswordBox { Password: var password } || SideViewModel is null)
                {
                    return;
                }

                SideViewModel.DocumentPassword = password;
            }
            catch (Exception ex)
            {
                ExceptionsPubSub.Instance.RequestHandling(ex);
            }
        }

        private void PasswordBox_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (SideViewModel is null)
                {
                    return;
                }

                // Enter submits only when the view model allows password entry; marking the event
                // handled keeps other handlers from acting on the same keypress.
                if (e.Key == Key.Enter && SideViewModel.DocumentAcceptsPasswordEntry)
                {
                    SideViewModel.SubmitEnteredPassword(PasswordBox.Password);
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                ExceptionsPubSub.Instance.RequestHandling(ex);
            }
        }

        private void PasswordPanel_IsVisibleChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            // NewValue is a boxed bool, so Equals is used instead of a cast; on becoming visible
            // the box is refreshed and focused so the user can type at once.
            if (Equals(e.NewValue, true))
            {
                UpdatePasswordBoxFromViewModel();
                _ = PasswordBox.Focus();
            }
        }

        private void OnDataContextChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            // Detaching from the old view model stops its password changes from reaching this
            // control once the DataContext has moved on.
            if (e.OldValue is SideViewModel oldViewModel)
            {
                oldViewModel.PropertyChanged -= OnSideViewModelPropertyChanged;
            }

            _observedSideViewModel = e.NewValue as SideViewModel;
            if (_observedSideViewModel is not null)
            {
                _observedSideViewModel.PropertyChanged += OnSideViewModelPropertyChanged;
            }

            // Refreshes at once so the box shows the new view model's password, or is cleared when
            // there is none.
            UpdatePasswordBoxFromViewModel();
        }

        private void OnSideViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Lornetec.CompareTool.CompareSelector.MultiplePairsUi.SideViewModel.DocumentPassword))
            {
                UpdatePasswordBoxFromViewModel();
            }
        }

        private void UpdatePasswordBoxFromViewModel()
        {
            // A null view model or null password becomes an empty string, which clears the box.
            var password = SideViewModel?.DocumentPassword ?? string.Empty;
            // Skipping an equal value avoids a needless write and the PasswordChanged event it
            // would raise.
            if (PasswordBox.Password == password)
            {
                return;
            }

            _isSynchronizingPassword = true;
            try
            {
                PasswordBox.Password = password;
            }
            finally
            {
                // Runs even if the write throws, so later user edits still reach the view model.
                _isSynchronizingPassword = false;
            }
        }
    }
}
