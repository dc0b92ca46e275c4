/*
 * Code-behind for a window that loads its markup, closes itself from a button handler, and on load
 * hands off to its view model. The view model comes from DataContext, so it has to be assigned as
 * a SystemVerificationControlViewModel before the Loaded event fires.
 */
using System.Windows;
using Lornetec.CompareTool.CompareSelector;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.CompareTool.SystemVerificationControl
{
    /// <summary>
    /// Interaction logic for SystemVerificationWindow.xaml
    /// </summary>
    public partial class SystemVerificationWindow : LornetecWindowBase
    {
        public SystemVerificationWindow()
        {
            InitializeComponent();
        }

        private void CloseButton_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// The `as` cast yields null when DataContext is unset or of another type, and that result
        /// goes to AssertNotNull before OnLoaded is called.
        /// </summary>
        private void SystemVerificationWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            (DataContext as SystemVerificationControlViewModel).AssertNotNull().OnLoaded();
        }
    }
}
